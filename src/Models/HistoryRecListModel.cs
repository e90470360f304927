using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.HistoryofChanges.Models
{
    /// <summary>
    /// Представляет список моделей для истории изменений.
    /// </summary>
    public record HistoryRecListModel : BasePagedListModel<HistoryRecModel>
    {
    }
}
