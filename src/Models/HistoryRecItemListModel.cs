/*
 * Paged list of HistoryRecItemModel rows; adds nothing beyond BasePagedListModel.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.HistoryofChanges.Models;
public record HistoryRecItemListModel : BasePagedListModel<HistoryRecItemModel>
{
}
