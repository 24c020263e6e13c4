/*
 * Signs the user in through the Natasha client and relays its events. LoginAsync throws at once
 * when Natasha is not installed; otherwise it polls the signed-in account every 500 ms until one
 * appears, the timeout passes or the token is cancelled, then stores it as User. The client's
 * sign-out and exit notices are re-raised as LoggedOut and OnUserExitAppTriggered.
 * EnsureSystrayAsync builds the tray icon whose menu signs out or raises SystrayExitApp.
 */
using IxtelinSequoia.ILogger;
using IxtelinSequoia.ISequoiaSettingManager;
using IxtelinSequoia.ISequoiaUserManager;
using Natasha;
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace IxtelinSequoia.SequoiaUserManager
{
    public class UserManager : IUserManager, IDisposable
    {
        private readonly ISequoiaLogger? _logger;
        private readonly NatashaClient _natashaClient = new NatashaClient();
        private NotifyIcon? _notifyIcon;

        public UserManager(string exePath, ISettingManager setting, ISequoiaLogger? logger)
        {
            _logger = logger;
            // These handlers run on the client's timer thread, so subscribers are not called on
            // the UI thread.
            _natashaClient.SignedOut += (sender, e) =>
            {
                _logger?.Info("Natasha account signed out.");
                LoggedOut?.Invoke(this, EventArgs.Empty);
            };
            _natashaClient.ExitRequested += (sender, e) => OnUserExitAppTriggered?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler? LoggedOut;

        public event EventHandler? SystrayExitApp;

        public event EventHandler? OnUserExitAppTriggered;

        public SequoiaUser? User { get; private set; }

        public static string GetNatashaStateDescription()
        {
            if (!NatashaClient.IsInstalled)
            {
                return $"Natasha is not installed ({NatashaClient.ServiceDir} is missing).";
            }
            string? account = NatashaClient.SignedInAccount;
            return account == null ? "Natasha is installed, no account is signed in." : $"Natasha is signed in as {account}.";
        }

        public async Task LoginAsync(TimeSpan timeout, CancellationToken ct)
        {
            if (!NatashaClient.IsInstalled)
            {
                throw new InvalidOperationException(GetNatashaStateDescription());
            }

            // Linking keeps the caller's token in force while adding the timeout; if an account is
            // already signed in, the loop never waits and neither is checked.
            using (var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                timeoutSource.CancelAfter(timeout);
                string? account = NatashaClient.SignedInAccount;
                if (account == null)
                {
                    _logger?.Info("Waiting for the user to sign in to Natasha.");
                }
                while (account == null)
                {
                    // Cancellation surfaces here as TaskCanceledException and leaves User
                    // unchanged; a 300 ms timeout, for example, ends during the first delay.
                    await Task.Delay(500, timeoutSource.Token);
                    account = NatashaClient.SignedInAccount;
                }
                User = new SequoiaUser { Id = account };
                _logger?.Info($"Signed in to Natasha as {account}.");
            }
        }

        public Task EnsureSystrayAsync()
        {
            if (_notifyIcon == null)
            {
                var menu = new ContextMenuStrip();
                // This only deletes the account; LoggedOut arrives later, from the client's next
                // poll.
                menu.Items.Add("Sign out", null, (sender, e) => _natashaClient.SignOut());
                menu.Items.Add("Exit", null, (sender, e) => SystrayExitApp?.Invoke(this, EventArgs.Empty));
                _notifyIcon = new NotifyIcon
                {
                    Text = "GalsaRio",
                    Icon = SystemIcons.Application,
                    ContextMenuStrip = menu,
                    Visible = true,
                };
            }
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            _natashaClient.Dispose();
            _notifyIcon?.Dispose();
        }
    }
}
