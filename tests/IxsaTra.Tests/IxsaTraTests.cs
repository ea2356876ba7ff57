/*
 * Tests ConfigClass, sqlite and interopClass together. Each test starts with an emptied Registry,
 * its own temporary folder that the local application data defaults resolve into, and its own file
 * logger; Dispose closes the logger and deletes the folder. Tests that open the call history first
 * point LogPath at one folder shared across the process. The tests cover registry defaults and
 * overrides, the window placement round trip, history order and read failure, the zoom path
 * through SettingChanged, and the basic config JSON round trip.
 */
using IxsaTra.Class;
using Microsoft.Win32;
using Serilog;
using Serilog.Core;
using System.Text.Json;
using Xunit;

// The registry stand-in and CallHistory's log are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxsaTra.Tests
{
    public class IxsaTraTests : IDisposable
    {
        /// <summary>
        /// This must equal ConfigClass's registry path, because the tests read and write its values
        /// directly.
        /// </summary>
        private const string key = @"HKEY_CURRENT_USER\Software\IxsaTra";

        // CallHistory opens its log once per process, in the LogPath it finds first.
        private static readonly string sharedLogPath = Directory.CreateTempSubdirectory().FullName;

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh folder.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;
        private readonly ConfigClass confClass = new();
        private readonly Logger logger;

        public IxsaTraTests()
        {
            // With the key gone, GetClientConfig finds every value missing and writes its
            // defaults.
            Registry.Clear();
            // On Linux the local application data folder, where the defaults point, follows XDG_DATA_HOME.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
            // The log file lives in the test folder, so HistoryThatCannotBeOpenedGivesNull can
            // read the error back.
            logger = new LoggerConfiguration().WriteTo.File(Path.Combine(folder, "log.txt")).CreateLogger();
        }

        public void Dispose()
        {
            // Closing the logger releases log.txt before the folder that holds it is deleted.
            logger.Dispose();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void FirstStartWritesAndReturnsDefaults()
        {
            ClientConfig config = confClass.GetClientConfig();

            string history = Path.Combine(folder, "IxsaTra");
            // The expected 10, 1.0 and false are the starting values of ClientConfig, which
            // GetOrWriteDefault returns and writes back.
            Assert.Equal((history, Path.Combine(history, "Logs"), 10, 1.0, false),
                (config.callHistoryPath, config.logPath, config.logFileLimit, config.zoomFactor, config.useTrayIcon));
            Assert.True(Directory.Exists(history));
            Assert.Equal(history, Registry.GetValue(key, "HistoryDbPath", null));
            Assert.Equal(Path.Combine(history, "Logs"), Registry.GetValue(key, "LogPath", null));
            // Only presence is checked for these, because they are stored as an int, a string and
            // an int.
            Assert.All(new[] { "LogFileLimit", "ZoomFactor", "UseTrayIcon" }, name => Assert.NotNull(Registry.GetValue(key, name, null)));
        }

        [Fact]
        public void ValuesInTheKeyAreReturned()
        {
            string history = Path.Combine(folder, "history");
            Registry.SetValue(key, "HistoryDbPath", history);
            Registry.SetValue(key, "LogPath", Path.Combine(folder, "logs"));
            Registry.SetValue(key, "LogFileLimit", 3);
            // Both the write and the read in GetClientConfig use the current culture, so 1.25
            // round-trips whatever the decimal separator is.
            Registry.SetValue(key, "ZoomFactor", 1.25.ToString());
            // Convert.ToBoolean turns the stored 1 into true.
            Registry.SetValue(key, "UseTrayIcon", 1);

            ClientConfig config = confClass.GetClientConfig();

            Assert.Equal((history, Path.Combine(folder, "logs"), 3, 1.25, true),
                (config.callHistoryPath, config.logPath, config.logFileLimit, config.zoomFactor, config.useTrayIcon));
            Assert.True(Directory.Exists(history));
        }

        [Fact]
        public void WindowPlacementSavedIsReadBack()
        {
            // Before anything is saved, GetInt falls back to 0 for each coordinate.
            Assert.Equal(new Rect(0, 0, 0, 0), confClass.GetWindowPlacement().normalPosition);

            confClass.SetWindowPlacement(new WindowPlacement { normalPosition = new Rect(10, 20, 410, 620) });
            WindowPlacement placement = confClass.GetWindowPlacement();

            Assert.Equal(new Rect(10, 20, 410, 620), placement.normalPosition);
            // The length is recomputed as Marshal.SizeOf on every read, and showCmd is always 1,
            // whatever was passed to SetWindowPlacement.
            Assert.Equal((44, 1), (placement.length, placement.showCmd));
        }

        [Fact]
        public void CallsComeBackNewestFirst()
        {
            // LogPath is set before anything opens CallHistory, so the log it opens once per
            // process lands in the shared folder.
            Registry.SetValue(key, "LogPath", sharedLogPath);
            ClientConfig config = confClass.GetClientConfig();
            sqlite dataBase = new(logger);
            interopClass interop = new(dataBase, logger, confClass);

            // Moving Earlier back five minutes keeps the order test independent of clock
            // resolution, since interop stamps DateTime.Now.
            dataBase.addCallEntry(new callEntry { name = "Earlier", number = "100", time = DateTime.Now.AddMinutes(-5) });
            interop.addCallEntry("Later", "200");

            List<callEntry> entries = JsonSerializer.Deserialize<List<callEntry>>(dataBase.getCallHistory()!)!;
            Assert.Equal(new[] { "Later", "Earlier" }, entries.Select(entry => entry.name));
            Assert.Equal("200", entries[0].number);
            Assert.True(File.Exists(Path.Combine(config.callHistoryPath, "Callhistory.db")));
            Assert.NotEmpty(Directory.GetFiles(sharedLogPath, "logDB-*.txt"));
        }

        [Fact]
        public void HistoryThatCannotBeOpenedGivesNull()
        {
            Registry.SetValue(key, "LogPath", sharedLogPath);
            confClass.GetClientConfig();
            // The default history folder already exists, but the new path is never created, so
            // opening the database fails inside getCallHistory.
            Registry.SetValue(key, "HistoryDbPath", Path.Combine(folder, "missing"));

            Assert.Null(new sqlite(logger).getCallHistory());

            // Disposing flushes the file sink so the logged error is on disk before the file is
            // read.
            logger.Dispose();
            Assert.Contains("Couldn't read the call history", File.ReadAllText(Path.Combine(folder, "log.txt")));
        }

        [Fact]
        public void ZoomFactorFromThePageIsStoredAndApplied()
        {
            confClass.GetClientConfig();
            interopClass interop = new(new sqlite(logger), logger, confClass);
            double applied = 0;
            // Reads the value as MainWindow.ApplySetting does.
            interop.SettingChanged += (sender, e) => applied = Convert.ToDouble(Registry.GetValue(key, "ZoomFactor", "1"));

            // The handler runs synchronously within setZoomFactor, after the registry write, so
            // applied already holds 1.5 here.
            interop.setZoomFactor(1.5);

            Assert.Equal(1.5, applied);
            Assert.Equal(1.5, confClass.GetClientConfig().zoomFactor);
        }

        [Fact]
        public void BasicConfigFromTheEndpointGoesBackToThePage()
        {
            const string answer = """{"mainUrl":"https://page.example/","apiVersion":"2.1","errorUrl":"https://page.example/error","error":{"errorCode":0,"errorMessage":""},"hintUrl":"https://page.example/hint","hintText":"New version","downloadUrl":"https://page.example/download"}""";
            interopClass interop = new(new sqlite(logger), logger, confClass);

            // MainWindow reads the answer with ReadFromJsonAsync, which uses the web defaults.
            interop.setBasicConfig(JsonSerializer.Deserialize<basicConfig>(answer, JsonSerializerOptions.Web)!);

            // getBasicConfig uses the default serializer options, so this exact match holds only
            // if basicConfig writes the same names in the same order as the answer.
            Assert.Equal(answer, interop.getBasicConfig());
        }
    }
}
