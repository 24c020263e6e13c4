/*
 * Helpers for the xunit tests that start the GalsaRio host. They give each test a fresh data
 * folder through XDG_DATA_HOME and build the service provider by calling Program's private
 * RegisterModule through reflection. They also run a HostWin with its own message loop, read
 * values on its UI thread, poll until a condition holds, and send input through xdotool. Parallel
 * test runs are turned off because the environment variable and the UI culture these tests set
 * apply to the whole process.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SequoiaClientHost;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalsaRio.Tests
{
    internal static class TestHost
    {
        // A new LocalApplicationData (Mono reads XDG_DATA_HOME), so the Natasha folder and the logs are the test's own.
        public static string NewDataHome()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each call gets a new,
            // unshared folder.
            string dir = Path.Combine(Path.GetTempPath(), "galsario-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // This is process-wide, so anything that reads the variable later in the run sees this
            // folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
            return dir;
        }

        public static ServiceProvider BuildServices(bool debugMode = false)
        {
            // The configuration holds only this key, and bool.ToString gives "True" or "False".
            IConfiguration configuration = new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string?> { ["AppLogSetting:DebugMode"] = debugMode.ToString() })
                .Build();
            var services = new ServiceCollection();
            // RegisterModule is private and static on Program, so it is reached through reflection
            // with arguments in its parameter order. Exceptions it throws arrive wrapped in
            // TargetInvocationException.
            ProgramMethod("RegisterModule").Invoke(null, new object[] { configuration, services });
            return services.BuildServiceProvider();
        }

        /// <summary>
        /// If no such method exists the result is null despite the `!`, and the caller's Invoke
        /// then throws.
        /// </summary>
        public static MethodInfo ProgramMethod(string name) => typeof(Program).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static)!;

        public static bool WaitFor(Func<bool> condition, int seconds = 10)
        {
            var watch = Stopwatch.StartNew();
            // The method polls every 100 ms and returns false once more than the given seconds
            // have passed, so the default of 10 allows about 100 checks.
            while (!condition())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(seconds))
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }

        // Runs a HostWin on a UI thread of its own, as Main runs it.
        public static (HostWin Form, Thread UIThread) Run(Action<HostWin> setUp)
        {
            // This hands the form created on the UI thread back to the calling thread.
            var created = new TaskCompletionSource<HostWin>();
            var uiThread = new Thread(() =>
            {
                var form = new HostWin(null);
                // setUp runs on the UI thread before the message loop starts, so whatever it
                // attaches is in place before the form is shown.
                setUp(form);
                created.SetResult(form);
                // Application.Run blocks this thread until the form closes, which is why the
                // result is set before it.
                Application.Run(form);
            });
            // WinForms needs an STA thread, and the apartment must be set before Start.
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.Start();
            // Result blocks the caller until the form exists and setUp has finished.
            return (created.Task.Result, uiThread);
        }

        /// <summary>
        /// Control.Invoke runs the delegate on the control's own thread and returns it as object,
        /// hence the cast.
        /// </summary>
        public static T OnUIThread<T>(Control control, Func<T> read) => (T)control.Invoke(read);

        public static void Xdotool(string arguments)
        {
            // The caller waits for xdotool to exit, so its keystrokes have been sent before this
            // returns.
            using (Process process = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false })!)
            {
                process.WaitForExit();
            }
        }
    }
}
