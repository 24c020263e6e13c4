/*
 * Part of Program: sends show-UI requests to a running window over its named pipe and handles
 * unhandled exceptions.
 */
using IxtelinSequoia.CrashReporter;
using System;
using System.IO.Pipes;

namespace SequoiaClientHost
{
    internal static partial class Program
    {
        internal static void SendShowUIMessage()
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", HostWin.ShowUIPipeName, PipeDirection.Out))
                {
                    // Connecting is the whole message; any failure, including no listener within
                    // one second, is swallowed.
                    client.Connect(1000);
                }
            }
            catch (Exception)
            {
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception ?? new ApplicationException($"Unhandled exception: {e.ExceptionObject}");
            _logger?.Error(ex, "Unhandled exception.");
            // Waits at most 10 seconds for the report, which Init's client timeout also bounds.
            CrashReporterEntry.SendReportAsync(ReportTypes.Exception, ex).Wait(10000);
        }
    }
}
