using Microsoft.Web.WebView2.Core;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Security.Policy;
using System.Diagnostics;
using Microsoft.VisualBasic;
using System.Text.Json;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using IxsaTra.Class;
using System.Windows.Forms;
using Serilog;
using System.Configuration;
using Microsoft.EntityFrameworkCore;
using IxsaTra.Properties;
using System.Globalization;

namespace IxsaTra
{
public partial class MainWindow : Window
    {
        private WindowPlacement placement;

        [DllImport("user32.dll")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WindowPlacement lpwndpl);

        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, out WindowPlacement lpwndpl);

        private static Serilog.Core.Logger logger;
        
        public void initializeLogger()
        {
            // Loads config before anything else. The constructor, the WebView data folder and the
            // tray choice all read it.
            this.config = confClass.GetClientConfig();

            // The file rolls daily and again at 10,000,000 bytes, so one day can produce several
            // numbered files.
            logger = new Serilog.LoggerConfiguration()
                .WriteTo.File(Path.Combine(config.logPath, "log-.txt"),
                        rollingInterval: RollingInterval.Day,
                        rollOnFileSizeLimit: true,
                        fileSizeLimitBytes: 10000000,
                        retainedFileCountLimit: config.logFileLimit,
                        outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                        restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Information)
                    .CreateLogger();
        }

        private static ConfigClass confClass = new ConfigClass();
        private const string registryPath = @"HKEY_CURRENT_USER\Software\IxsaTra";

        private const string httpEndpointProduction = @"https://settings.example/api/ClientViewBasicSetting?code=<FUNCTION_KEY>";
        private const string httpEndpointDev = @"https://settings-dev.example/api/ClientViewBasicSetting?code=<DEV_FUNCTION_KEY>";
        private const string httpEndpointLocal = @"https://settings.example/api/ClientViewBasicSetting?code=<FUNCTION_KEY>";

        private const int SwShownormal = 1;
        private const int SwShowminimized = 2;

        private ClientConfig config;

        private sqlite dataBase;

        private string mode = "";

        public MainWindow()
        {
            // The logger has to exist before sqlite and the WebView setup, which both receive it.
            initializeLogger();
            InitializeComponent();
            logger.Information($"IxsaTra starting...");
            dataBase = new sqlite(logger);
            // This is async void and returns at its first await, so the rest of the constructor
            // runs before the WebView is ready.
            InitializeWebViewAsync();

            if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length>1)
            {
                System.Diagnostics.Trace.WriteLine("Another instance detected...");
                logger.Information("Another instance detected... Closing this instance");
                Close();
                return;
            }


            System.Diagnostics.Trace.WriteLine(String.Join(", ",Environment.GetCommandLineArgs()));

            if (Environment.GetCommandLineArgs().Length>1)
            {
                mode = Environment.GetCommandLineArgs()[1];
                System.Diagnostics.Trace.WriteLine("Mode: " + mode);
            }


