/*
 * Maps each CorePermission value to its Xamarin.Essentials permission object, then reads or
 * requests that permission's status on the main thread. The result goes back to the awaiting
 * caller through a TaskCompletionSource. Check only reads the status. The single-permission
 * CheckAndRequest delegates to Check_And_Request_Permission, which reads the status, may open a
 * layerPermission layer for the six permissions that have a text key, and then asks the platform.
 * When a command is passed and the status is not Denied, CheckPermissionStatusRepeatedly polls
 * Check once a second until the status is Granted, then runs the command on the main thread. The
 * list overload requests permissions one after another and runs its command only when every result
 * is Granted.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;
using Xamarin.Forms;
using MideLor;
using MideLor.debug;
using MideLor.helper;
using MideLor.layer;

namespace MideLor
{
    /// <summary>
    /// Has only static methods and no fields. Each call builds its own permission object, so calls
    /// share no state beyond the timers started by the polling helper.
    /// </summary>
    public class CorePermissionCheck
    {
        // Check the Status of Permissions
        public async static Task<PermissionStatus> Check(CorePermission permission_to_requested, ICommand command_to_execute_if_granded = null)
        {
            // Check never prompts the user; it only reports the current status. Use
            // CheckAndRequest when a system dialog should appear.
            CoreLog.debug("CorePermissionCheck Check " + permission_to_requested.ToString());

            // The lambda below runs later on the main thread. This source carries its status or
            // exception back to the await at the end of the method, which otherwise could not see
            // the result.
            var tcs = new TaskCompletionSource<PermissionStatus>();

            // BeginInvokeOnMainThread only queues the lambda and returns at once, so the method's
            // own await on tcs.Task is what makes callers wait for the status.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    BasePermission Permission_BS_Var = null;

                    // Battery, Flashlight and Sms are written as Permissions.X because
                    // Xamarin.Essentials also has top-level classes with those names; the static
                    // import alone would make them ambiguous.
                    switch (permission_to_requested)
                    {
                        case CorePermission.Battery:
                            Permission_BS_Var = new Permissions.Battery();
                            break;
                        case CorePermission.CalendarRead:
                            Permission_BS_Var = new CalendarRead();
                            break;
                        case CorePermission.CalendarWrite:
                            Permission_BS_Var = new CalendarWrite();
                            break;
                        case CorePermission.Camera:
                            Permission_BS_Var = new Camera();
                            break;
                        case CorePermission.ContactsRead:
                            Permission_BS_Var = new ContactsRead();
                            string Permission_Text_ContactsRead = helper.Translator.Instance["Permission_Text_ContactsRead"];
                            break;
                        case CorePermission.ContactsWrite:
                            Permission_BS_Var = new ContactsWrite();
                            break;
                        case CorePermission.Flashlight:
                            Permission_BS_Var = new Permissions.Flashlight();
                            break;
                        case CorePermission.LaunchApp:
                            Permission_BS_Var = new LaunchApp();
                            break;
                        case CorePermission.LocationWhenInUse:
                            Permission_BS_Var = new LocationWhenInUse();
                            string Permission_Text_LocationWhenInUse = helper.Translator.Instance["Permission_Text_LocationWhenInUse"];
                            break;
                        case CorePermission.LocationAlways:
                            Permission_BS_Var = new LocationAlways();
                            string Permission_Text_LocationAlways = helper.Translator.Instance["Permission_Text_LocationAlways"];
                            break;
                        case CorePermission.Maps:
                            Permission_BS_Var = new Maps();
                            break;
                        case CorePermission.Media:
                            Permission_BS_Var = new Media();
                            break;
                        case CorePermission.Microphone:
                            Permission_BS_Var = new Microphone();
                            break;
                        case CorePermission.NetworkState:
                            Permission_BS_Var = new NetworkState();
                            break;
                        case CorePermission.Phone:
                            Permission_BS_Var = new Phone();
                            break;
                        case CorePermission.Photos:
                            Permission_BS_Var = new Photos();
                            string Permission_Text_Photos = helper.Translator.Instance["Permission_Text_Photos"];
                            break;
                        case CorePermission.Reminders:
                            Permission_BS_Var = new Reminders();
                            break;
                        case CorePermission.Sensors:
                            Permission_BS_Var = new Sensors();
                            break;
                        case CorePermission.Sms:
                            Permission_BS_Var = new Permissions.Sms();
                            break;
                        case CorePermission.Speech:
                            Permission_BS_Var = new Speech();
                            break;
                        case CorePermission.StorageRead:
                            Permission_BS_Var = new StorageRead();
                            string Permission_Text_StorageRead = helper.Translator.Instance["Permission_Text_StorageRead"];
                            break;
                        case CorePermission.StorageWrite:
                            Permission_BS_Var = new StorageWrite();
                            string Permission_Text_StorageWrite = helper.Translator.Instance["Permission_Text_StorageWrite"];
                            break;
                        case CorePermission.Vibrate:
                            Permission_BS_Var = new Vibrate();
                            break;
                    }

                    if (Permission_BS_Var != null)
                    {
                        // CheckStatusAsync reads the stored status without showing any dialog.
                        var status = await Permission_BS_Var.CheckStatusAsync();

                        // The status is handed to the caller before any polling starts, so the
                        // caller resumes at once while the command, if any, runs later from the
                        // timer.
                        tcs.SetResult(status);

                        // Any status other than Denied starts polling, Granted included. For
                        // example, with Granted the first timer tick comes after 1000 ms, sees
                        // Granted, waits 300 ms more, and then posts the command, so it runs about
                        // 1.3 s after this call.
                        if (command_to_execute_if_granded != null && status != PermissionStatus.Denied)
                        {
                            // The returned task is discarded; polling continues on its own after
                            // Check has returned.
                            _ = Task.Run(async () =>
                              {
                                  CheckPermissionStatusRepeatedly(permission_to_requested, command_to_execute_if_granded);
                              });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception from the constructor or CheckStatusAsync reaches the caller
                    // when it awaits the returned task.
                    tcs.SetException(ex);
                }
            });

            return await tcs.Task;
        }

        /// <summary>
        /// Each permission is awaited before the next one is requested, so dialogs appear one at a
        /// time in list order. A non-Granted result clears the flag, but the loop still requests
        /// the rest. An empty list leaves the flag true, so the command runs and Granted is
        /// returned.
        /// </summary>
        public async static Task<PermissionStatus> CheckAndRequest(List<CorePermission> permission_to_requested_list, ICommand command_to_execute_if_granded = null)
        {
            bool All_State_Granted = true;
            foreach (CorePermission p in permission_to_requested_list)
            {
                // No command is passed here, so the per-permission overload starts no polling
                // timer; the list overload runs its command itself below.
                PermissionStatus ps = await CorePermissionCheck.CheckAndRequest(p);
                if (ps != PermissionStatus.Granted)
                {
                    All_State_Granted = false;
                }
            }
            if (All_State_Granted)
            {
                // Waits 300 ms before running the command, the same pause the polling timer uses
                // after it sees Granted.
                await Task.Delay(300);
                // Execute is called directly here, not posted with BeginInvokeOnMainThread as in
                // the polling path.
                command_to_execute_if_granded?.Execute(null);
                return PermissionStatus.Granted;
            }
            // Any mix of results that is not all Granted, such as one Restricted or Unknown, is
            // reported as Denied.
            return PermissionStatus.Denied;
        }

        // Run check request if permission is denied.
        public async static Task<PermissionStatus> CheckAndRequest(CorePermission permission_to_requested, ICommand command_to_execute_if_granded = null)
        {
            // Follows the same main-thread and TaskCompletionSource pattern as Check. The work
            // done is Check_And_Request_Permission, which may show a layer and a system dialog
            // before the status is known.
            CoreLog.debug("CorePermissionCheck CheckAndRequest " + permission_to_requested.ToString());

            var tcs = new TaskCompletionSource<PermissionStatus>();

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    PermissionStatus permissionStatus_var = await CorePermissionCheck.Check_And_Request_Permission(permission_to_requested);

                    // The caller receives the status as it was after the request, before any
                    // polling begins.
                    tcs.SetResult(permissionStatus_var);

                    // This tests the status after the request, so a permission the user just
                    // allowed starts polling, and the command runs once a tick confirms Granted.
                    if (command_to_execute_if_granded != null && permissionStatus_var != PermissionStatus.Denied)
                    {
                        _ = Task.Run(async () =>
                          {
                              CheckPermissionStatusRepeatedly(permission_to_requested, command_to_execute_if_granded);
                          });
                    }
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            });

            return await tcs.Task;
        }

        /// <summary>
        /// Starts a System.Threading.Timer whose first tick comes after 1000 ms and which repeats
        /// every 1000 ms. Each tick calls Check, which again runs on the main thread. Only a
        /// Granted result posts the command and disposes the timer; any other status lets it keep
        /// ticking.
        /// </summary>
        private static void CheckPermissionStatusRepeatedly(CorePermission permission_to_requested, ICommand command)
        {
            CoreLog.debug("CorePermissionCheck CheckPermissionStatusRepeatedly " + permission_to_requested.ToString());

            // The variable is declared before it is assigned so that the callback can capture it
            // and dispose its own timer.
            Timer timer = null;
            timer = new Timer(async (a) =>
            {
                // No command is passed, so this Check never starts a nested polling timer.
                PermissionStatus permissionStatus_var = await Check(permission_to_requested);
                if (permissionStatus_var == PermissionStatus.Granted)
                {
                    await Task.Delay(300);

                    CoreLog.debug("CorePermissionCheck CheckPermissionStatusRepeatedly " + permission_to_requested.ToString() + " Granted");

                    // The command is posted to the UI thread.
                    MainThread.BeginInvokeOnMainThread(() => command.Execute(null));
                    // The timer is disposed once the command has been posted.
                    timer.Dispose();
                }
                else
                {
                    // Nothing
                }

            }, "test",1000, 1000);
        }

        /// <summary>
        /// Builds the permission object, reads its status, and requests it only when it is not
        /// already Granted. The result is Unknown when no case matches, because then neither call
        /// is made.
        /// </summary>
        private async static Task<PermissionStatus> Check_And_Request_Permission(CorePermission permission_to_requested)
        {
            PermissionStatus permissionStatus_var = PermissionStatus.Unknown;

            BasePermission Permission_BS_Var = null;
            // Only the six cases that assign a key fill this text. For every other permission it
            // stays empty, and no layerPermission layer is opened for that permission.
            string Permission_Text = "";

            switch (permission_to_requested)
            {
                case CorePermission.Battery:
                    Permission_BS_Var = new Permissions.Battery();
                    break;
                case CorePermission.CalendarRead:
                    Permission_BS_Var = new CalendarRead();
                    break;
                case CorePermission.CalendarWrite:
                    Permission_BS_Var = new CalendarWrite();
                    break;
                case CorePermission.Camera:
                    Permission_BS_Var = new Camera();
                    break;
                case CorePermission.ContactsRead:
                    Permission_BS_Var = new ContactsRead();
                    Permission_Text = helper.Translator.Instance["Permission_Text_ContactsRead"];
                    break;
                case CorePermission.ContactsWrite:
                    Permission_BS_Var = new ContactsWrite();
                    break;
                case CorePermission.Flashlight:
                    Permission_BS_Var = new Permissions.Flashlight();
                    break;
                case CorePermission.LaunchApp:
                    Permission_BS_Var = new LaunchApp();
                    break;
                case CorePermission.LocationWhenInUse:
                    Permission_BS_Var = new LocationWhenInUse();
                    Permission_Text = helper.Translator.Instance["Permission_Text_LocationWhenInUse"];
                    break;
                case CorePermission.LocationAlways:
                    Permission_BS_Var = new LocationAlways();
                    Permission_Text = helper.Translator.Instance["Permission_Text_LocationAlways"];
                    break;
                case CorePermission.Maps:
                    Permission_BS_Var = new Maps();
                    break;
                case CorePermission.Media:
                    Permission_BS_Var = new Media();
                    break;
                case CorePermission.Microphone:
                    Permission_BS_Var = new Microphone();
                    break;
                case CorePermission.NetworkState:
                    Permission_BS_Var = new NetworkState();
                    break;
                case CorePermission.Phone:
                    Permission_BS_Var = new Phone();
                    break;
                case CorePermission.Photos:
                    Permission_BS_Var = new Photos();
                    Permission_Text = helper.Translator.Instance["Permission_Text_Photos"];
                    break;
                case CorePermission.Reminders:
                    Permission_BS_Var = new Reminders();
                    break;
                case CorePermission.Sensors:
                    Permission_BS_Var = new Sensors();
                    break;
                case CorePermission.Sms:
                    Permission_BS_Var = new Permissions.Sms();
                    break;
                case CorePermission.Speech:
                    Permission_BS_Var = new Speech();
                    break;
                case CorePermission.StorageRead:
                    Permission_BS_Var = new StorageRead();
                    Permission_Text = helper.Translator.Instance["Permission_Text_StorageRead"];
                    break;
                case CorePermission.StorageWrite:
                    Permission_BS_Var = new StorageWrite();
                    Permission_Text = helper.Translator.Instance["Permission_Text_StorageWrite"];
                    break;
                case CorePermission.Vibrate:
                    Permission_BS_Var = new Vibrate();
                    break;
            }

            if (Permission_BS_Var != null)
            {
                // The status is read first, so a permission that is already Granted never triggers
                // RequestAsync or a layer.
                permissionStatus_var = await Permission_BS_Var.CheckStatusAsync();

                CoreLog.debug("CorePermissionCheck Check_And_Request_Permission " + permission_to_requested.ToString() + " " + permissionStatus_var.ToString());

                // Check PermissionStatus
                if (permissionStatus_var != PermissionStatus.Granted)
                {
                    // The layer is shown before the system dialog only when the platform reports
                    // ShouldShowRationale and a text exists for this permission.
                    if (Permission_BS_Var.ShouldShowRationale() && !string.IsNullOrWhiteSpace(Permission_Text))
                    {
                        // permissionStatus_var not granted => Show Request Dialog
                        CoreLog.debug("CorePermissionCheck Check_And_Request_Permission " + permission_to_requested.ToString() + " ShouldShowRationale");

                        // The Open call is not awaited, so RequestAsync below starts without
                        // waiting for the layer to close.
                        CoreViewmodel.CoreLayerNavigation_Instance.Open(new layerPermission(permission_to_requested, Permission_Text));
                    }

                    // The result of the request replaces the checked status and is what the caller
                    // receives.
                    permissionStatus_var = await Permission_BS_Var.RequestAsync();

                    // A Denied result opens the layer with the same text. If a rationale layer was
                    // already opened above, one call can therefore open the layer twice.
                    if (permissionStatus_var == PermissionStatus.Denied && !string.IsNullOrWhiteSpace(Permission_Text))
                    {
                        CoreViewmodel.CoreLayerNavigation_Instance.Open(new layerPermission(permission_to_requested, Permission_Text));
                    }
                }
                else
                {
                    // permissionStatus_var granted
                }
            }

            return permissionStatus_var;
        }

        /// <summary>
        /// Acts only on iOS, where it opens the app's page in Settings through the app-settings:
        /// URI; on other platforms it does nothing. The OpenAsync task is discarded, so the method
        /// returns before Settings appears.
        /// </summary>
        internal static void Permission_Fix_State(CorePermission permission_to_requested)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                _ = Launcher.OpenAsync(new Uri("app-settings:"));
            }
        }

    }
}
