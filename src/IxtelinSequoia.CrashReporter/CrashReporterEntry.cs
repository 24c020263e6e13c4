/*
 * Posts crash reports as JSON to the web service, using state that Init stores in static fields
 * along with one HTTP client that has a 10-second timeout. SetUser adds a user id to later
 * reports. Each report carries the type, version, user id, exception text and the contents of the
 * log folder's .log files. Send failures are logged rather than thrown, and after Dispose sends do
 * nothing.
 */
using IxtelinSequoia.ILogger;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace IxtelinSequoia.CrashReporter
{
    public enum ReportTypes
    {
        Exception,
    }

    public static class CrashReporterEntry
    {
        private static string? _webServiceDomain;
        private static string? _version;
        private static string? _logDir;
        private static string? _userId;
        private static ISequoiaLogger? _logger;
        private static HttpClient? _httpClient;

        public static void Init(string? webServiceDomain, string version, string logDir, ISequoiaLogger? logger)
        {
            _webServiceDomain = webServiceDomain;
            _version = version;
            _logDir = logDir;
            _logger = logger;
            _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        }

        public static void SetUser(string userId)
        {
            _userId = userId;
        }

        public static async Task SendReportAsync(ReportTypes type, Exception ex)
        {
            // Read once into a local so a concurrent Dispose cannot leave a null reference between
            // the check and the post.
            HttpClient? httpClient = _httpClient;
            if (httpClient == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(_webServiceDomain))
            {
                _logger?.Warn(ex, "Crash report not sent: no web service domain.");
                return;
            }

            try
            {
                // A missing or null folder gives an empty log; file contents are joined with no
                // separator, in the order GetFiles returns them.
                string log = Directory.Exists(_logDir)
                    ? string.Concat(Directory.GetFiles(_logDir, "*.log").Select(File.ReadAllText))
                    : string.Empty;
                string body = JsonSerializer.Serialize(new { type = type.ToString(), version = _version, userId = _userId, exception = ex.ToString(), log });
                using (var content = new StringContent(body, Encoding.UTF8, "application/json"))
                using (var response = await httpClient.PostAsync($"{_webServiceDomain!.TrimEnd('/')}/api/crash-reports", content).ConfigureAwait(false))
                {
                    // A non-success status throws into the catch below, so it is logged just like
                    // a network failure.
                    response.EnsureSuccessStatusCode();
                }
            }
            catch (Exception sendEx)
            {
                _logger?.Warn(sendEx, "Send crash report failed.");
            }
        }

        public static void Dispose()
        {
            _httpClient?.Dispose();
            _httpClient = null;
        }
    }
}
