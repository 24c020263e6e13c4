using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Win32;
using Ixtelin.Language;
using IxtelinSequoia.CrashReporter;
using IxtelinSequoia.DataAcquisition;
using IxtelinSequoia.ILogger;
using IxtelinSequoia.Logger;
using IxtelinSequoia.SequoiaEnvironmentManager;
using IxtelinSequoia.SequoiaIModuleFactory;
using IxtelinSequoia.SequoiaModuleFactory;
using IxtelinSequoia.SequoiaPlayListManager;
using IxtelinSequoia.SequoiaSettingManager;
using IxtelinSequoia.SequoiaUserManager;
using IxtelinSequoia.SequoiaWallpaperManager;
using IxtelinSequoia.SequoiaWallpaperPlayerManager;
using IxtelinSequoia.SequoiaWebviewWindowManager;
using IxtelinSquia.SquiaDownloadManager;
using SequoiaClientHost.Models;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DialogResult = System.Windows.Forms.DialogResult;
using ISequoiaDataAcquisition = IxtelinSequoia.ISequoiaDataAcquisition;
using ISequoiaDownloadManager = IxtelinSequoia.ISequoiaDownloadManager;
using ISequoiaEnvironment = IxtelinSequoia.ISequoiaEnvironment;
using ISequoiaPlayListManager = IxtelinSequoia.ISequoiaPlayListManager;
using ISequoiaSettingManager = IxtelinSequoia.ISequoiaSettingManager;
using ISequoiaUserManager = IxtelinSequoia.ISequoiaUserManager;
using ISequoiaWallpaperManager = IxtelinSequoia.ISequoiaWallpaperManager;
using ISequoiaWallpaperPlayerManager = IxtelinSequoia.ISequoiaWallpaperPlayerManager;

namespace SequoiaClientHost
{
    internal static partial class Program
    {
        private static ISequoiaLogger? _logger;
        private static ISequoiaUserManager.IUserManager? _userManager;
        private static ISequoiaSettingManager.ISettingManager? _settingManager;
        private static HostWin? _mainForm;
        private static Mutex? _singleInstanceMutex;
        private static string[]? _args;
        [STAThread]
        static void Main(string[] args)
        {
            _args = args;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            AppDomain.CurrentDomain.ProcessExit += CurrentDomain_ProcessExit;

            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            ElevationState elevationState = ElevationHelper.ElevationState();
            if (elevationState.IsSystemUser)
            {
                string ixtelinAxetExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GalsaRio.exe");
                try
                {
                    var startInfo = new ProcessStartInfo
                    {
                        FileName = "explorer.exe",
                        Arguments = ixtelinAxetExePath,
                    };

                    Process process = new Process
                    {
                        StartInfo = startInfo,
                    };
                    process.Start();
                }
                catch (Exception)
                {
                }
                return;
            }

            if (!LaunchParameters.Exist(args, "/s"))
            {
                if (!CreateSingleInstanceMutex())
                {
                    SendShowUIMessage();
                    return;
                }
            }

            try
            {
#if NETCOREAPP
                Application.SetHighDpiMode(HighDpiMode.PerMonitorV2);
#endif
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                IHost app = Host.CreateDefaultBuilder()
                    .ConfigureAppConfiguration((context, builder) =>
                    {
                        var appsettingjson = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "appsettings.json");
                        builder.AddJsonFile(appsettingjson, optional: true, reloadOnChange: false);
                    })
                    .ConfigureServices((context, services) =>
                    {
                        RegisterModule(context.Configuration, services);
                    }).Build();
                _logger = app.Services.GetRequiredService<ISequoiaLogger>();
                _logger?.Info("App start************************************");
                _logger?.Info($"startup args = {LaunchParameters.CombineArgs(args)}");
                _settingManager = app.Services.GetRequiredService<ISequoiaSettingManager.ISettingManager>();
                _userManager = app.Services.GetRequiredService<ISequoiaUserManager.IUserManager>();

                if (_settingManager != null
                    && _userManager != null)
                {
                    if (!EnsureWebView2Installed(out var webView2Ex))
                    {
                        _logger?.Info("WebView2 not installed, exit");
                        CrashReporterEntry.SendReportAsync(
                            ReportTypes.Exception, webView2Ex ?? new ApplicationException("WebView2 is not installed on current machine")).Wait(10000);
                        return;
                    }

                    try
                    {
                        _userManager.LoggedOut += _userManager_LoggedOut;
                        _userManager.SystrayExitApp += _userManager_SystrayExitApp;
                        _userManager.OnUserExitAppTriggered += _userManager_OnUserExitAppTriggered;
                        TryLoginAsync().Wait();
                    }
                    catch (Exception ex)
                    {
                        _logger?.Error($"login failed {ex.Message}");
                        throw;
                    }

                    if (_userManager.User != null
                        && !string.IsNullOrEmpty(_userManager.User.Id))
                    {
                        CrashReporterEntry.SetUser(_userManager.User.Id);
                        _logger?.Info("reg systray");
                        _ = _userManager.EnsureSystrayAsync();
                        _logger?.Info("Start init Modules");

                        using (var scope = CreateAsyncScope(app.Services))
                        {
                            _mainForm = scope.ServiceProvider.GetRequiredService<HostWin>();
                            if (args.Length == 0
                                || LaunchParameters.Exist(args, "-showui")
                                || LaunchParameters.Exist(args, "/c")
                                || LaunchParameters.Exist(args, "-wrongaccess"))
                            {
                                _mainForm.IsShowUI = true;
                            }
                            else if (LaunchParameters.Exist(args, "/s"))
                            {
                                _mainForm.AutoCloseAppWhenMouseOrKeyBoradAction = true;
                                _settingManager.IsRunAsScreenSaver = true;
                            }
                            else if (LaunchParameters.Exist(args, "-autorun"))
                            {
                                _logger?.Info("Auto Start");
                                if (!_settingManager.GetIsAutoStartByHiden())
                                {
                                    _logger?.Info("Auto Start and show ui");
                                    _mainForm.IsShowUI = true;
                                }
                            }

                            Application.Run(_mainForm);
                        }
                    }
                }
                else
                {
                    _logger?.Info("init _userManager _settingManager failed, exit");
                }

                _logger?.Info("App exit ************************************");
                app.Dispose();
            }
            finally
            {
                CrashReporterEntry.Dispose();

                ReleaseSingleInstanceMutex();
            }
        }

