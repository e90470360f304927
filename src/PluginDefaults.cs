namespace MelveVo.Plugin.Misc.HistoryofChanges
{
    public static class PluginDefaults
    {
        /// <summary>
        /// Keys of the history items whose values are ids shown as a picture or a link
        /// </summary>
        public static class HistoryRecItem
        {
            public const string ProductPictureId = "PictureId";
            public const string ProductDefaultCategoryId = "CategoryId";
            public const string ProductManufacturerId = "ManufacturerId";
        }
    }
}
