using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace EVTEREX.Tests
{
    /// <summary>
    /// Runs the app as a user does: the device stand-in with commands on its input, and the
    /// server stand-in on a free local port.
    /// </summary>
    internal static class Device_Run
    {
        public static string Repo_Root
        {
            get
            {
                // Walks up from the test output folder to the folder holding EVTEREX.sln, so the
                // tests must run beneath it.
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "EVTEREX.sln"))) dir = dir.Parent;
                return dir.FullName;
            }
        }

        private static string Output_Of(string project)
        {
            // the same configuration as this test build (bin/<config>/net10.0)
            string config = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;
            return Path.Combine(Repo_Root, "stubs", project, "bin", config, "net10.0", project + ".dll");
        }

        /// <summary>
        /// A fresh install, less the diagnostic-data question that a first start shows at random.
        /// </summary>
        public static string New_Data_Dir()
        {
            string data = Directory.CreateDirectory(Path.Combine(Test_Environment.Data_Dir, "device-" + Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(data, "Preferences.json"), "{\"Send_Diagnostic_Data_Layer_Hide_Forever\":{\"Type\":\"Boolean\",\"Value\":true}}");
            return data;
        }

        /// <summary>
        /// One start of the app: the commands, then quit. Returns what the device printed.
        /// </summary>
        public static string Session(string data_Dir, string api_Url, params string[] commands)
        {
            var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add(Output_Of("Device"));
            // Without a data folder the device runs the calendar example on a new folder. Without
            // an API URL it is pointed at loopback port 9, where the tests start no server.
            if (data_Dir == null) { info.ArgumentList.Add("--example"); info.ArgumentList.Add("calendar"); }
            info.Environment["EVTEREX_DATA_DIR"] = data_Dir ?? New_Data_Dir();
            info.Environment["EVTEREX_API_URL"] = api_Url ?? "http://127.0.0.1:9/1.0/";
            info.Environment["EVTEREX_SENTRY_DSN"] = "http://public@127.0.0.1:9/1";
            using var process = Process.Start(info);
            // Standard error is drained in the background before any input is written, so a full
            // error pipe cannot block the device while this thread reads output.
            var error = process.StandardError.ReadToEndAsync();
            // quit is always appended, and closing input afterwards ends the device's command
            // stream.
            foreach (var line in commands.Append("quit")) process.StandardInput.WriteLine(line);
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd();
            // Waits up to 180 s, then kills a device that is still running, together with its
            // child processes.
            if (!process.WaitForExit(180000)) process.Kill(true);
            return output + error.Result;
        }

        /// <summary>
        /// The text the device printed after the last command.
        /// </summary>
        public static string Last_Screen(string output)
        {
            // Finds "\n> quit", then the last prompt before it. For example, "…\n> tap
            // 1\n(pageMain)…\n> quit" gives "\n> tap 1\n(pageMain)…\n> quit".
            return output.Substring(output.LastIndexOf("\n> ", output.LastIndexOf("\n> quit") - 1));
        }

        public static Process Start_Server(out string api_Url, string data_Dir = null)
        {
            // Port 0 lets the system pick a free port, which is noted and released for the server
            // to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add(Output_Of("ApiServer"));
            foreach (var a in new[] { "--urls", "http://127.0.0.1:" + port, "--data", data_Dir ?? New_Data_Dir() }) info.ArgumentList.Add(a);
            var process = Process.Start(info);
            process.OutputDataReceived += (s, e) => { };
            // Both pipes are read asynchronously so the server never stalls on a full output
            // buffer.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            api_Url = "http://127.0.0.1:" + port + "/1.0/";
            // Polls up to 300 times at 100 ms intervals, about 30 s in all, until a TCP connect
            // succeeds. The process is returned either way.
            for (int i = 0; i < 300; i++)
            {
                try { using var client = new TcpClient("127.0.0.1", port); break; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            return process;
        }
    }
}
