/*
 * Shared enumerations for device platform, clock formats, seasons and permission kinds, plus the
 * ad content rating and child or under-age tagging settings that ICoreAdmob's properties are typed
 * with. They carry values only, with no logic.
 */
using MideLor.ads;
using Xamarin.Forms;

namespace MideLor
{
    public enum CoreDevice
    {
        /// <summary>
        /// Missing is 0, so a CoreDevice field that was never assigned reads as Missing.
        /// </summary>
        Missing,
        Android,
        iOS,
        Device_Web,
        /// <summary>
        /// These are aliases: Device_Android equals Android (1) and Device_iOS equals iOS (2), so
        /// either name compares equal, while Device_Web keeps its own value 3.
        /// </summary>
        Device_Android = Android,
        Device_iOS = iOS
    }

    public enum CoreClockFormat
    {
        Clock_Format_UTC,
        Clock_Format_Local,
        Local,
        Date,
        DateTime,
        DateAndTime,
        Day,
        DayLastUpdate,
        LongDateTime,
        MonthName,
        SQLITE
    }

    public enum CoreSeasonCase
    {
        Clock_Spring,
        Clock_Summer,
        Clock_Autumn,
        Clock_Winter
    }

    /*Permissaion*/
    public enum CorePermission
    {
        /// <summary>
        /// None is 0, the value of a CorePermission field that was never set.
        /// </summary>
        None,

        // Xamarin permissions
        Battery,
        CalendarRead,
        CalendarWrite,
        Camera,
        ContactsRead,
        ContactsWrite,
        Flashlight,
        LaunchApp,
        LocationWhenInUse,
        LocationAlways,
        Maps,
        Media,
        Microphone,
        NetworkState,
        Phone,
        Photos,
        Reminders,
        Sensors,
        Sms,
        Speech,
        StorageRead,
        StorageWrite,
        Vibrate
    }

    public enum MTMaxAdContentRating
    {
        MaxAdContentRatingG,
        MaxAdContentRatingPg,
        MaxAdContentRatingT,
        MaxAdContentRatingMa,
        MaxAdContentRatingUnspecified
    }

    public enum MTTagForChildDirectedTreatment
    {
        /// <summary>
        /// -1 keeps Unspecified apart from the explicit false (0) and true (1).
        /// </summary>
        TagForChildDirectedTreatmentUnspecified = -1,
        TagForChildDirectedTreatmentFalse = 0,
        TagForChildDirectedTreatmentTrue = 1
    }

    public enum MTTagForUnderAgeOfConsent
    {
        TagForUnderAgeOfConsentUnspecified = -1,
        TagForUnderAgeOfConsentFalse = 0,
        TagForUnderAgeOfConsentTrue = 1
    }
}
