/*
 * Tests the user manager against a Natasha folder under the test host's fresh data home, set up
 * again for each test because xUnit builds a new class instance per test. The tests act as the
 * service themselves by creating the folder, account file and exit file, and each test's service
 * provider is disposed afterwards.
 */
using IxtelinSequoia.ISequoiaUserManager;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace GalsaRio.Tests
{
    public class SignInTests : IDisposable
    {
        private readonly string _natashaDir = Path.Combine(TestHost.NewDataHome(), "Natasha");
        private readonly ServiceProvider _services = TestHost.BuildServices();

        private IUserManager UserManager => _services.GetRequiredService<IUserManager>();

        public void Dispose() => _services.Dispose();

        [Fact]
        public async Task Login_FailsWhenNatashaIsNotInstalled()
        {
            await Assert.ThrowsAnyAsync<Exception>(() => UserManager.LoginAsync(Timeout.InfiniteTimeSpan, CancellationToken.None));
            Assert.Contains("not installed", IxtelinSequoia.SequoiaUserManager.UserManager.GetNatashaStateDescription());
        }

        [Fact]
        public async Task Login_WaitsForTheAccount_WithinTimeoutAndToken()
        {
            Directory.CreateDirectory(_natashaDir);
            // A 300 ms timeout ends inside the first 500 ms delay; a pre-cancelled token fails at
            // the first delay because no account exists.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => UserManager.LoginAsync(TimeSpan.FromMilliseconds(300), CancellationToken.None));
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => UserManager.LoginAsync(Timeout.InfiniteTimeSpan, new CancellationToken(true)));

            Task login = UserManager.LoginAsync(Timeout.InfiniteTimeSpan, CancellationToken.None);
            // 700 ms covers at least one poll without an account, so the login must still be
            // pending.
            await Task.Delay(700);
            Assert.False(login.IsCompleted);
            // The trailing newline is trimmed, so the stored id is exactly alice.
            File.WriteAllText(Path.Combine(_natashaDir, "account"), "alice\n");
            await login;

            Assert.Equal("alice", UserManager.User?.Id);
            Assert.Contains("signed in as alice", IxtelinSequoia.SequoiaUserManager.UserManager.GetNatashaStateDescription());
        }

        [Fact]
        public async Task SignOutAndExitRequests_RaiseTheirEvents()
        {
            Directory.CreateDirectory(_natashaDir);
            File.WriteAllText(Path.Combine(_natashaDir, "account"), "alice");
            int loggedOut = 0, exitTriggered = 0;
            UserManager.LoggedOut += (sender, e) => loggedOut++;
            UserManager.OnUserExitAppTriggered += (sender, e) => exitTriggered++;
            await UserManager.LoginAsync(Timeout.InfiniteTimeSpan, CancellationToken.None);

            File.WriteAllText(Path.Combine(_natashaDir, "exit"), string.Empty);
            Assert.True(TestHost.WaitFor(() => exitTriggered == 1));
            // The client deletes the exit file when it raises the event, so one request fires
            // once.
            Assert.False(File.Exists(Path.Combine(_natashaDir, "exit")));

            File.Delete(Path.Combine(_natashaDir, "account"));
            Assert.True(TestHost.WaitFor(() => loggedOut == 1));
            // Sign-out raises only LoggedOut; the exit count stays at one.
            Assert.Equal(1, exitTriggered);
        }
    }
}
