using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace IxsaTra.Class
{
    /// <summary>
    /// Keeps the client's settings and the window position under HKCU\Software\IxsaTra.
    /// </summary>
    public class ConfigClass
    {
        private const string registryPath = @"HKEY_CURRENT_USER\Software\IxsaTra";

        private const int SwShownormal = 1;

        public ClientConfig GetClientConfig()
        {
            ClientConfig config = new();
            string historyPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IxsaTra");

            config.callHistoryPath = GetOrWriteDefault("HistoryDbPath", historyPath).ToString()!;
            config.logPath = GetOrWriteDefault("LogPath", Path.Combine(historyPath, "Logs")).ToString()!;
            config.logFileLimit = Convert.ToInt32(GetOrWriteDefault("LogFileLimit", config.logFileLimit));
            // A string in the current culture, as ApplySetting parses it.
            config.zoomFactor = Convert.ToDouble(GetOrWriteDefault("ZoomFactor", config.zoomFactor.ToString()));
            config.useTrayIcon = Convert.ToBoolean(GetOrWriteDefault("UseTrayIcon", Convert.ToInt32(config.useTrayIcon)));

            // SQLite does not create the folder of its database file.
            Directory.CreateDirectory(config.callHistoryPath);
            return config;
        }

        /// <summary>
        /// A value that is absent is written back with its default, because CallHistory reads
        /// LogPath and HistoryDbPath straight from the registry.
        /// </summary>
        private static object GetOrWriteDefault(string name, object defaultValue)
        {
            object? value = Registry.GetValue(registryPath, name, null);
            if (value == null)
            {
                Registry.SetValue(registryPath, name, defaultValue);
                value = defaultValue;
            }
            return value;
        }

        public void SetZoomFactor(double zoomFactor)
        {
            Registry.SetValue(registryPath, "ZoomFactor", zoomFactor.ToString());
        }

        public WindowPlacement GetWindowPlacement()
        {
            // All zero when nothing was saved, so that setWindowPosition keeps the XAML size.
            return new WindowPlacement
            {
                length = Marshal.SizeOf<WindowPlacement>(),
                showCmd = SwShownormal,
                normalPosition = new Rect(GetInt("WindowLeft"), GetInt("WindowTop"), GetInt("WindowRight"), GetInt("WindowBottom"))
            };
        }

        public void SetWindowPlacement(WindowPlacement placement)
        {
            Registry.SetValue(registryPath, "WindowLeft", placement.normalPosition.Left);
            Registry.SetValue(registryPath, "WindowTop", placement.normalPosition.Top);
            Registry.SetValue(registryPath, "WindowRight", placement.normalPosition.Right);
            Registry.SetValue(registryPath, "WindowBottom", placement.normalPosition.Bottom);
        }

        private static int GetInt(string name)
        {
            return Convert.ToInt32(Registry.GetValue(registryPath, name, 0));
        }
    }
}
