/*
 * Tests for picking a language file, the native message box and the crash reporter. Every test
 * gets its own data folder. The language checks write one-key JSON files whose value names the
 * file, so each answer shows which file was chosen. The crash tests stand up an HttpListener on a
 * free loopback port and read the JSON body the reporter posts to /api/crash-reports. One test
 * also calls Program's private unhandled-exception handler by reflection after setting its logger.
 */
using Ixtelin.Language;
using IxtelinSequoia.CrashReporter;
using IxtelinSequoia.Logger;
using SequoiaClientHost;
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace GalsaRio.Tests
{
    public class WebView2AndCrashReportTests
    {
        /// <summary>
        /// xunit creates a new instance for each test, so each test sets XDG_DATA_HOME to a folder
        /// of its own.
        /// </summary>
        private readonly string _dir = TestHost.NewDataHome();

        [Fact]
        public void Language_IsTheUICulturesFile_ElseItsLanguage_ElseEnUs()
        {
            foreach (string culture in new[] { "en-US", "fr", "de-DE" })
            {
                // The doubled braces become literal braces, so "fr.json" holds { "greeting": "fr"
                // }.
                File.WriteAllText(Path.Combine(_dir, culture + ".json"), $"{{ \"greeting\": \"{culture}\" }}");
            }
            var language = new LanguageManager();
            language.Register(_dir);
            // For example, fr-CA has no file and resolves to "fr", de-DE matches exactly, and
            // ja-JP matches nothing and ends at en-US.
            Assert.Equal("fr", TextIn(language, "fr-CA", "greeting"));
            Assert.Equal("de-DE", TextIn(language, "de-DE", "greeting"));
            Assert.Equal("en-US", TextIn(language, "ja-JP", "greeting"));
            // A key the chosen file lacks gives null rather than an exception.
            Assert.Null(TextIn(language, "en-US", "missing"));

            var shipped = new LanguageManager();
            shipped.Register(PathConstants.LanguagesDir);
            // This reads the real files under PathConstants.LanguagesDir, so it depends on the
            // shipped English text for this key.
            Assert.StartsWith("We detected", TextIn(shipped, "en-GB", "common_webview2_not_install"));
        }

        [Fact]
        public void MessageBox_AnswersOk_AndLeavesNoSynchronizationContext()
        {
            int? answer = null;
            SynchronizationContext? contextAfter = null;
            var uiThread = new Thread(() =>
            {
                // The title is what xdotool searches for below.
                answer = NativeInvoker.MessageBox(IntPtr.Zero, "Install?", "GalsaRioTest", MessageBoxOptions.OkCancel);
                // This is read on the same thread after the box returns, to check that the call
                // left no SynchronizationContext installed.
                contextAfter = SynchronizationContext.Current;
            });
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.Start();
            // The `--sync` options wait until a visible window with that title exists and has
            // focus, so Return is pressed only once the box is up.
            TestHost.Xdotool("search --sync --onlyvisible --name GalsaRioTest windowfocus --sync key Return");

            // This bounds the wait at 5 seconds, so a box that never closes fails the test.
            Assert.True(uiThread.Join(5000));
            Assert.Equal((int)MessageBoxReturnCodes.IDOK, answer);
            Assert.Null(contextAfter);
        }

        [Fact]
        public async Task CrashReport_CarriesException_Version_Log_AndUserOnceSet()
        {
            using (var listener = new HttpListener())
            {
                // HttpListener prefixes must end in "/", hence the added slash.
                string domain = $"http://127.0.0.1:{FreePort()}";
                listener.Prefixes.Add(domain + "/");
                listener.Start();
                var logger = new CortexLogger(Path.Combine(_dir, "GalsaRio.log"), Path.Combine(_dir, "debug.txt"), false);
                logger.Info("before the crash");
                CrashReporterEntry.Init(domain, "1.2.3.4", _dir, logger);
                // The handler writes to Program's static _logger, so this points it at this test's
                // log file.
                typeof(Program).GetField("_logger", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, logger);

                // GetContextAsync is pending before the handler runs, so the report's request is
                // caught.
                Task<JsonElement> received = ReceiveAsync(listener);
                var unhandled = new UnhandledExceptionEventArgs(new LoginException("User login failed", new InvalidOperationException()), true);
                TestHost.ProgramMethod("CurrentDomain_UnhandledException").Invoke(null, new object[] { this, unhandled });
                JsonElement report = await received;
                Assert.Equal("Exception", report.GetProperty("type").GetString());
                Assert.Equal("1.2.3.4", report.GetProperty("version").GetString());
                Assert.Contains("LoginException: User login failed", report.GetProperty("exception").GetString());
                Assert.Contains("before the crash", report.GetProperty("log").GetString());
                // Before SetUser the report still has a userId property, sent as JSON null.
                Assert.Equal(JsonValueKind.Null, report.GetProperty("userId").ValueKind);
                Assert.Contains("[ERROR] Unhandled exception.", File.ReadAllText(Path.Combine(_dir, "GalsaRio.log")));

                CrashReporterEntry.SetUser("alice");
                // Each ReceiveAsync takes one request, so a new one is started for the second
                // report.
                received = ReceiveAsync(listener);
                await CrashReporterEntry.SendReportAsync(ReportTypes.Exception, new ApplicationException("WebView2 is not installed"));
                Assert.Equal("alice", (await received).GetProperty("userId").GetString());
            }
        }

        [Theory]
        [InlineData(null)]
        [InlineData("http://127.0.0.1:{0}")]
        public async Task CrashReport_WithNoDomainOrNoAnswer_OnlyLogsAWarning(string? domain)
        {
            string logFile = Path.Combine(_dir, "GalsaRio.log");
            // A null domain, or a free port with nothing listening, means no server answers.
            CrashReporterEntry.Init(domain == null ? null : string.Format(domain, FreePort()), "1.0", _dir, new CortexLogger(logFile, logFile, false));

            await CrashReporterEntry.SendReportAsync(ReportTypes.Exception, new ApplicationException("crash"));
            // SendReportAsync is expected to finish without throwing and to leave only a warning
            // in the log.
            Assert.Contains("[WARN]", File.ReadAllText(logFile));
        }

        private static string? TextIn(LanguageManager language, string culture, string key)
        {
            // This sets the UI culture of the calling thread, which Load(LanguageTags.system) is
            // expected to choose from.
            CultureInfo.CurrentUICulture = new CultureInfo(culture);
            language.Load(LanguageTags.system);
            return language.GetText(key);
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick an unused port, which is freed again by Stop so the
            // caller can bind it.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        private static async Task<JsonElement> ReceiveAsync(HttpListener listener)
        {
            HttpListenerContext context = await listener.GetContextAsync();
            // A failed assert here faults the task and surfaces at the test's await.
            Assert.Equal("/api/crash-reports", context.Request.Url.AbsolutePath);
            using (JsonDocument body = await JsonDocument.ParseAsync(context.Request.InputStream))
            {
                // Closing the response ends the reporter's HTTP request.
                context.Response.Close();
                // Clone is needed because RootElement stops being valid once the JsonDocument is
                // disposed.
                return body.RootElement.Clone();
            }
        }
    }
}
