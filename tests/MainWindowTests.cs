/*
 * Exercises the main window, the show-UI pipe, screensaver input and settings reading through a
 * test host that runs the form on its own UI thread. Window state is read on that thread, and
 * window tests end by checking that the UI thread exits once the form closes. The screensaver test
 * drives real input through the xdotool command.
 */
using IxtelinSequoia.ISequoiaSettingManager;
using Microsoft.Extensions.DependencyInjection;
using SequoiaClientHost;
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace GalsaRio.Tests
{
    public class MainWindowTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void WindowShowsOnlyWithShowUI_AndSignOutClosesItEvenHidden(bool isShowUI)
        {
            var (form, uiThread) = TestHost.Run(f => f.IsShowUI = isShowUI);
            Assert.Equal(isShowUI, TestHost.WaitFor(() => TestHost.OnUIThread(form, () => form.Visible), 2));
            Assert.Equal("GalsaRio", form.Text);

            // The handler is expected to close Program's form, so the private field is pointed at
            // this one first; the join proves it closed even while hidden.
            typeof(Program).GetField("_mainForm", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, form);
            TestHost.ProgramMethod("_userManager_LoggedOut").Invoke(null, new object?[] { null, EventArgs.Empty });
            Assert.True(uiThread.Join(5000));
        }

        [Fact]
        public void ShowUIRequest_BringsTheHiddenWindowToTheScreen()
        {
            var (form, uiThread) = TestHost.Run(f => { });
            // Waits a second to confirm the window stays hidden without a request.
            Assert.False(TestHost.WaitFor(() => TestHost.OnUIThread(form, () => form.Visible), 1));
            Program.SendShowUIMessage();

            Assert.True(TestHost.WaitFor(() => TestHost.OnUIThread(form, () => form.Visible), 3));
            form.Invoke(new Action(form.Close));
            Assert.True(uiThread.Join(5000));
        }

        [Theory]
        [InlineData("key a")]
        [InlineData("click 1")]
        [InlineData("mousemove_relative 40 0")]
        public void Screensaver_CoversTheScreen_AndClosesOnInput(string input)
        {
            TestHost.Xdotool("mousemove 200 200");
            var (form, uiThread) = TestHost.Run(f => f.AutoCloseAppWhenMouseOrKeyBoradAction = true);
            Assert.True(TestHost.WaitFor(() => TestHost.OnUIThread(form, () => form.Visible)));
            Assert.Equal(Screen.PrimaryScreen.Bounds, TestHost.OnUIThread(form, () => form.Bounds));

            // Two 2-pixel moves put the pointer 4 pixels from its start, inside the 5-pixel
            // tolerance, so the window must stay open.
            TestHost.Xdotool("mousemove_relative 2 2 sleep 0.2 mousemove_relative 2 2");
            Assert.False(uiThread.Join(500));
            TestHost.Xdotool(input);
            Assert.True(uiThread.Join(5000));
        }

        [Fact]
        public void AutoStartByHiden_IsReadFromTheSettingsFile()
        {
            TestHost.NewDataHome();
            using (var services = TestHost.BuildServices())
            {
                var settingManager = services.GetRequiredService<ISettingManager>();
                string settingsFile = Path.Combine(PathConstants.DataDir, "settings.json");
                Assert.False(settingManager.GetIsAutoStartByHiden());

                File.WriteAllText(settingsFile, "{ \"IsAutoStartByHiden\": true }");
                Assert.True(settingManager.GetIsAutoStartByHiden());

                // Malformed JSON must give false and a log entry naming the file.
                File.WriteAllText(settingsFile, "{ not json");
                Assert.False(settingManager.GetIsAutoStartByHiden());
                Assert.Contains("settings.json failed", File.ReadAllText(Path.Combine(PathConstants.LogDir, PathConstants.LogFile)));
            }
        }
    }
}