            if (config.useTrayIcon)
            {
                CreateNotifyIcon();
            }
            else
            {
                // The XAML hides the taskbar button. Without a tray icon, the button is the only
                // way back to a minimized window.
                ShowInTaskbar = true;
            }
        }

        private void setWindowPosition()
        {
            logger.Information($"Setting window position...");
            placement = confClass.GetWindowPlacement();

            // Negative left or top values are ignored, so a window saved on a monitor left of or
            // above the primary keeps the XAML size instead.
            if (placement.normalPosition.Left >= 0 && placement.normalPosition.Top >= 0 &&
                placement.normalPosition.Right > 0 && placement.normalPosition.Bottom > 0)
            {
                // Runs from Loaded because the window handle does not exist until the window has
                // been shown.
                SetWindowPlacement(new WindowInteropHelper(this).Handle, ref placement);
            }
        }

        private void CreateNotifyIcon()
        {
            System.Windows.Forms.NotifyIcon notifyIcon = new()
            {
                Icon = Properties.Resources.icon,
                Visible = true
            };

            Closed += (sender, e) => notifyIcon.Dispose();
            notifyIcon.DoubleClick += NotifyIcon_Click;
            notifyIcon.ContextMenuStrip = new ContextMenuStrip();
            notifyIcon.ContextMenuStrip.Items.Add("Open", null, NotifyIcon_Click);
            notifyIcon.ContextMenuStrip.Items.Add("Quit", null, NotifyIconContextMenu_Click);
        }

        private void NotifyIcon_Click(object? sender, EventArgs e)
        {
            // Restores the state before Show, so a window that was hidden while minimized comes
            // back visible.
            WindowState = System.Windows.WindowState.Normal;
            Show();
            Activate();
        }

        private void NotifyIconContextMenu_Click(object? sender, EventArgs e)
        {
            Close();
        }

        public async void InitializeWebViewAsync()
        {
            string htmlLoadingScreen = $@"
                                      <html><head></head><body style='
    margin: 0px;
    background: #00000096;
    display: grid;
    justify-content: center;
    align-items: center;
'><div style='
    padding: 8px;
    color: white;
'>
                                            Please wait
                                            </div>
                                        </body></html>";


            // The WebView2 user data folder shares the call history path.
            string path = config.callHistoryPath;

            CoreWebView2EnvironmentOptions options = new(null,
                System.Globalization.CultureInfo.CurrentCulture.Name);

            System.Diagnostics.Trace.WriteLine("Options: " + options.Language);

            CoreWebView2Environment env =
                 await CoreWebView2Environment.CreateAsync(null, path, options);

            var interop = new interopClass(dataBase, logger, confClass);
            interop.SettingChanged += ApplySetting;

            // The custom environment has to be passed before Source is set; otherwise the control
            // creates a default one.
            await webView.EnsureCoreWebView2Async(env);

            webView.CoreWebView2.WebMessageReceived += HandleMessage;


            // Registered before any navigation so that page scripts can reach the host object from
            // the first load.
            webView.CoreWebView2.AddHostObjectToScript("interopClass", interop);

            webView.CoreWebView2.NavigateToString(htmlLoadingScreen);


            Uri BaseAddress;

            switch (mode)
            {
                case "debug":
                    BaseAddress = new Uri(httpEndpointProduction);
                    modeLabel.Text = "Debug";
                    break;
                case "local":
                    BaseAddress = new Uri(httpEndpointDev);
                    modeLabel.Text = "Local";
                    break;
                case "dev":
                    BaseAddress = new Uri(httpEndpointDev);
                    modeLabel.Text = "Development";
                    break;
                default:
                    BaseAddress = new Uri(httpEndpointProduction);
                    modeLabel.Text = "";
                    break;
            }

            using var httpClient = new HttpClient();
            

            HttpResponseMessage response;
            try
            {
                response = await httpClient.PostAsJsonAsync(BaseAddress,
                    new { clientVersion = Assembly.GetEntryAssembly().GetName().Version.ToString(3) });
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
            {
                // As on a failed status, nothing navigates and the loading screen stays.
                logger.Error(ex, "Couldn't get config from: {BaseAddress}", BaseAddress);
                return;
            }



            // On a failed status nothing navigates, and the loading screen stays.
            if (response.IsSuccessStatusCode)
            {
                var basicConfig = await response.Content.ReadFromJsonAsync<basicConfig>();

                if (basicConfig != null)
                {

                    interop.setBasicConfig(basicConfig);

                    // The response must carry an error object, because errorCode is read here
                    // without a null check.
                    System.Diagnostics.Trace.WriteLine("Configuration: " + $"{basicConfig.mainUrl} | {basicConfig.error.errorCode} | {basicConfig.errorUrl} | {basicConfig.error.errorMessage}");
                    logger.Information("Configuration: " + $"{basicConfig.mainUrl} | {basicConfig.error.errorCode} | {basicConfig.errorUrl} | {basicConfig.error.errorMessage}");


                    if (basicConfig.error.errorCode != 0)
                    {
                        webView.Source = new Uri(basicConfig.errorUrl);
                    }
                    else if (mode == "local")
                    {
                        webView.Source = new Uri("https://localhost:4200");
                    }
                    else
                    {
                        webView.Source = new Uri(basicConfig.mainUrl);
                    }


                }
                else
                {
                    logger.Error("Couldn't get config from: {BaseAddress}", BaseAddress);
                }

            }


            System.Diagnostics.Trace.WriteLine(System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat.ShortDatePattern);
            System.Diagnostics.Trace.WriteLine(System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat.LongTimePattern);

            System.Diagnostics.Trace.WriteLine("Language: " + webView.Language);

            System.Diagnostics.Trace.WriteLine("SystemLang: " + System.Globalization.CultureInfo.CurrentUICulture.IetfLanguageTag);
        }

        private void ApplySetting(object? sender, EventArgs e)
        {
            System.Diagnostics.Trace.WriteLine("Applying settings...");

            // The stored string is parsed with the current culture, so its decimal separator has
            // to match it.
            webView.ZoomFactor = Convert.ToDouble(Registry.GetValue(registryPath, "ZoomFactor", "1"));
        }

        private async void EdgeWebView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            webView.CoreWebView2.Settings.IsStatusBarEnabled = false;
            webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;

            // Subscribing before Console.enable means no console messages are missed; they arrive
            // only after enable.
            webView.CoreWebView2.GetDevToolsProtocolEventReceiver("Console.messageAdded").DevToolsProtocolEventReceived += ConsoleMessage;
            await webView.CoreWebView2.CallDevToolsProtocolMethodAsync("Console.enable", "{}");
            webView.ZoomFactor = config.zoomFactor;
            // This blocks user zoom gestures, so the zoom level comes only from config or the
            // registry.
            webView.CoreWebView2.Settings.IsZoomControlEnabled = false;
        }

        private void SendMessage(string? data)
        {
            if (data != null)
                webView.CoreWebView2.PostWebMessageAsJson(data);
        }

        private void ShowWindow()
        {
            if (WindowState == System.Windows.WindowState.Minimized) WindowState = System.Windows.WindowState.Normal;
            // In tray mode the window may be hidden rather than minimized.
            if (config.useTrayIcon) Show();

            ShowActivated = false;
            // Stays above other windows until endCallEvent clears Topmost.
            Topmost = true;

        }

        private void HandleMessage(object? sender, CoreWebView2WebMessageReceivedEventArgs args)
        {
            Trace.WriteLine("HandleMessage...", args.TryGetWebMessageAsString());
            // The page must post plain strings, because TryGetWebMessageAsString throws on
            // non-string JSON.
            switch (args.TryGetWebMessageAsString())
            {
                case "setDarkTheme":
                    titleBar.Background = (Brush)base.FindResource("DarkThemeBackground");
                    windowBorder.BorderBrush = (Brush)base.FindResource("DarkThemeBorder");
                    minimizeBtn.Foreground = Brushes.White;
                    closeBtn.Foreground = Brushes.White;
                    BorderBrush = Brushes.Black;
                    programTitle.Foreground = Brushes.White;
                    break;
                case "setLightTheme":
                    titleBar.Background = (Brush)base.FindResource("LightThemeBackground");
                    windowBorder.BorderBrush = (Brush)base.FindResource("LightThemeBorder");
                    minimizeBtn.Foreground = Brushes.Black;
                    closeBtn.Foreground = Brushes.Black;
                    BorderBrush = Brushes.LightGray;
                    programTitle.Foreground = Brushes.Black;
                    break;
                case "incomingCallEvent":
                    logger.Information("Incoming call. Changing window state...");
                    ShowWindow();
                    break;
                case "endCallEvent":
                    Topmost = false;
                    break;
                case "closeAppEvent":
                    Close();
                    break;
                case "initializeCompleted":
                    // The call history is sent only once the page reports it is ready to receive
                    // messages.
                    SendMessage(dataBase.getCallHistory());
                    break;
                default:
                    logger.Information("Unknown message: {Message}", args.TryGetWebMessageAsString());
                    break;

            }
        }

        private void Window_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            // rcNormalPosition holds the restored bounds, so the saved position stays usable even
            // when the window closes minimized.
            GetWindowPlacement(new WindowInteropHelper(this).Handle, out placement);
            confClass.SetWindowPlacement(placement);
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void minimizeBtn_Click(object sender, RoutedEventArgs e)
        {

            if (config.useTrayIcon)
            {
                // Hide removes the window from view entirely; the tray Open item or a double-click
                // brings it back.
                Hide();
            }
            else
            {
                WindowState = System.Windows.WindowState.Minimized;
            }
        }

        private void ConsoleMessage(object? sender, CoreWebView2DevToolsProtocolEventReceivedEventArgs e)
        {

            if (e!=null)
            {
                if (e.ParameterObjectAsJson!=null)
                {
                    logger.Information("WebView2:" + e.ParameterObjectAsJson);

                }
            }


        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            setWindowPosition();
        }
    }
}
