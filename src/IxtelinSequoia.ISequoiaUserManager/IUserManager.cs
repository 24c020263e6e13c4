/*
 * Defines the signed-in user record and the user manager contract: a timed, cancellable login,
 * tray icon setup, and events for sign-out and exit requests.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace IxtelinSequoia.ISequoiaUserManager
{
    public class SequoiaUser
    {
        public string Id { get; set; } = string.Empty;
    }

    public interface IUserManager
    {
        event EventHandler LoggedOut;

        event EventHandler SystrayExitApp;

        event EventHandler OnUserExitAppTriggered;

        SequoiaUser? User { get; }

        Task LoginAsync(TimeSpan timeout, CancellationToken ct);

        Task EnsureSystrayAsync();
    }
}
