/*
 * Serves as the bridge between the hosted page and the host: getBasicConfig returns the stored
 * basicConfig as JSON, setZoomFactor saves the zoom through ConfigClass and then raises
 * SettingChanged, and addCallEntry records a call through sqlite. basicConfig stays null until
 * setBasicConfig runs, and until then getBasicConfig returns the JSON text null.
 */
using System.Runtime.InteropServices;
using System.Text.Json;
using Serilog;

namespace IxsaTra.Class
{
    /// <summary>
    /// The host object that the page reaches as "interopClass". WebView2 accepts only a class
    /// with these two attributes.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class interopClass
    {
        private readonly sqlite dataBase;
        private readonly ILogger logger;
        private readonly ConfigClass confClass;
        private basicConfig? basicConfig;

        public event EventHandler? SettingChanged;

        public interopClass(sqlite dataBase, ILogger logger, ConfigClass confClass)
        {
            this.dataBase = dataBase;
            this.logger = logger;
            this.confClass = confClass;
        }

        public void setBasicConfig(basicConfig config)
        {
            basicConfig = config;
        }

        public string getBasicConfig()
        {
            return JsonSerializer.Serialize(basicConfig);
        }

        public void setZoomFactor(double zoomFactor)
        {
            logger.Information("Zoom factor set to {ZoomFactor}", zoomFactor);
            confClass.SetZoomFactor(zoomFactor);
            // The event fires only after the registry write, so a handler that reads ZoomFactor
            // from the registry sees the new value.
            SettingChanged?.Invoke(this, EventArgs.Empty);
        }

        public void addCallEntry(string name, string number)
        {
            // The page supplies only name and number; the host stamps the local time.
            dataBase.addCallEntry(new callEntry { name = name, number = number, time = DateTime.Now });
        }
    }
}
