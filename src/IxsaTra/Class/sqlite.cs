using System.Text.Json;
using Serilog;

namespace IxsaTra.Class
{
    /// <summary>
    /// Reads and writes the call history. Each call opens its own CallHistory, which reads
    /// HistoryDbPath when it is configured.
    /// </summary>
    public class sqlite
    {
        private readonly ILogger logger;

        public sqlite(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// The entries as a JSON array, newest first, or null when the history cannot be read.
        /// </summary>
        public string? getCallHistory()
        {
            try
            {
                using CallHistory callHistory = new();
                return JsonSerializer.Serialize(callHistory.callEntries.OrderByDescending(entry => entry.time).ToList());
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Couldn't read the call history");
                return null;
            }
        }

        public void addCallEntry(callEntry entry)
        {
            using CallHistory callHistory = new();
            callHistory.callEntries.Add(entry);
            callHistory.SaveChanges();
        }
    }
}
