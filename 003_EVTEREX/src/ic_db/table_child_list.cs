/*
 * SQLite table mappings for children, news items and pay dates, which CoreDB reads and writes.
 * Each child row has an auto-increment local ID plus a hash, a server ID and a status used for
 * syncing. pay_date_list has no primary key; Calendar_List_Create_New fills it whole from a CSV,
 * so its property names must match the CSV headers.
 */
using SQLite;
using System;
using Xamarin.Forms;

namespace EVTEREX.ic_db
{
    [Table("child_list")]
    public class table_child_list
    {
        [PrimaryKey, AutoIncrement]
        public int Child_ID { get; set; }
        [Indexed]
        public string Child_Hash_For_Server { get; set; }
        [Indexed]
        public int Child_ID_On_Server { get; set; }
        [Indexed]
        public string Child_Name { get; set; }

        public DateTime Child_Birth_Date { get; set; }

        public string Child_Picture_Local { get; set; }
        public int Child_Case { get; set; }
        public int Child_Only_Count { get; set; }
        public decimal Child_Supplement_Amount { get; set; }

        public DateTime Child_Supplement_Valid_Till_DateTime { get; set; }
        public DateTime Child_Supplement_Valid_Remember_DateTime { get; set; }

        public DateTime Child_Insert_DateTime { get; set; }
        public DateTime Child_Last_Update_DateTime { get; set; }
        public DateTime Child_Last_Server_Sync_DateTime { get; set; }

        [Indexed]
        public string Child_Status_For_Server { get; set; }
    }

    [Table("news_list")]
    public class table_news_list
    {
        [PrimaryKey, AutoIncrement]
        public int News_ID { get; set; }
        public string News_Title { get; set; }
        public string News_Text { get; set; }

        public DateTime News_DateTime { get; set; }
    }

    [Table("pay_date_list")]
    internal class table_pay_date_list
    {
        [Indexed]
        public string Pay_Date { get; set; }

        [Indexed]
        public int Pay_Date_Year { get; set; }

        /// <summary>
        /// SelectPayMonth matches this against the Child_Benefit_End_Number setting. Pay_Date is
        /// "yyyy-MM-dd" text that is searched by month prefix.
        /// </summary>
        [Indexed]
        public int Child_Pay_Number { get; set; }

        public int Pay_Date_Day { get; set; }

    }
}
