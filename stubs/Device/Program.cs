// Stand-in for the phone's screen and keyboard: a console program. It starts the phone (Phone),
// prints the screen, reads one command a line from stdin (typed, or piped in) and prints the new
// screen, until "quit" or the end of the input. What the app writes to the console (its log) goes to
// logcat.txt in the data folder (with --logcat to stderr), so stdout shows only the screens.
using System;
using System.IO;
using System.Text;

namespace Device
{
    public static class Program
    {
        const string Usage =
            "usage: Device [--example calendar] [--data FOLDER] [--logcat] [--settle MS]\n" +
            "  --example calendar  show the calendar control's example page instead of the app\n" +
            "  --data FOLDER       the app's data folder (default: EVTEREX_DATA_DIR, else LocalApplicationData/EVTEREX)\n" +
            "  --logcat            the app's console output goes to stderr instead of logcat.txt\n" +
            "  --settle MS         quiet time (ms) after which the screen counts as settled (default 400)";

        public static int Main(string[] args)
        {
            Phone phone = new Phone();
            bool logcat_to_stderr = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--example" when i + 1 < args.Length:
                        phone.Example = args[++i];
                        break;
                    case "--data" when i + 1 < args.Length:
                        phone.Data_Folder = args[++i];
                        break;
                    case "--logcat":
                        logcat_to_stderr = true;
                        break;
                    case "--settle" when i + 1 < args.Length && int.TryParse(args[i + 1], out int ms):
                        phone.Settle_Time = TimeSpan.FromMilliseconds(ms);
                        i++;
                        break;
                    case "--help":
                    case "-h":
                        Console.WriteLine(Usage);
                        return 0;
                    default:
                        Console.Error.WriteLine("unknown option " + args[i]);
                        Console.Error.WriteLine(Usage);
                        return 2;
                }
            }

            Console.OutputEncoding = new UTF8Encoding(false);
            TextWriter screen = Console.Out;
            string folder = phone.Data_Folder;
            Directory.CreateDirectory(folder);
            string logcat_path = Path.Combine(folder, "logcat.txt");
            TextWriter logcat = logcat_to_stderr
                ? Console.Error
                : TextWriter.Synchronized(new StreamWriter(new FileStream(logcat_path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite), new UTF8Encoding(false)) { AutoFlush = true });
            Console.SetOut(logcat);

            bool interactive = !Console.IsInputRedirected;
            screen.WriteLine("Device: data folder " + folder + (logcat_to_stderr ? "" : ", the app's log in " + logcat_path));
            try
            {
                phone.Start();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Device: the app did not start: " + ex);
                phone.Stop();
                return 1;
            }
            screen.WriteLine(phone.New_Host_Lines() + phone.Screen());
            if (interactive) screen.WriteLine("(help lists the commands)");

            while (true)
            {
                if (interactive)
                {
                    screen.Write("> ");
                    screen.Flush();
                }
                string line = Console.In.ReadLine();
                if (line == null) break;
                if (!interactive) screen.WriteLine("> " + line);
                string verb = line.Trim().ToLowerInvariant();
                if (verb == "quit" || verb == "exit") break;
                screen.WriteLine();
                screen.WriteLine(phone.Command(line));
            }
            phone.Stop();
            screen.Flush();
            return 0;
        }
    }
}