        public static AsyncServiceScope CreateAsyncScope(this IServiceProvider provider)
        {
            return new AsyncServiceScope(provider.CreateScope());
        }

        #region register

        private static void RegisterModule(IConfiguration configuration, IServiceCollection services)
        {
            services.Configure<WebWindowStartupSettings>(configuration.GetSection("WebWindowStartupSettings"));
            services.AddScoped<HostWin>();

            services.AddScoped<IModuleFactory, ModuleFactory>();
            services.AddScoped<IWebviewWindowManager, WebviewWindowsManagerEx>();
            services.AddScoped<ISequoiaDownloadManager.IDownloadManager, DownloadManager>();
            services.AddScoped<ISequoiaEnvironment.IEnvironment, EnvironmentManager>();

            services.AddScoped<ISequoiaSettingManager.ISettingManager, SettingManager>();
            services.AddScoped<ISequoiaWallpaperManager.IWallpaperManager, WallpaperManager>();
            services.AddScoped<ISequoiaWallpaperPlayerManager.IWallpaperPlayerManager, WallpaperPlayerManager>();
            services.AddScoped<ISequoiaPlayListManager.IPlayListManager, PlayListManager>();
            services.AddScoped<ISequoiaDataAcquisition.IDataAcquisition, DataAcquisitionManager>();

            services.AddSingleton<ISequoiaLogger>(provider =>
            {
                string logDir = PathConstants.LogDir;
                if (!Directory.Exists(logDir))
                {
                    Directory.CreateDirectory(logDir);
                }
                string logFile = Path.Combine(logDir, PathConstants.LogFile);
                string logDebugFile = Path.Combine(logDir, PathConstants.LogDebugFile);

                var appLogSetting = configuration.GetSection("AppLogSetting");

                return new CortexLogger(logFile, logDebugFile, appLogSetting.GetValue<bool>(nameof(AppLogSettingModel.DebugMode)));
            });

            services.AddSingleton<ISequoiaSettingManager.ISettingManager>(provider =>
            {
                string localDataDir = PathConstants.DataDir;
                if (!Directory.Exists(localDataDir))
                {
                    Directory.CreateDirectory(localDataDir);
                }

                ISequoiaLogger? logger = provider.GetService<ISequoiaLogger>();
                var entryAssembly = Assembly.GetEntryAssembly();
                var entryAssemblyName = entryAssembly?.GetName();
                var currentVersion = entryAssemblyName?.Version ?? new Version();
                string ixtelinAxetExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GalsaRio.exe");
                string screenSaverExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GalsaRio.ScreenSaver.scr");

                string webServiceDomain = configuration.GetSection("WebWindowStartupSettings").GetValue<string>("WebServiceDomain");

                CrashReporterEntry.Init(webServiceDomain, currentVersion.ToString(), PathConstants.LogDir, logger);

                return new SettingManager(ixtelinAxetExePath, screenSaverExePath, currentVersion, localDataDir, PathConstants.LocalCoverDomain, webServiceDomain, logger);
            });

            services.AddSingleton<ISequoiaUserManager.IUserManager>(provider =>
            {
                string ixtelinAxetExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GalsaRio.exe");
                ISequoiaLogger? logger = provider.GetService<ISequoiaLogger>();
                ISequoiaSettingManager.ISettingManager? setting = provider.GetService<ISequoiaSettingManager.ISettingManager>();
                return setting == null
                    ? throw new ApplicationException("Construct user manager failed")
                    : new UserManager(ixtelinAxetExePath, setting, logger);
            });
        }
        #endregion

