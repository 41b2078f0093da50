/*
 * Checks the store for a newer app version and, if there is one, asks the user with a translated
 * question whose confirm command opens the store. The check happens at most once per process, and
 * only when CoreClock.checkDaysDiffs passes for the stored last-check time against
 * Check_After_Days (14). It runs on a background task, is skipped during screenshot runs, and
 * saves the last-check time after every store check, whether or not an update was found.
 */
using System;
using System.Threading.Tasks;
using MideLor.debug;
using MideLor.helper;
using Xamarin.Forms;

namespace MideLor.manager
{
    public class CoreUpdate_Manager
    {
        public static int Check_After_Days = 14;

        static bool didCheck;

        public static void Init()
        {
            if (!CoreScreenshot.Screenshot_Is_Running)
            {
                Task.Run(async () => { await Init_Real(); });
            }
        }

        static async Task Init_Real()
        {
            if (!didCheck)
            {
                didCheck = true;
                if (CoreClock.checkDaysDiffs(CoreRun.Get<DateTime>("CoreUpdate_Manager_Last_DateTime"), CoreClockFormat.Clock_Format_UTC, Check_After_Days))
                {
                    await CheckAndOpenAppStoreAsync();
                    CoreRun.Save<DateTime>("CoreUpdate_Manager_Last_DateTime", CoreClock.DateTimeNow(CoreClockFormat.Clock_Format_UTC));
                }
            }
        }

        static async Task CheckAndOpenAppStoreAsync()
        {
            if (CrossCoreStore.Current.Check_For_New_Version())
            {
                CoreAlert.Question(Translator.Instance["Update_Advice_Title"], Translator.Instance["Update_Advice_Content"], Translator.Instance["Update_Advice_Update_Now"], Translator.Instance["Update_Advice_Update_Later"], new Command(() => CrossCoreStore.Current.Open_Store()));
            }
        }
    }
}
