/*
 * Holds the plugin's stored options: per-entity logging and notification switches, email timing
 * and recipients, log retention, and the Version that UpdateAsync checks.
 */
using Nop.Core.Configuration;

namespace MelveVo.Plugin.Misc.HistoryofChanges;

public class HistoryofChangesSettings : ISettings
{
    public bool Enabled { get; set; }

    public bool LoggingCustomer { get; set; }

    public bool LoggingProduct { get; set; }

    public bool LoggingCategory { get; set; }

    public bool LoggingManufacturer { get; set; }

    //Advanced Log
    public bool NotifyCustomer { get; set; }
    public bool NotifyProduct { get; set; }
    public bool NotifyCategory { get; set; }
    public bool NotifyManufacturer { get; set; }
    public int SendEmailPerMinutes { get; set; }
    public string AdminEmails { get; set; }

    /// <summary>
    /// Install defaults these to 60 days and 100000 records.
    /// </summary>
    public int SaveLogDays { get; set; }
    public int MaximumRecords { get; set; }
    public bool showDebugInfo { get; set; }
    public string SerialNumber { get; set; }
    public int Version { get; set; }
}