        #region mutex
        private static bool CreateSingleInstanceMutex()
        {
            string mutexName = "GalsaRio.mutex";

            _singleInstanceMutex = new Mutex(true, mutexName, out var createdNew);
            if (!createdNew)
            {
                _singleInstanceMutex.Close();
                _singleInstanceMutex = null;
            }
            return createdNew;
        }

        private static void ReleaseSingleInstanceMutex()
        {
            if (_singleInstanceMutex != null)
            {
                _singleInstanceMutex.Close();
                _singleInstanceMutex = null;
            }
        }
        #endregion

        #region login

        private static async Task TryLoginAsync()
        {
            _logger?.Info("Start userLogin");
            if (_userManager == null
                || _settingManager == null)
            {
                throw new ApplicationException("Module not loaded _userManager  _settingManager");
            }

            try
            {
                await _userManager.LoginAsync(Timeout.InfiniteTimeSpan, CancellationToken.None);
            }
            catch (Exception ex)
            {
                string? natashaStateInfo = null;
                try
                {
                    natashaStateInfo = UserManager.GetNatashaStateDescription();
                }
                catch (Exception natashaEx)
                {
                    _logger?.Warn(natashaEx, "Get Natasha state failed.");
                }
                throw new LoginException("User login failed, natasha state info: " + natashaStateInfo, ex);
            }
            _logger?.Info("User login complete.");
        }

        #endregion login

