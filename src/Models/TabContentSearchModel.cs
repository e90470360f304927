/*
 * Carries the search criteria for history shown on a tab: the entity group and id, a form id and a
 * nested item search model.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using System.ComponentModel.DataAnnotations;

#nullable enable

namespace MelveVo.Plugin.Misc.HistoryofChanges.Models;

public record TabContentSearchModel : BaseSearchModel
{
    public TabContentSearchModel()
    {
        // Created here so the nested search model is never null on a new instance.
        HistoryRecItemSearchModel = new HistoryRecItemSearchModel();
    }

    public string? EntityGroup { get; set; }

    public int EntityId { get; set; }

    public string? FormId { get; set; }

    public HistoryRecItemSearchModel HistoryRecItemSearchModel { get; set; }
}
