using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.HistoryofChanges
{
    /// <summary>
    /// Installs, updates and removes the plugin's locale resources
    /// </summary>
    public static class InstallLocaleResources
    {
        private static Dictionary<string, string> Resources => new()
        {
            ["MelveVo.2checkout.License.Expired"] = "The licence of the History of Changes plugin has expired.",
            ["MelveVo.2checkout.License.Unregistered"] = "The History of Changes plugin is not registered.",

            ["Plugin.MelveVo.HistoryofChange.Admin.Product"] = "Product",
            ["Plugin.MelveVo.HistoryofChange.Admin.Category"] = "Category",
            ["Plugin.MelveVo.HistoryofChange.Admin.Manufacturer"] = "Manufacturer",
            ["Plugin.MelveVo.HistoryofChange.Admin.Customer"] = "Customer",
            ["Plugin.MelveVo.HistoryofChange.Admin.nopCustomer"] = "Entity",
            ["Plugin.MelveVo.HistoryofChange.Admin.nopCustomerGuid"] = "Old value",
            ["Plugin.MelveVo.HistoryofChange.Admin.CustomerProductOrderMapNopCustomerTitle"] = "New value",
            ["Plugin.MelveVo.HistoryofChange.Admin.CustomerProductOrderMapNopRole"] = "Date",

            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.Enabled"] = "Enabled",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.LoggingCustomer"] = "Log customers",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.LoggingProduct"] = "Log products",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.LoggingCategory"] = "Log categories",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.LoggingManufacturer"] = "Log manufacturers",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.NotifyCustomer"] = "Email customer changes",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.NotifyProduct"] = "Email product changes",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.NotifyCategory"] = "Email category changes",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.NotifyManufacturer"] = "Email manufacturer changes",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.SendEmailPerMinutes"] = "Send email every (minutes)",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.AdminEmails"] = "Admin emails (comma-separated)",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.SaveLogDays"] = "Keep records (days)",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.MaximumRecords"] = "Maximum records",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.showDebugInfo"] = "Write the debug log",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.SerialNumber"] = "Serial number",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.StoreUrl"] = "Store URL",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.AvailableProperties"] = "Audited properties",

            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.Fields.EntityGroup"] = "Entity group",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.Fields.EntityId"] = "Entity id",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.Fields.EntityName"] = "Entity",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.Fields.EntityKey"] = "Property",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.Fields.Language"] = "Language",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.Fields.OldValue"] = "Old value",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.Fields.NewValue"] = "New value",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.Fields.HistoryType"] = "Change",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.Fields.Customer"] = "Customer",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.Fields.IpAddress"] = "IP address",

            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.Configure"] = "History of Changes settings",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.LicenseStatus"] = "Licence status",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.Save"] = "Save",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.NotifyAdminByEmail"] = "Email the changes now",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.GetLogFile"] = "Download the debug log",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.ClearLogFile"] = "Delete the debug log",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.ClearAll"] = "Clear all records",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.ListLogs"] = "History of Changes",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.Search"] = "Search",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.Details"] = "Details",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.Delete"] = "Delete",
            ["Admin.MelveVo.Plugin.Misc.HistoryofChanges.HistoryTab"] = "History",
        };

        /// <summary>
        /// Adds the plugin's resources
        /// </summary>
        public static Task InstallAsync() => UpdateAsync();

        /// <summary>
        /// Adds the plugin's missing resources and updates the changed ones
        /// </summary>
        public static Task UpdateAsync() =>
            EngineContext.Current.Resolve<ILocalizationService>().AddOrUpdateLocaleResourceAsync(Resources);

        /// <summary>
        /// Removes the plugin's resources whose names hold the given name
        /// </summary>
        public static Task UnInstallAsync(string resourceName) =>
            EngineContext.Current.Resolve<ILocalizationService>()
                .DeleteLocaleResourcesAsync(Resources.Keys.Where(key => key.Contains(resourceName)).ToList());
    }
}
