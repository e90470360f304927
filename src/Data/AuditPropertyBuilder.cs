/*
 * Maps AuditProperty's table for nopCommerce data migrations, declaring its Property column as a
 * non-nullable string of at most 100 characters.
 */
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.HistoryofChanges.Domain;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.HistoryofChanges.Data
{
    /// <summary>
    /// AuditPropertyBuilder
    /// </summary>
    public class AuditPropertyBuilder : NopEntityBuilder<AuditProperty>
    {
        public override void MapEntity(CreateTableExpressionBuilder table)

        {
            table.WithColumn(nameof(AuditProperty.Property)).AsString(100).NotNullable();
        }
    }
}
