/*
 * Builds the plugin's tables at installation: Up drops any existing plugin tables, then creates
 * the AuditProperty, HistoryRec and HistoryRecItem tables from their entity mappings, while Down
 * only drops them.
 */
using FluentMigrator;
using Nop.Data;
using Nop.Data.Extensions;
using Nop.Data.Migrations;
using MelveVo.Plugin.Misc.HistoryofChanges.Domain;

namespace MelveVo.Plugin.Misc.HistoryofChanges.Data;

/// <summary>
/// Represents plugin migration
/// </summary>
[NopMigration("2020/07/11 23:32:23:6451431", "MelveVo.HistoryofChanges base schema", MigrationProcessType.Installation)]
public class SchemaMigration : Migration
{
    public SchemaMigration()
    {
    }

    #region Methods

    /// <summary>
    /// Collect the UP migration expressions
    /// </summary>
    public override void Up()
    {
        // Dropping first lets Up run over leftover tables without failing on duplicates.
        DeleteTable();

        Create.TableFor<AuditProperty>();
        Create.TableFor<HistoryRec>();
        // Created after HistoryRec because its HistoryRecId foreign key references that table.
        Create.TableFor<HistoryRecItem>();
    }

    /// <summary>
    /// Collects the DOWN migration expressions.
    /// </summary>
    public override void Down()
    {
        DeleteTable();
    }

    #endregion

    private void DeleteTable()
    {
        if (Schema.Table(AuditProperty.TableName).Exists())
            Delete.Table(AuditProperty.TableName);

        // Dropped before HistoryRec, whose rows its foreign key references.
        if (Schema.Table(HistoryRecItem.TableName).Exists())
            Delete.Table(HistoryRecItem.TableName);

        if (Schema.Table(HistoryRec.TableName).Exists())
            Delete.Table(HistoryRec.TableName);
    }
}
