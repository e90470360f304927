/*
 * Holds constant strings shared across the plugin: scheduled task type names, the configure route,
 * view path pieces, admin form ids and a cache key prefix.
 */
namespace MelveVo.Plugin.Misc.HistoryofChanges
{
    /// <summary>
    /// Represents default values related to the HistoryofChanges tasks
    /// </summary>
    public static class HistoryofChangesDefaults
    {
        public const string TaskType = "MelveVo.Plugin.Misc.HistoryofChanges.HistoryofChangesTask";
        public const string OldTaskType = "MelveVo.Plugin.Misc.HistoryofChanges.HistoryofChangesTask, MelveVo.Plugin.Misc.HistoryofChanges";
        public const string TaskName = "History of Changes";

        public const string ConfigurationRouteName = "Admin/HistoryofChanges/Configure";
        public const string ResourceName = "MelveVo.";
        /// <summary>
        /// The view component joins ViewComponentPath, a tab name such as HistoryTabName, and
        /// TabComponentName, in that order, into a full view path.
        /// </summary>
        public const string ViewComponentPath = "~/Views/";
        public const string HistoryTabName = "_HistoryTab";
        public const string TabComponentName = "Component.cshtml";
        /// <summary>
        /// The view component copies one of these form ids into TabContentSearchModel.FormId,
        /// matched to the entity's detail page.
        /// </summary>
        public const string ProductFormId = "product-form";
        public const string CategoryFormId = "category-form";
        public const string ManufacturerFormId = "manufacturer-form";
        public const string CustomerFormId = "customer-form";
        public const string PropertyPrefixCacheKey = "MelveVo.historyofchanges.auditproperty.";
    }
}
