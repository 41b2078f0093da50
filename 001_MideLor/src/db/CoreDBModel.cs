/*
 * Declares SQLite tables through sqlite-net attributes for notifications, locally stored pictures
 * with their server sync state, and per-date statistic counters. Each class maps one row, and
 * indexed columns speed lookups by type, key, area, path and status.
 */
using System;
using SQLite;

using MideLor.config;

using static MideLor.config.CorePushConfig;
using static MideLor.config.CoreUserConfig;
using static MideLor.config.CoreConfig;

namespace MideLor.db {

	[Table("notification_list")]
    public class table_notification_list {
		/// <summary>
		/// Not auto-incremented, so the caller supplies each id and inserting an existing one fails
		/// on the primary key.
		/// </summary>
		[PrimaryKey]
		public int Notification_List_ID { get; set; }
		[Indexed]
		public string Notification_List_Type { get; set; }
		[Indexed]
		public string Notification_List_Key { get; set; }
		public string Notification_List_Interval { get; set; }
		public string Notification_List_Title { get; set; }
		public string Notification_List_Message { get; set; }
		public int Notification_List_Vibration { get; set; }
		public string Notification_List_Android_Channel_ID { get; set; }
		public int Notification_List_Android_Color { get; set; }
		public int Notification_List_Android_LED_Color { get; set; }
		public string Notification_List_Android_Icon_Name { get; set; }
		public DateTime Notification_List_DateTime_Local { get; set; }
	}

    [Table("picture_list")]
    public class table_picture_list {
		/// <summary>
		/// SQLite assigns this local id on insert; the server's own id is kept separately in
		/// Picture_ID_On_Server.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int Picture_ID { get; set; }
		[Indexed]
		public string Picture_Hash_For_Server { get; set; }
		[Indexed]
		public int Picture_ID_On_Server { get; set; }
		[Indexed]
		public string Picture_Area { get; set; }
		[Indexed]
		public int Picture_Area_ID { get; set; }
		public string Picture_Area_Get_Resync { get; set; }
		[Indexed]
		public string Picture_Path_Local { get; set; }
		public DateTime Picture_Insert_DateTime { get; set; }
		public DateTime Picture_Last_Update_DateTime { get; set; }
		public DateTime Picture_Last_Server_Sync_DateTime { get; set; }
		[Indexed]
		public string Picture_Status_For_Server { get; set; }
    }

	[Table("stat_sync")]
	public class table_stat_sync {
		[PrimaryKey, AutoIncrement]
		public int Stat_Sync_ID { get; set; }
		/// <summary>
		/// Both columns share the unique index StatID, date first, so each date and field pair has
		/// at most one row and a second insert of the same pair fails.
		/// </summary>
		[Indexed(Name = "StatID", Order = 1, Unique = true)]
		public string Stat_Sync_Date_US { get; set; }
		[Indexed(Name = "StatID", Order = 2, Unique = true)]
		public string Stat_Sync_Field { get; set; }
		public int Stat_Sync_Count { get; set; }
	}

}
