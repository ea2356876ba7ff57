using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using System;
using System.IO;
using IxsaTra.Class;
using Serilog;
using IxsaTra.Properties;

namespace IxsaTra
{
    public class CallHistory: DbContext
    {
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
        }

        /// <summary>
        /// Created once, on first use of the type. LogPath must exist under the key, because
        /// GetValue returns null when it is absent and ToString then throws.
        /// </summary>
        private static Serilog.Core.Logger logger = new Serilog.LoggerConfiguration()
            .WriteTo.File(Path.Combine(Registry.GetValue("HKEY_CURRENT_USER\\Software\\IxsaTra","LogPath", null).ToString(), "logDB-.txt"),
                    rollingInterval: RollingInterval.Day,
                    rollOnFileSizeLimit: true,
                    fileSizeLimitBytes: 10000000,
                    retainedFileCountLimit: 10,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Information)
                .CreateLogger();

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Reads HistoryDbPath each time a context is configured; the database file lives in
            // that folder.
            optionsBuilder.UseSqlite($"Data Source={Path.Combine(Registry.GetValue("HKEY_CURRENT_USER\\Software\\IxsaTra", "HistoryDbPath", null).ToString(), "Callhistory.db")}")
                .LogTo(message => logger.Information(message))
                .EnableDetailedErrors();
        }

        public CallHistory()
        {
            // Every new context applies pending migrations first, which also creates the database
            // file when it is missing.
            Database.Migrate();
        }


        public DbSet<callEntry> callEntries { get; set; }
    }
}
