using MelveVo.Plugin.Misc.HistoryofChanges;
using MelveVo.Plugin.Misc.HistoryofChanges.Domain;
using MelveVo.Plugin.Misc.HistoryofChanges.Services;

namespace HistoryofChanges.Tests;

public class SchemaTests(TestHost host) : IClassFixture<TestHost>
{
    [Fact]
    public void SchemaMigrationCreatesThePluginTablesWithTheBuildersColumns()
    {
        Assert.Equal(["FSHistoryofChanges_AuditProperty", "FSHistoryofChanges_HistoryRec", "FSHistoryofChanges_HistoryRecItem"],
            host.Rows("SELECT name FROM sqlite_master WHERE type = 'table' AND name LIKE 'FSHistoryofChanges%' ORDER BY name"));
        // Each row reads as name|type|notnull, so a trailing 1 means the column is required.
        Assert.Contains("Property|TEXT|1", host.Rows("SELECT name, type, \"notnull\" FROM pragma_table_info('FSHistoryofChanges_AuditProperty')"));
        Assert.Contains("EntityGroup|TEXT|1", host.Rows("SELECT name, type, \"notnull\" FROM pragma_table_info('FSHistoryofChanges_HistoryRec')"));
        // The change type is stored as HistoryTypeId, which is the column the recording tests
        // filter on, not as a column named after the enum property.
        Assert.DoesNotContain(host.Rows("SELECT name FROM pragma_table_info('FSHistoryofChanges_HistoryRec')"), c => c == "HistoryType");
        // The single foreign key links items to their record and deletes them along with it.
        Assert.Equal(["FSHistoryofChanges_HistoryRec|HistoryRecId|CASCADE"],
            host.Rows("SELECT \"table\", \"from\", on_delete FROM pragma_foreign_key_list('FSHistoryofChanges_HistoryRecItem')"));
    }

    [Fact]
    public async Task HistoryRecWithItemsRoundTripsAndItsItemsGoWithIt()
    {
        var service = host.Get<IHistoryofChangesService>();
        var record = new HistoryRec { EntityGroup = "Product", EntityId = 7, HistoryType = HistoryType.Update, CreatedOnUtc = DateTime.UtcNow };
        await service.InsertHistoryRecAsync(record);
        await service.InsertHistoryRecItemAsync(new HistoryRecItem { HistoryRecId = record.Id, EntityKey = "Price", OldValue = "1", NewValue = "2" });
        await service.InsertHistoryRecItemAsync(new HistoryRecItem { HistoryRecId = record.Id, EntityKey = "Published", OldValue = "False", NewValue = "True" });

        var stored = await service.GetHistoryRecByIdAsync(record.Id);
        Assert.Equal(("Product", 7, HistoryType.Update), (stored.EntityGroup, stored.EntityId, stored.HistoryType));
        // The items are sorted before the comparison because the test does not rely on the order
        // they are fetched in.
        Assert.Equal(["Price 1>2", "Published False>True"],
            (await service.GetAllHistoryRecItemsAsync(record.Id)).Select(i => $"{i.EntityKey} {i.OldValue}>{i.NewValue}").Order());

        await service.DeleteHistoryRecAsync(stored);
        Assert.Null(await service.GetHistoryRecByIdAsync(record.Id));
        // The service lookup returns null for the deleted record, and this direct count shows that
        // its items went with it.
        Assert.Equal(0, host.Scalar("SELECT COUNT(*) FROM FSHistoryofChanges_HistoryRecItem WHERE HistoryRecId = @p0", record.Id));
    }
}
