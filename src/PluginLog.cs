using System;

namespace MelveVo.Plugin.Misc.HistoryofChanges;

public static class PluginLog
{
    #region Properties loging

    /// <summary>
    /// Gets or sets a system plugin name.
    /// </summary>
    public static string SystemName => "MelveVo.History";

    /// <summary>
    /// Gets or sets a system plugin name.
    /// </summary>
    public static string SystemName2 => "MelveVo.History.SaveData";

    /// <summary>
    /// Gets or sets a system plugin name with all records.
    /// </summary>
    public static string SystemName2All => "MelveVo.History.SaveData.All";

    /// <summary>
    /// Gets or sets a system plugin name.
    /// </summary>
    public static string SystemName3 => "MelveVo.History.DeleteDataMaster";

    /// <summary>
    /// Gets or sets a release version
    /// </summary>
    public const int ReleaseVersion = 304;

    /// <summary>
    /// Gets or sets a plugin folder name
    /// </summary>
    public static string Folder => "History";

    /// <summary>
    /// Gets or sets a release nopCommerce date.
    /// </summary>
    public static DateTime NopCommerceReleaseDate => new(2025, 10, 20);

    #endregion
}
