/*
 * Plain data shape with no table attributes. Its fields mirror the child table's, under Children_
 * names, with Children_Job and Children_Last_Age_Update_DateTime in addition. Children_Only_Count
 * is a string here, while table_child_list stores Child_Only_Count as an int, so values need
 * converting between the two.
 */
using System;

namespace EVTEREX.ic_db
{
    public class table_children_v62
    {
        public int Children_ID { get; set; }
        public string Children_Hash_For_Server { get; set; }
        public int Children_ID_On_Server { get; set; }

        public string Children_Name { get; set; }

        public DateTime Children_Birthday_Local { get; set; }
        public string Children_Job { get; set; }

        public string Children_Only_Count { get; set; }

        public decimal Children_Supplement_Amount { get; set; }

        public DateTime Children_Supplement_Valid_Till_DateTime { get; set; }
        public DateTime Children_Supplement_Valid_Remember_DateTime { get; set; }

        public DateTime Children_Last_Age_Update_DateTime { get; set; }

        public DateTime Children_Insert_DateTime { get; set; }
        public DateTime Children_Last_Update_DateTime { get; set; }
        public DateTime Children_Last_Server_Sync_DateTime { get; set; }

        public string Children_Status_For_Server { get; set; }
    }
}
