/*
 * Carries the plugin's settings between the admin configuration view and the stored settings as a
 * record based on BaseNopModel. ActiveStoreScopeConfiguration fulfils ISettingsModel so values can
 * be edited per store scope. Labelled properties take their caption from a locale resource key, so
 * each key needs a matching resource string. The select list in AvailableProperties is filled for
 * display, while the values the user picks come back through CheckedProperties.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.HistoryofChanges.Models;

/// <summary>
/// Represents Configure model
/// </summary>
public record ConfigureModel : BaseNopModel, ISettingsModel
{
    #region Ctor

    /// <summary>
    /// Sets AvailableProperties to an empty list up front, so a view can enumerate it or a caller
    /// can add items without checking for null first.
    /// </summary>
    public ConfigureModel()
    {
        AvailableProperties = [];
    }

    #endregion

    #region Properties

    /// <summary>
    /// Required by ISettingsModel; it holds the identifier of the store scope being edited.
    /// </summary>
    public int ActiveStoreScopeConfiguration { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.Enabled")]
    public bool Enabled { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.LoggingCustomer")]
    public bool LoggingCustomer { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.LoggingProduct")]
    public bool LoggingProduct { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.LoggingCategory")]
    public bool LoggingCategory { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.LoggingManufacturer")]
    public bool LoggingManufacturer { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.NotifyCustomer")]
    public bool NotifyCustomer { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.NotifyProduct")]
    public bool NotifyProduct { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.NotifyCategory")]
    public bool NotifyCategory { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.NotifyManufacturer")]
    public bool NotifyManufacturer { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.SendEmailPerMinutes")]
    public int SendEmailPerMinutes { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.AdminEmails")]
    public string AdminEmails { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.SaveLogDays")]
    public int SaveLogDays { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.MaximumRecords")]
    public int MaximumRecords { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.showDebugInfo")]
    public bool showDebugInfo { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.SerialNumber")]
    public string SerialNumber { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.StoreUrl")]
    public string StoreUrl { get; set; }

    /// <summary>
    /// LicenseStatus and TrialPeriodEnd have no display-name attribute, so they get no localized
    /// label from this model.
    /// </summary>
    public LicenseStatus LicenseStatus { get; set; }

    /// <summary>
    /// Kept as a string, so any date formatting must happen before it is assigned.
    /// </summary>
    public string TrialPeriodEnd { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HistoryofChanges.Settings.AvailableProperties")]
    public IList<SelectListItem> AvailableProperties { get; set; }

    /// <summary>
    /// Not set in the constructor, so it stays null until model binding or a caller assigns it;
    /// code reading it must allow for null.
    /// </summary>
    public string[] CheckedProperties { get; set; }

    #endregion
}
