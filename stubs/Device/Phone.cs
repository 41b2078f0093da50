// Stand-in for the phone that runs the app (the Android host's part, no more): it prepares the app's
// folders, runs the UI loop (the main thread) on one thread, starts the launcher activity
// ([Activity(MainLauncher = true)]) or the calendar control's example page, shows the app's alert
// dialogs, asks the user for the file the media picker returns, and turns the user's commands
// (tap N, type N text, back, notify N, push …) into what the phone would do. Tests drive it through
// Start, Screen, Command and Stop; one phone a process (Xamarin.Forms and the UI loop are static).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Plugin.LocalNotification;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Switch = Xamarin.Forms.Switch;

namespace Device
{
    public class Phone
    {
        public const string Help_Text =
            "commands:\n" +
            "  tap N               tap item N (button, tappable text, list item, toolbar item, dialog button)\n" +
            "  type N text         type text into entry N and press enter\n" +
            "  toggle N            switch N on/off\n" +
            "  pick N i            choose item i (as numbered in the list shown) of picker N\n" +
            "  date N yyyy-MM-dd   set date picker N\n" +
            "  time N HH:mm        set time picker N\n" +
            "  menu                open/close the menu (flyout)\n" +
            "  back                the phone's back key\n" +
            "  notifications       list the pending local notifications\n" +
            "  notify N            tap notification N of that list\n" +
            "  push k=v k2=\"v 2\"   a push message arrives with this data (k3='{\"json\":1}' too)\n" +
            "  push-action ID k=v  tap the action button ID of a push notification with this data\n" +
            "  push-dismiss k=v    swipe away a push notification with this data\n" +
            "  wait S              let the app run S seconds, then show the screen\n" +
            "  (empty line)        show the screen again\n" +
            "  quit                leave";

        readonly object gate = new object();
        readonly Screen_State screen_state = new Screen_State();
        readonly List<AlertArguments> alerts = new List<AlertArguments>();
        List<Shown_Item> shown = new List<Shown_Item>();
        IList<NotificationRequest> notification_list;
        Pending_Question question;
        string data_folder;
        Android.App.Activity activity;
        Thread loop_thread;
        CancellationTokenSource loop_stop;
        Http_Watch http;
        string last_host_line;
        bool finish_reported;
        long idle_timers;
        bool started;
        bool stopped;

        /// <summary>Null for the app; "calendar" shows the calendar control's example page instead.</summary>
        public string Example { get; set; }

        /// <summary>Quiet time after which the screen counts as settled.</summary>
        public TimeSpan Settle_Time { get; set; } = TimeSpan.FromMilliseconds(400);

        /// <summary>The longest a command waits for the screen to settle.</summary>
        public TimeSpan Max_Settle_Time { get; set; } = TimeSpan.FromSeconds(8);

        /// <summary>How long timers the command started (e.g. a Task.Delay before the app goes on) keep the screen unsettled.</summary>
        public TimeSpan Timer_Settle_Time { get; set; } = TimeSpan.FromSeconds(3);

        /// <summary>The longest the app's start (OnCreate) may take on the main thread.</summary>
        public TimeSpan Start_Timeout { get; set; } = TimeSpan.FromSeconds(120);

        /// <summary>
        /// The app's data folder: EVTEREX_DATA_DIR, else LocalApplicationData/EVTEREX (what
        /// Xamarin.Essentials.FileSystem uses). Set it before Start to use another one.
        /// </summary>
        public string Data_Folder
        {
            get
            {
                if (data_folder == null)
                {
                    string folder = Environment.GetEnvironmentVariable("EVTEREX_DATA_DIR");
                    if (string.IsNullOrWhiteSpace(folder))
                    {
                        folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "EVTEREX");
                    }
                    data_folder = Path.GetFullPath(folder);
                }
                return data_folder;
            }
            set { data_folder = value == null ? null : Path.GetFullPath(value); }
        }

        /// <summary>The question the phone waits to have answered (the media picker's file), or null.</summary>
        public string Question
        {
            get { lock (gate) return question?.Text; }
        }

