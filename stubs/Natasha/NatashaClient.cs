// Stand-in for the client of the Natasha sign-in service, which is not rebuilt here.
// The service is the folder LocalApplicationData/Natasha: no folder, no service. Its file "account" holds the
// signed-in account's id, and deleting it signs out; a file "exit" there asks the signed-in apps to exit.
using System;
using System.IO;
using System.Threading;

namespace Natasha
{
    public sealed class NatashaClient : IDisposable
    {
        private readonly object _pollLock = new object();
        private readonly Timer _pollTimer;
        private string? _account;

        public NatashaClient()
        {
            _pollTimer = new Timer(_ => Poll(), null, 500, 500);
        }

        public event EventHandler? SignedOut;

        public event EventHandler? ExitRequested;

        public static string ServiceDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Natasha");

        public static bool IsInstalled => Directory.Exists(ServiceDir);

        public static string? SignedInAccount
        {
            get
            {
                try
                {
                    string id = File.ReadAllText(Path.Combine(ServiceDir, "account")).Trim();
                    return id.Length > 0 ? id : null;
                }
                catch (IOException)
                {
                    return null;
                }
            }
        }

        public void SignOut()
        {
            File.Delete(Path.Combine(ServiceDir, "account"));
        }

        public void Dispose()
        {
            _pollTimer.Dispose();
        }

        private void Poll()
        {
            lock (_pollLock)
            {
                string? account = SignedInAccount;
                bool signedOut = _account != null && account == null;
                _account = account;
                string exitFile = Path.Combine(ServiceDir, "exit");
                bool exitRequested = File.Exists(exitFile);
                if (exitRequested)
                {
                    File.Delete(exitFile);
                }
                if (signedOut)
                {
                    SignedOut?.Invoke(this, EventArgs.Empty);
                }
                if (exitRequested)
                {
                    ExitRequested?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
