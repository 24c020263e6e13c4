/*
 * Covers case-insensitive argument matching and joining, and checks that the registered logger
 * always writes the main log and writes the debug log only in debug mode.
 */
using IxtelinSequoia.ILogger;
using Microsoft.Extensions.DependencyInjection;
using SequoiaClientHost;
using System.IO;
using Xunit;

namespace GalsaRio.Tests
{
    public class StartupTests
    {
        [Fact]
        public void LaunchParameters_MatchIgnoringCase_AndJoinForTheLog()
        {
            Assert.True(LaunchParameters.Exist(new[] { "-AutoRun" }, "-autorun"));
            Assert.False(LaunchParameters.Exist(new[] { "/c" }, "/s"));
            Assert.Equal("-autorun /s", LaunchParameters.CombineArgs(new[] { "-autorun", "/s" }));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RegisteredLogger_WritesTheLog_AndTheDebugLogOnlyInDebugMode(bool debugMode)
        {
            TestHost.NewDataHome();
            using (var services = TestHost.BuildServices(debugMode))
            {
                services.GetRequiredService<ISequoiaLogger>().Info("App start");
            }

            Assert.Contains("[INFO] App start", File.ReadAllText(Path.Combine(PathConstants.LogDir, PathConstants.LogFile)));
            // The debug file is only ever created by an append in debug mode, so its existence
            // alone shows which mode ran.
            Assert.Equal(debugMode, File.Exists(Path.Combine(PathConstants.LogDir, PathConstants.LogDebugFile)));
        }
    }
}