        /// <summary>True once the app's activity has finished (e.g. back on the first page).</summary>
        public bool Is_Closed
        {
            get { return activity != null && activity.IsFinishing; }
        }

        /// <summary>Starts the UI loop and the app (or the example page) and waits until the first screen has settled.</summary>
        public void Start()
        {
            if (started) throw new InvalidOperationException("The phone is already started");
            started = true;
            Prepare_Folders();
            Load_App_Assemblies();
            MediaPicker.Host_Pick_File = Ask_For_File;
            http = Http_Watch.Start();
            screen_state.Report = message => Console.Error.WriteLine("Device: " + message);
            screen_state.Focus_Requested = Set_Focus;
            last_host_line = Last_Host_Line();
            idle_timers = Timer.ActiveCount;

            loop_stop = new CancellationTokenSource();
            loop_thread = new Thread(() => Host_Loop.Run(loop_stop.Token)) { Name = "main", IsBackground = true };
            loop_thread.Start();
            Stopwatch wait = Stopwatch.StartNew();
            while (!Host_Loop.Is_Running)
            {
                if (wait.Elapsed > TimeSpan.FromSeconds(10)) throw new InvalidOperationException("The UI loop did not start");
                Thread.Sleep(5);
            }

            On_Main_Thread(() =>
            {
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, arguments) =>
                {
                    lock (gate) alerts.Add(arguments);
                });
                if (string.IsNullOrEmpty(Example))
                {
                    Start_Activity();
                }
                else
                {
                    Start_Example();
                }
                return 0;
            }, Start_Timeout);
            Settle();
        }

        /// <summary>The screen as it is now, numbered; the numbers are what the next command refers to.</summary>
        public string Screen()
        {
            try
            {
                Frame frame = On_Main_Thread(Draw, TimeSpan.FromSeconds(10));
                lock (gate) shown = frame.Items;
                return frame.Text;
            }
            catch (TimeoutException)
            {
                return "(the main thread is busy)";
            }
        }

        /// <summary>
        /// Runs one command line, lets the UI loop settle and returns what the phone showed: the
        /// lines of Launcher/Share/Email/… since the last command, then the new screen, or an error
        /// message. While a question is open (Question), the line is its answer.
        /// </summary>
        public string Command(string line)
        {
            line = (line ?? "").Trim();
            string lower = line.ToLowerInvariant();
            if (lower == "quit" || lower == "exit")
            {
                Stop();
                return "bye";
            }
            if (!started) return "error: the phone is not started";
            if (stopped) return "error: the phone is off";
            Pending_Question open;
            lock (gate)
            {
                open = question;
                question = null;
            }
            idle_timers = Timer.ActiveCount;
            if (open != null)
            {
                open.Answer.TrySetResult(line);
                return Output(Settle());
            }
            if (line.Length == 0) return Output(Settle());
            string word = line.Split(' ')[0];
            string verb = word.ToLowerInvariant();
            string rest = line.Substring(word.Length).Trim();
            try
            {
                switch (verb)
                {
                    case "help":
                    case "?":
                        return Help_Text;
                    case "notifications":
                        return Notifications();
                }
                if (Is_Closed && verb != "wait") return Output("(the app is closed)");
                string error;
                switch (verb)
                {
                    case "tap":
                        error = On_Main_Thread(() => Tap(Item(rest, out _)), TimeSpan.FromSeconds(30));
                        break;
                    case "type":
                        error = On_Main_Thread(() => Type_Text(Item(rest, out string text), text), TimeSpan.FromSeconds(30));
                        break;
                    case "toggle":
                        error = On_Main_Thread(() => Toggle(Item(rest, out _)), TimeSpan.FromSeconds(30));
                        break;
                    case "pick":
                        error = On_Main_Thread(() => Pick(Item(rest, out string index), index), TimeSpan.FromSeconds(30));
                        break;
                    case "date":
                        error = On_Main_Thread(() => Set_Date(Item(rest, out string date), date), TimeSpan.FromSeconds(30));
                        break;
                    case "time":
                        error = On_Main_Thread(() => Set_Time(Item(rest, out string time), time), TimeSpan.FromSeconds(30));
                        break;
                    case "menu":
                        error = On_Main_Thread(Toggle_Menu, TimeSpan.FromSeconds(30));
                        break;
                    case "back":
                        error = On_Main_Thread(Back, TimeSpan.FromSeconds(30));
                        break;
                    case "notify":
                        error = Notify(rest);
                        break;
                    case "push":
                        error = Push(rest);
                        break;
                    case "push-action":
                    case "push-dismiss":
                        error = Push_Notification_Intent(verb == "push-action", rest);
                        break;
                    case "wait":
                        if (!double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds) || seconds < 0)
                        {
                            return "error: wait S needs a number of seconds";
                        }
                        Thread.Sleep(TimeSpan.FromSeconds(seconds));
                        error = null;
                        break;
                    default:
                        return "error: unknown command \"" + word + "\" (help lists the commands)";
                }
                if (error != null) return "error: " + error;
                return Output(Settle());
            }
            catch (Command_Error ex)
            {
                return "error: " + ex.Message;
            }
            catch (TimeoutException ex)
            {
                return "error: " + ex.Message;
            }
            catch (Exception ex)
            {
                return "error: the command failed: " + ex;
            }
        }

        /// <summary>The lines the app had the phone print (Launcher, Share, Email, …) since the last call.</summary>
        public string New_Host_Lines()
        {
            List<string> lines = new List<string>();
            lock (Host_Log.Lines)
            {
                int start = 0;
                if (last_host_line != null)
                {
                    for (int i = Host_Log.Lines.Count - 1; i >= 0; i--)
                    {
                        if (ReferenceEquals(Host_Log.Lines[i], last_host_line))
                        {
                            start = i + 1;
                            break;
                        }
                    }
                }
                for (int i = start; i < Host_Log.Lines.Count; i++) lines.Add(Host_Log.Lines[i]);
                if (Host_Log.Lines.Count > 0) last_host_line = Host_Log.Lines[Host_Log.Lines.Count - 1];
            }
            if (activity != null && activity.IsFinishing && !finish_reported)
            {
                finish_reported = true;
                lines.Add("Activity: " + activity.GetType().Name + " finished");
            }
            return lines.Count == 0 ? "" : string.Join("\n", lines) + "\n";
        }

        /// <summary>The app goes to the background (OnPause/OnStop), then the UI loop stops.</summary>
        public void Stop()
        {
            if (!started || stopped) return;
            stopped = true;
            Pending_Question open;
            lock (gate)
            {
                open = question;
                question = null;
            }
            open?.Answer.TrySetResult(null);
            if (loop_thread != null && Host_Loop.Is_Running)
            {
                try
                {
                    On_Main_Thread(() =>
                    {
                        if (activity != null && !activity.IsFinishing) activity.Perform_Pause();
                        return 0;
                    }, TimeSpan.FromSeconds(10));
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("Device: the app's pause failed: " + ex);
                }
            }
            loop_stop?.Cancel();
            loop_thread?.Join(TimeSpan.FromSeconds(5));
            MediaPicker.Host_Pick_File = null;
            http?.Dispose();
        }

        // ---- start ----

        /// <summary>
        /// The app's folders: the data folder (EVTEREX_DATA_DIR), and HOME and the XDG folders inside
        /// it, created, so Environment.GetFolderPath gives the app folders of its own.
        /// </summary>
        void Prepare_Folders()
        {
            string folder = Data_Folder;
            string home = Path.Combine(folder, "home");
            string config = Path.Combine(home, ".config");
            string data = Path.Combine(home, ".local", "share");
            string cache = Path.Combine(home, ".cache");
            foreach (string path in new[] { folder, home, config, data, cache }) Directory.CreateDirectory(path);
            Environment.SetEnvironmentVariable("EVTEREX_DATA_DIR", folder);
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            Environment.SetEnvironmentVariable("XDG_CACHE_HOME", cache);
        }

        /// <summary>Loads the app's assemblies, as the phone's package does, so Forms.Init sees their renderers.</summary>
        static void Load_App_Assemblies()
        {
            Queue<Assembly> queue = new Queue<Assembly>();
            HashSet<string> seen = new HashSet<string>();
            queue.Enqueue(typeof(EVTEREX.App).Assembly);
            queue.Enqueue(typeof(Phone).Assembly);
            while (queue.Count > 0)
            {
                Assembly assembly = queue.Dequeue();
                if (!seen.Add(assembly.GetName().Name)) continue;
                foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
                {
                    if (seen.Contains(reference.Name) || reference.Name.StartsWith("System", StringComparison.Ordinal) || reference.Name.StartsWith("Microsoft", StringComparison.Ordinal)) continue;
                    try
                    {
                        queue.Enqueue(Assembly.Load(reference));
                    }
                    catch (Exception)
                    {
                        // Not shipped with the app: nothing to register from it.
                    }
                }
            }
        }

        void Start_Activity()
        {
            Type launcher = Find_Launcher();
            if (launcher == null) throw new InvalidOperationException("No activity with [Activity(MainLauncher = true)] in the app");
            activity = (Android.App.Activity)Activator.CreateInstance(launcher);
            screen_state.Context = activity;
            activity.Perform_Create(null);
        }

        static Type Find_Launcher()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types.Where(type => type != null).ToArray();
                }
                foreach (Type type in types)
                {
                    if (!typeof(Android.App.Activity).IsAssignableFrom(type) || type.IsAbstract) continue;
                    Android.App.ActivityAttribute attribute = type.GetCustomAttribute<Android.App.ActivityAttribute>();
                    if (attribute != null && attribute.MainLauncher) return type;
                }
            }
            return null;
        }

        void Start_Example()
        {
            if (!string.Equals(Example, "calendar", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Unknown example \"" + Example + "\" (there is: calendar)");
            }
            screen_state.Context = Android.App.Application.Context;
            Forms.Init(Android.App.Application.Context, null);
            EasyCalendarControl.Example.CalendarExampleApp app = new EasyCalendarControl.Example.CalendarExampleApp();
            Application.SetCurrentApplication(app);
            app.SendStart();
        }

        // ---- the main thread ----

        /// <summary>Runs the function on the UI loop and waits for it; its exception is thrown here.</summary>
        static T On_Main_Thread<T>(Func<T> function, TimeSpan timeout)
        {
            TaskCompletionSource<T> done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Host_Loop.Post(() =>
            {
                try
                {
                    done.TrySetResult(function());
                }
                catch (Exception ex)
                {
                    done.TrySetException(ex);
                }
            });
            try
            {
                if (!done.Task.Wait(timeout)) throw new TimeoutException("the main thread did not answer within " + timeout.TotalSeconds + " s");
            }
            catch (AggregateException ex) when (ex.InnerExceptions.Count == 1)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
            return done.Task.Result;
        }

        sealed class Frame
        {
            public string Text;
            public List<Shown_Item> Items;
        }

        /// <summary>One drawing of the screen (on the main thread).</summary>
        Frame Draw()
        {
            if (Is_Closed) return new Frame { Text = "(the app is closed)", Items = new List<Shown_Item>() };
            List<AlertArguments> open_alerts;
            lock (gate) open_alerts = new List<AlertArguments>(alerts);
            Screen_Builder builder = new Screen_Builder(screen_state);
            string text;
            try
            {
                text = builder.Build(Application.Current, open_alerts);
            }
            catch (Exception ex)
            {
                text = "(the screen could not be drawn: " + ex + ")";
            }
            return new Frame { Text = text, Items = builder.Items };
        }

        /// <summary>
        /// Draws the screen until it stays the same for Settle_Time with no HTTP request under way
        /// and no work queued, and (for Timer_Settle_Time) no more timers running than before the
        /// command; at most Max_Settle_Time, or until a question is asked. Its numbering becomes current.
        /// </summary>
        string Settle()
        {
            Stopwatch clock = Stopwatch.StartNew();
            string last = null;
            TimeSpan last_change = TimeSpan.Zero;
            Frame frame = null;
            while (true)
            {
                try
                {
                    TimeSpan left = Max_Settle_Time - clock.Elapsed;
                    frame = On_Main_Thread(Draw, left > TimeSpan.FromSeconds(1) ? left : TimeSpan.FromSeconds(1));
                }
                catch (TimeoutException)
                {
                    return (last ?? "") + "\n(the main thread is busy)";
                }
                if (frame.Text != last)
                {
                    last = frame.Text;
                    last_change = clock.Elapsed;
                }
                bool busy = http.In_Flight > 0 || ThreadPool.PendingWorkItemCount > 0
                    || (Timer.ActiveCount > idle_timers && clock.Elapsed < Timer_Settle_Time);
                if (Question != null) break;
                if (!busy && clock.Elapsed - last_change >= Settle_Time) break;
                if (clock.Elapsed >= Max_Settle_Time) break;
                Thread.Sleep(50);
            }
            lock (gate) shown = frame.Items;
            return frame.Text;
        }

        string Output(string screen)
        {
            StringBuilder text = new StringBuilder(New_Host_Lines());
            text.Append(screen);
            string open = Question;
            if (open != null) text.Append("\n").Append(open);
            return text.ToString();
        }

        // ---- commands (on the main thread) ----

        sealed class Command_Error : Exception
        {
            public Command_Error(string message) : base(message) { }
        }

        /// <summary>The shown item numbered by the first word of rest; the remainder goes to argument.</summary>
        Shown_Item Item(string rest, out string argument)
        {
            string[] parts = rest.Split(new[] { ' ' }, 2);
            argument = parts.Length > 1 ? parts[1].Trim() : "";
            if (!int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int number))
            {
                throw new Command_Error("which item? give its number, e.g. tap 3");
            }
            lock (gate)
            {
                if (number < 1 || number > shown.Count) throw new Command_Error("there is no item [" + number + "] on the screen");
                return shown[number - 1];
            }
        }

        string Tap(Shown_Item item)
        {
            switch (item.Kind)
            {
                case Item_Kind.Button:
                    {
                        Button button = (Button)item.Target;
                        if (!button.IsEnabled) return "the button is disabled";
                        button.SendPressed();
                        button.SendReleased();
                        button.SendClicked();
                        return null;
                    }
                case Item_Kind.Tap:
                    {
                        View view = (View)item.Target;
                        if (!view.IsEnabled) return "it is disabled";
                        List<TapGestureRecognizer> taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                        List<TapGestureRecognizer> single = taps.Where(tap => tap.NumberOfTapsRequired <= 1).ToList();
                        foreach (TapGestureRecognizer tap in single.Count > 0 ? single : taps) tap.SendTapped(view);
                        return null;
                    }
                case Item_Kind.Toolbar:
                    {
                        ToolbarItem toolbar_item = (ToolbarItem)item.Target;
                        if (!toolbar_item.IsEnabled) return "the toolbar item is disabled";
                        ((IMenuItemController)toolbar_item).Activate();
                        return null;
                    }
                case Item_Kind.List_Item:
                    {
                        ListView list = (ListView)item.Owner;
                        Cell cell = (Cell)item.Target;
                        if (item.Group >= 0) list.NotifyRowTapped(item.Group, item.Index, cell);
                        else list.NotifyRowTapped(item.Index, cell);
                        return null;
                    }
                case Item_Kind.Collection_Item:
                    {
                        SelectableItemsView list = (SelectableItemsView)item.Target;
                        if (list.SelectionMode == SelectionMode.Multiple)
                        {
                            List<object> selected = new List<object>(list.SelectedItems ?? new List<object>());
                            if (!selected.Remove(item.Data)) selected.Add(item.Data);
                            list.UpdateSelectedItems(selected);
                        }
                        else
                        {
                            ((IElementController)list).SetValueFromRenderer(SelectableItemsView.SelectedItemProperty, item.Data);
                        }
                        return null;
                    }
                case Item_Kind.Entry:
                case Item_Kind.Editor:
                case Item_Kind.Search:
                case Item_Kind.Web:
                    {
                        VisualElement element = (VisualElement)item.Target;
                        if (!element.IsEnabled) return "it is disabled";
                        Set_Focus(element, true);
                        return null;
                    }
                case Item_Kind.Web_Link:
                    {
                        // As the platform's web view does: the app hears of the navigation first and
                        // may cancel it; else the page is loaded.
                        WebView web = (WebView)item.Target;
                        string url = (string)item.Data;
                        UrlWebViewSource page = new UrlWebViewSource { Url = url };
                        WebNavigatingEventArgs navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, page, url);
                        ((IWebViewController)web).SendNavigating(navigating);
                        if (navigating.Cancel) return null;
                        ((IElementController)web).SetValueFromRenderer(WebView.SourceProperty, page);
                        ((IWebViewController)web).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, page, url, WebNavigationResult.Success));
                        return null;
                    }
                case Item_Kind.Switch:
                    return Toggle(item);
                case Item_Kind.Picker:
                    return "a picker is used with: pick N i";
                case Item_Kind.Date:
                    return "a date picker is used with: date N yyyy-MM-dd";
                case Item_Kind.Time:
                    return "a time picker is used with: time N HH:mm";
                case Item_Kind.Dialog_Button:
                    {
                        AlertArguments alert = (AlertArguments)item.Target;
                        lock (gate) alerts.Remove(alert);
                        alert.SetResult(item.Accept);
                        return null;
                    }
            }
            return "this item cannot be tapped";
        }

        string Type_Text(Shown_Item item, string text)
        {
            InputView input = item.Target as InputView;
            if (input == null) return "item is not a text field";
            if (!input.IsEnabled) return "the text field is disabled";
            if (input.IsReadOnly) return "the text field is read-only";
            Set_Focus(input, true);
            if (!input.IsFocused) return null;
            ((IElementController)input).SetValueFromRenderer(InputView.TextProperty, text);
            switch (input)
            {
                case Entry entry:
                    entry.SendCompleted();
                    break;
                case Editor editor:
                    editor.SendCompleted();
                    break;
                case SearchBar search:
                    search.OnSearchButtonPressed();
                    break;
            }
            if (input.IsFocused) Set_Focus(input, false);
            return null;
        }

        string Toggle(Shown_Item item)
        {
            if (!(item.Target is Switch toggle)) return "item is not a switch";
            if (!toggle.IsEnabled) return "the switch is disabled";
            ((IElementController)toggle).SetValueFromRenderer(Switch.IsToggledProperty, !toggle.IsToggled);
            return null;
        }

        string Pick(Shown_Item item, string argument)
        {
            if (!(item.Target is Picker picker)) return "item is not a picker";
            if (!picker.IsEnabled) return "the picker is disabled";
            if (!int.TryParse(argument, NumberStyles.Integer, CultureInfo.InvariantCulture, out int index) || index < 0 || index >= picker.Items.Count)
            {
                return "pick N i needs an index from 0 to " + (picker.Items.Count - 1);
            }
            ((IElementController)picker).SetValueFromRenderer(Picker.SelectedIndexProperty, index);
            return null;
        }

        string Set_Date(Shown_Item item, string argument)
        {
            if (!(item.Target is DatePicker picker)) return "item is not a date picker";
            if (!picker.IsEnabled) return "the date picker is disabled";
            if (!DateTime.TryParseExact(argument, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
            {
                return "date N needs a date as yyyy-MM-dd";
            }
            if (date < picker.MinimumDate.Date || date > picker.MaximumDate.Date)
            {
                return "the date picker allows " + picker.MinimumDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + " to " + picker.MaximumDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
            ((IElementController)picker).SetValueFromRenderer(DatePicker.DateProperty, date);
            return null;
        }

        string Set_Time(Shown_Item item, string argument)
        {
            if (!(item.Target is TimePicker picker)) return "item is not a time picker";
            if (!picker.IsEnabled) return "the time picker is disabled";
            if (!TimeSpan.TryParseExact(argument, new[] { @"h\:mm", @"hh\:mm" }, CultureInfo.InvariantCulture, out TimeSpan time) || time.TotalHours >= 24)
            {
                return "time N needs a time as HH:mm";
            }
            ((IElementController)picker).SetValueFromRenderer(TimePicker.TimeProperty, time);
            return null;
        }

        /// <summary>The platform's answer to a focus change: one element has the focus at a time.</summary>
        void Set_Focus(VisualElement element, bool focus)
        {
            if (focus)
            {
                VisualElement before = screen_state.Focused;
                if (before != null && before != element) Set_Focus(before, false);
                screen_state.Focused = element;
                if (!element.IsFocused) ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            }
            else
            {
                if (screen_state.Focused == element) screen_state.Focused = null;
                if (element.IsFocused) ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            }
        }

        string Toggle_Menu()
        {
            lock (gate)
            {
                if (alerts.Count > 0) return "a dialog is open: answer it first";
            }
            Page page = Application.Current?.MainPage;
            while (page != null && !(page is FlyoutPage))
            {
                page = page is IPageContainer<Page> container ? container.CurrentPage : null;
            }
            if (!(page is FlyoutPage flyout)) return "this screen has no menu";
            ((IElementController)flyout).SetValueFromRenderer(FlyoutPage.IsPresentedProperty, !flyout.IsPresented);
            return null;
        }

        /// <summary>The back key: an open dialog is cancelled, else the activity handles it.</summary>
        string Back()
        {
            AlertArguments alert = null;
            lock (gate)
            {
                if (alerts.Count > 0)
                {
                    alert = alerts[alerts.Count - 1];
                    alerts.RemoveAt(alerts.Count - 1);
                }
            }
            if (alert != null)
            {
                alert.SetResult(false);
                return null;
            }
            if (activity != null)
            {
                activity.OnBackPressed();
                return null;
            }
            Page main = Application.Current?.MainPage;
            if (main != null && main.Navigation.ModalStack.Count > 0)
            {
                Page top = main.Navigation.ModalStack[main.Navigation.ModalStack.Count - 1];
                if (!top.SendBackButtonPressed()) main.Navigation.PopModalAsync();
                return null;
            }
            if (main != null && !main.SendBackButtonPressed()) return "nothing to go back to";
            return null;
        }

        string Notifications()
        {
            IList<NotificationRequest> list = LocalNotificationCenter.Current.GetPendingNotificationList().Result;
            lock (gate) notification_list = list;
            if (list.Count == 0) return "(no notifications pending)";
            StringBuilder text = new StringBuilder("notifications:");
            for (int i = 0; i < list.Count; i++)
            {
                NotificationRequest request = list[i];
                string when = request.Schedule?.NotifyTime?.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) ?? "now";
                text.Append("\n  ").Append(i + 1).Append(") ").Append(when).Append("  ").Append(request.Title);
                if (!string.IsNullOrEmpty(request.Description)) text.Append(" — ").Append(One_Line(request.Description));
            }
            return text.ToString();
        }

        /// <summary>
        /// Taps the N-th notification of the last list: as on the phone, the activity gets an intent
        /// that names the notification (OnNewIntent).
        /// </summary>
        string Notify(string rest)
        {
            IList<NotificationRequest> list;
            lock (gate) list = notification_list;
            if (list == null)
            {
                list = LocalNotificationCenter.Current.GetPendingNotificationList().Result;
                lock (gate) notification_list = list;
            }
            if (!int.TryParse(rest, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number) || number < 1 || number > list.Count)
            {
                return list.Count == 0 ? "there is no notification (see: notifications)" : "notify N needs a number from 1 to " + list.Count + " (see: notifications)";
            }
            int id = list[number - 1].NotificationId;
            lock (gate) notification_list = null;
            return On_Main_Thread(() =>
            {
                if (activity != null && !activity.IsFinishing)
                {
                    Android.Content.Intent intent = new Android.Content.Intent();
                    intent.PutExtra(LocalNotificationCenter.Host_Intent_Extra_Notification_Id, id);
                    activity.Perform_New_Intent(intent);
                    return null;
                }
                return LocalNotificationCenter.Host_Tap(id) ? null : "the notification is gone";
            }, TimeSpan.FromSeconds(30));
        }

        /// <summary>A push message arrives; the push service hands it over on a worker thread.</summary>
        static string Push(string rest)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            foreach (string token in Tokens(rest))
            {
                int equals = token.IndexOf('=');
                if (equals <= 0) return "push needs key=value pairs, e.g. push title=Hello body=\"a text\"";
                data[token.Substring(0, equals)] = token.Substring(equals + 1);
            }
            if (data.Count == 0) return "push needs key=value pairs, e.g. push title=Hello body=\"a text\"";
            Task delivery = Task.Run(() => MideLor.SwitchPushNotificationManager.Deliver(data));
            if (!delivery.Wait(TimeSpan.FromSeconds(30))) return "the push delivery did not finish within 30 s";
            return null;
        }

        /// <summary>
        /// The user acts on a notification the push service showed: taps its action button ID
        /// (push-action) or swipes it away (push-dismiss). As on the phone, the notification's intent,
        /// with the message data as extras, goes to the app's broadcast receiver on the main thread.
        /// </summary>
        string Push_Notification_Intent(bool action, string rest)
        {
            List<string> tokens = Tokens(rest);
            Android.Content.Intent intent = new Android.Content.Intent();
            if (action)
            {
                if (tokens.Count == 0 || tokens[0].Contains('=')) return "push-action needs the action's id first, e.g. push-action open title=Hello";
                intent.PutExtra(MideLor.SwitchPushNotificationManager.Action_Identifier_Key, tokens[0]);
                tokens.RemoveAt(0);
            }
            foreach (string token in tokens)
            {
                int equals = token.IndexOf('=');
                if (equals <= 0) return "push-action and push-dismiss take key=value pairs, e.g. push-dismiss title=Hello";
                string key = token.Substring(0, equals);
                string value = token.Substring(equals + 1);
                // The push service puts the notification's id as a number.
                if (key == "action_notification_id" && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int id)) intent.PutExtra(key, id);
                else intent.PutExtra(key, value);
            }
            return On_Main_Thread(() =>
            {
                Android.Content.BroadcastReceiver receiver = action ? new MideLor.PushNotificationActionReceiver() : new MideLor.PushNotificationDeletedReceiver();
                receiver.OnReceive((Android.Content.Context)activity ?? Android.App.Application.Context, intent);
                return (string)null;
            }, TimeSpan.FromSeconds(30));
        }

        /// <summary>
        /// Splits at spaces outside quotes, as a shell does: "…" (where \" is a quote) and '…'
        /// (taken as it is, handy for JSON) group words; the quotes are removed.
        /// </summary>
        static List<string> Tokens(string text)
        {
            List<string> tokens = new List<string>();
            StringBuilder token = new StringBuilder();
            char quote = '\0';
            bool any = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                bool escaped_quote = c == '\\' && i + 1 < text.Length && text[i + 1] == '"';
                if (quote == '\'')
                {
                    if (c == '\'') quote = '\0';
                    else token.Append(c);
                }
                else if (escaped_quote)
                {
                    token.Append('"');
                    i++;
                    any = true;
                }
                else if (quote == '"')
                {
                    if (c == '"') quote = '\0';
                    else token.Append(c);
                }
                else if (c == '"' || c == '\'')
                {
                    quote = c;
                    any = true;
                }
                else if (char.IsWhiteSpace(c))
                {
                    if (any) tokens.Add(token.ToString());
                    token.Clear();
                    any = false;
                }
                else
                {
                    token.Append(c);
                    any = true;
                }
            }
            if (any) tokens.Add(token.ToString());
            return tokens;
        }

        static string One_Line(string text)
        {
            return (text ?? "").Replace("\r", "").Replace("\n", " ");
        }

        // ---- questions to the user ----

        sealed class Pending_Question
        {
            public Pending_Question(string text)
            {
                Text = text;
            }

            public string Text { get; }
            public TaskCompletionSource<string> Answer { get; } = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        /// <summary>The media picker's screen: the user names an image file (the next command line); empty cancels.</summary>
        string Ask_For_File()
        {
            Pending_Question open = new Pending_Question("MediaPicker: name an image file (an empty line cancels):");
            lock (gate)
            {
                if (stopped) return null;
                question = open;
            }
            string answer = open.Answer.Task.Result;
            return string.IsNullOrWhiteSpace(answer) ? null : answer.Trim().Trim('"');
        }

        static string Last_Host_Line()
        {
            lock (Host_Log.Lines)
            {
                return Host_Log.Lines.Count > 0 ? Host_Log.Lines[Host_Log.Lines.Count - 1] : null;
            }
        }
    }
}