        private static bool IsWebView2Installed()
        {
            try
            {
                Version requireWebviewVersion = new Version("102.0.1245.41");
                using (RegistryKey localMachine32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    using (RegistryKey webView2x32Key = localMachine32.OpenSubKey(@"SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}"))
                    {
                        if (webView2x32Key != null)
                        {
                            object pv = webView2x32Key.GetValue("pv");
                            if (pv != null)
                            {
                                string? version = pv as string;
                                if (!string.IsNullOrEmpty(version)
                                    && Version.TryParse(version, out Version? localWebview2Version)
                                    && localWebview2Version >= requireWebviewVersion)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    using (RegistryKey webView2x32Key = localMachine32.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Microsoft EdgeWebView"))
                    {
                        if (webView2x32Key != null)
                        {
                            object installLocation = webView2x32Key.GetValue("InstallLocation");
                            object version = webView2x32Key.GetValue("Version");
                            if (installLocation != null && version != null)
                            {
                                string? installLocationStr = installLocation as string;
                                string? versionStr = version as string;
                                if (!string.IsNullOrEmpty(installLocationStr)
                                    && !string.IsNullOrEmpty(versionStr)
                                    && Version.TryParse(versionStr, out Version? localWebview2Version)
                                    && File.Exists(Path.Combine(installLocationStr, versionStr, "msedgewebview2.exe"))
                                    && localWebview2Version >= requireWebviewVersion)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }

                using (RegistryKey currentUser32 = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
                {
                    using (RegistryKey webView2x32Key = currentUser32.OpenSubKey(@"SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}"))
                    {
                        if (webView2x32Key != null)
                        {
                            object pv = webView2x32Key.GetValue("pv");
                            if (pv != null)
                            {
                                string? version = pv as string;
                                if (!string.IsNullOrEmpty(version)
                                    && Version.TryParse(version, out Version? localWebview2Version)
                                    && localWebview2Version >= requireWebviewVersion)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    using (RegistryKey webView2x32Key = currentUser32.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Microsoft EdgeWebView"))
                    {
                        if (webView2x32Key != null)
                        {
                            object installLocation = webView2x32Key.GetValue("InstallLocation");
                            object version = webView2x32Key.GetValue("Version");
                            if (installLocation != null && version != null)
                            {
                                string? installLocationStr = installLocation as string;
                                string? versionStr = version as string;
                                if (!string.IsNullOrEmpty(installLocationStr)
                                    && !string.IsNullOrEmpty(versionStr)
                                    && Version.TryParse(versionStr, out Version? localWebview2Version)
                                    && File.Exists(Path.Combine(installLocationStr, versionStr, "msedgewebview2.exe")))
                                {
                                    return localWebview2Version >= requireWebviewVersion;
                                }
                            }
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                _logger?.Error(ex, "Get IsWebView2Installed failed.");
                return true;
            }
        }

        private static bool EnsureWebView2Installed(out Exception? innerEx)
        {
            innerEx = null;
            if (IsWebView2Installed())
            {
                return true;
            }

            var textMsg = "We detected that your system's WebView2, a necessary component to run Ixtelin Cortex, needs to be repaired. Click OK to proceed with installing the component will fix this issue.";

            try
            {
                var language = new LanguageManager();
                language.Register(PathConstants.LanguagesDir);
                language.Load(LanguageTags.system);
                textMsg = language.GetText("common_webview2_not_install") ?? textMsg;
            }
            catch
            {
            }

            var ret = NativeInvoker.MessageBox(
                   IntPtr.Zero,
                   textMsg,
                   "GalsaRio", MessageBoxOptions.OkCancel);
            if (ret == (int?)MessageBoxReturnCodes.IDOK)
            {
                string installerFilePath = PathConstants.WebView2InstallerPath;
                //Install from local installer
                if (File.Exists(installerFilePath))
                {
                    try
                    {
                        using (var process = Process.Start(installerFilePath))
                        {
                            process?.WaitForExit();
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger?.Error(ex, "WebView2 installed failed.");
                        innerEx = new ApplicationException("WebView2 installed failed.", ex);
                        return false;
                    }

                    if (IsWebView2Installed())
                    {
                        return true;
                    }
                    innerEx = new ApplicationException("WebView2 installed failed.");
                    return false;
                }
                //open web page
                else
                {
                    try
                    {
                        using (var process = Process.Start(new ProcessStartInfo("https://developer.microsoft.com/en-us/microsoft-edge/webview2/#download-section") { UseShellExecute = true }))
                        {
                        }
                        innerEx = new ApplicationException("WebView2 installing from web.");
                    }
                    catch (Exception ex)
                    {
                        _logger?.Error(ex, "Open WebView2 web page failed.");
                        innerEx = new ApplicationException("WebView2 installed failed.", ex);
                    }
                    return false;
                }
            }
            else
            {
                innerEx = new ApplicationException("WebView2 is not installed on current machine");
            }
            return false;
        }

        private static void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            _logger?.Info("Process exit event raised.");
        }

        private static void _userManager_LoggedOut(object sender, EventArgs e)
        {
            _logger?.Info("User logout,exit app");
            if (_mainForm != null)
            {
                _mainForm.Invoke(() =>
                {
                    _mainForm.Close();
                });
            }
        }

        private static void _userManager_SystrayExitApp(object sender, EventArgs e)
        {
            _logger?.Info("systray exit,exit app");
            if (_mainForm != null)
            {
                _mainForm.Invoke(() =>
                {
                    _mainForm.Close();
                });
            }
        }

        private static void _userManager_OnUserExitAppTriggered(object sender, EventArgs e)
        {
            _logger?.Info("user exit,exit app");
            if (_mainForm != null)
            {
                _mainForm.Invoke(() =>
                {
                    _mainForm.Close();
                });
            }
        }
    }

    [Flags]
    public enum MessageBoxOptions : uint
    {
        OkOnly = 0x00000000,
        OkCancel = 0x00000001,
        AbortRetryIgnore = 0x00000002,
        YesNoCancel = 0x00000003,
        YesNo = 0x00000004,
        RetryCancel = 0x00000005,
        CancelTryContinue = 0x00000006,
        IconHand = 0x00000010,
        IconQuestion = 0x00000020,
        IconExclamation = 0x00000030,
        IconAsterisk = 0x00000040,
        UserIcon = 0x00000080,
        IconWarning = IconExclamation,
        IconError = IconHand,
        IconInformation = IconAsterisk,
        IconStop = IconHand,

        DefButton1 = 0x00000000,
        DefButton2 = 0x00000100,
        DefButton3 = 0x00000200,
        DefButton4 = 0x00000300,

        ApplicationModal = 0x00000000,
        SystemModal = 0x00001000,
        TaskModal = 0x00002000,
        Help = 0x00004000,
        NoFocus = 0x00008000,
        SetForeground = 0x00010000,
        DefaultDesktopOnly = 0x00020000,
        Topmost = 0x00040000,
        Right = 0x00080000,
        RTLReading = 0x00100000,
    }
    public enum MessageBoxReturnCodes
    {
        IDOK = 1,
        IDCANCEL = 2,
        IDABORT = 3,
        IDRETRY = 4,
        IDIGNORE = 5,
        IDYES = 6,
        IDNO = 7,
        IDTRYAGAIN = 10,
        IDCONTINUE = 11,
    }
}
