using FluentMigrator.Builders.Create.Table;
using Nop.Data.Mapping.Builders;
using MelveVo.Plugin.Misc.HistoryofChanges.Domain;

namespace MelveVo.Plugin.Misc.HistoryofChanges.Data;

/// <summary>
/// Represents a history rec entity builder
/// </summary>
public class HistoryRecBuilder : NopEntityBuilder<HistoryRec>
{
    #region Methods

    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table
            .WithColumn(nameof(HistoryRec.EntityGroup)).AsString(400).NotNullable()
            .WithColumn(nameof(HistoryRec.IpAddress)).AsString(200).Nullable();
    }

    #endregion
}
