using FluentMigrator.Builders.Create.Table;
using Nop.Data.Mapping.Builders;
using Nop.Data.Extensions;
using System.Data;
using MelveVo.Plugin.Misc.HistoryofChanges.Domain;

namespace MelveVo.Plugin.Misc.HistoryofChanges.Data;

/// <summary>
/// Represents an history rec item entity builder
/// </summary>
public class HistoryRecItemBuilder : NopEntityBuilder<HistoryRecItem>
{
    #region Methods

    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table
            .WithColumn(nameof(HistoryRecItem.HistoryRecId)).AsInt32().ForeignKey<HistoryRec>(onDelete: Rule.Cascade);
    }

    #endregion
}
