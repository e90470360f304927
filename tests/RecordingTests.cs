/*
 * Exercises the history recording end to end: each test changes entities through the shop's
 * repositories and then reads the stored records back with raw SQL through the shared host. Items
 * flattens the rows into "Key=Old>New" strings, so one assertion can cover the record's group,
 * entity id and change type as well as each changed value. The tests share one host and database
 * per class, so a test that turns recording off or adds an audited property puts that setting back
 * before it ends.
 */
using MelveVo.Plugin.Misc.HistoryofChanges;
using MelveVo.Plugin.Misc.HistoryofChanges.Domain;
using MelveVo.Plugin.Misc.HistoryofChanges.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Data;

namespace HistoryofChanges.Tests;

public class RecordingTests(TestHost host) : IClassFixture<TestHost>
{
    private async Task<Product> InsertProductAsync()
    {
        var product = new Product { Name = "Lamp", Price = 10m, StockQuantity = 3, Published = true };
        await host.Get<IRepository<Product>>().InsertAsync(product);
        return product;
    }

    /// <summary>
    /// Missing old or new values become empty strings, so an insert yields "Price=&gt;10", a delete
    /// "Price=10&gt;" and an update "Price=10&gt;12.5". The items come back in the order they were
    /// stored.
    /// </summary>
    private List<string> Items(string entityGroup, int entityId, HistoryType historyType) => host.Rows(
        "SELECT i.EntityKey || '=' || IFNULL(i.OldValue, '') || '>' || IFNULL(i.NewValue, '') FROM FSHistoryofChanges_HistoryRec r " +
        "JOIN FSHistoryofChanges_HistoryRecItem i ON i.HistoryRecId = r.Id WHERE r.EntityGroup = @p0 AND r.EntityId = @p1 AND r.HistoryTypeId = @p2 ORDER BY i.Id",
        entityGroup, entityId, (int)historyType);

    [Fact]
    public async Task ProductPriceUpdateGivesOneRecordWithOldAndNewPrice()
    {
        var product = await InsertProductAsync();
        product.Price = 12.5m;
        await host.Get<IRepository<Product>>().UpdateAsync(product);

        // Only the price differs, so the one update record holds a single item.
        Assert.Equal(["Price=10>12.5"], Items("Product", product.Id, HistoryType.Update));
        // Counts the records rather than the items, which shows that one update call stores one
        // record.
        Assert.Equal(1, host.Scalar("SELECT COUNT(*) FROM FSHistoryofChanges_HistoryRec WHERE EntityId = @p0 AND HistoryTypeId = @p1", product.Id, (int)HistoryType.Update));
    }

    [Fact]
    public async Task InsertRecordsNewValuesAndDeleteRecordsOldValues()
    {
        var product = await InsertProductAsync();
        Assert.Contains("StockQuantity=>3", Items("Product", product.Id, HistoryType.Insert));
        Assert.Contains($"Id=>{product.Id}", Items("Product", product.Id, HistoryType.Insert));

        await host.Get<IRepository<Product>>().DeleteAsync([product]);
        Assert.Contains("StockQuantity=3>", Items("Product", product.Id, HistoryType.Deleted));
        // The delete record holds one item for each property value it kept, and the test pins that
        // count.
        Assert.Equal(18, Items("Product", product.Id, HistoryType.Deleted).Count);
    }

    [Fact]
    public async Task LoggingSwitchAndEnabledStopRecording()
    {
        var product = await InsertProductAsync();
        var category = new Category { Name = "Lights", DisplayOrder = 1 };
        await host.Get<IRepository<Category>>().InsertAsync(category);

        // Switching off product logging must not affect other groups, so the category change made
        // right after it is still expected to be recorded.
        await host.ChangeSettingsAsync(s => s.LoggingProduct = false);
        product.Price = 20m;
        category.DisplayOrder = 2;
        await host.Get<IRepository<Product>>().UpdateAsync(product);
        await host.Get<IRepository<Category>>().UpdateAsync(category);
        Assert.Empty(Items("Product", product.Id, HistoryType.Update));
        Assert.Equal(["DisplayOrder=1>2"], Items("Category", category.Id, HistoryType.Update));

        // With Enabled off, nothing is recorded whatever the group switches say. Enabled is turned
        // back on before the assertion because later tests in this class use the same settings.
        await host.ChangeSettingsAsync(s => { s.LoggingProduct = true; s.Enabled = false; });
        category.DisplayOrder = 3;
        await host.Get<IRepository<Category>>().UpdateAsync(category);
        await host.ChangeSettingsAsync(s => s.Enabled = true);
        // The list still holds only the 1>2 change, so the change to 3 made while recording was
        // off left no trace.
        Assert.Equal(["DisplayOrder=1>2"], Items("Category", category.Id, HistoryType.Update));
    }

    [Fact]
    public async Task MappingIsRecordedUnderItsProductAndAddressUnderItsCustomer()
    {
        var product = await InsertProductAsync();
        // A product-category mapping is stored under its own group but with the product's id as
        // the entity id.
        await host.Get<IRepository<ProductCategory>>().InsertAsync(new ProductCategory { ProductId = product.Id, CategoryId = 5, DisplayOrder = 4 });
        Assert.Contains("DisplayOrder=>4", Items("ProductCategory", product.Id, HistoryType.Insert));

        var service = host.Get<IHistoryofChangesService>();
        // Address fields are recorded only once a matching audit property exists. The address is
        // then linked to the customer, so its change is filed under the customer's id.
        await service.InsertAuditPropertyAsync(new AuditProperty { Property = "Address.FirstName" });
        var customer = new Customer { Email = "jane@store.example" };
        await host.Get<IRepository<Customer>>().InsertAsync(customer);
        var address = new Address { FirstName = "Jane" };
        await host.Get<IRepository<Address>>().InsertAsync(address);
        await host.Get<IRepository<CustomerAddressMapping>>().InsertAsync(new CustomerAddressMapping { CustomerId = customer.Id, AddressId = address.Id });
        address.FirstName = "Joan";
        await host.Get<IRepository<Address>>().UpdateAsync(address);

        Assert.Equal(["FirstName=Jane>Joan"], Items("Address", customer.Id, HistoryType.Update));
    }

    [Fact]
    public async Task PropertyAddedAfterAChangeIsRecordedFromTheNextAndLocalizedValuesToo()
    {
        var product = await InsertProductAsync();
        var repository = host.Get<IRepository<Product>>();
        product.Name = "Desk lamp";
        await repository.UpdateAsync(product);
        // Product.Name is not audited yet, so renaming the product leaves no update record.
        Assert.Empty(Items("Product", product.Id, HistoryType.Update));

        var service = host.Get<IHistoryofChangesService>();
        // The next rename is recorded as soon as the property is added, and the stored old value
        // is the name saved by the unrecorded update.
        await service.InsertAuditPropertyAsync(new AuditProperty { Property = "Product.Name" });
        product.Name = "Floor lamp";
        await repository.UpdateAsync(product);
        Assert.Equal(["Name=Desk lamp>Floor lamp"], Items("Product", product.Id, HistoryType.Update));

        var localized = new LocalizedProperty { EntityId = product.Id, LanguageId = 1, LocaleKeyGroup = "Product", LocaleKey = "Name", LocaleValue = "Lampe" };
        var localizedRepository = host.Get<IRepository<LocalizedProperty>>();
        await localizedRepository.InsertAsync(localized);
        localized.LocaleValue = "Leuchte";
        await localizedRepository.UpdateAsync(localized);
        // A localized value change is filed in the Product group under the locale key, after the
        // plain name change. Inserting the localized value adds nothing to this update list.
        Assert.Equal(["Name=Desk lamp>Floor lamp", "Name=Lampe>Leuchte"], Items("Product", product.Id, HistoryType.Update));

        // Removing the audit property again keeps Product.Name unaudited for the other tests in
        // this class.
        await service.DeleteAuditPropertyAsync((await service.GetAllAuditPropertiesAsync("Product.Name")).Single());
    }

    [Fact]
    public async Task ChangeMadeOnAnAdminPageIsNotRecorded()
    {
        var product = await InsertProductAsync();
        var accessor = host.Get<IHttpContextAccessor>();
        // The repository is resolved from a new scope whose request services belong to the fake
        // request, so the save runs as if it were made on an admin page.
        using var scope = host.Get<IServiceProvider>().CreateScope();
        accessor.HttpContext = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
        accessor.HttpContext.Request.Scheme = "http";
        accessor.HttpContext.Request.Host = new HostString("shop.example");
        accessor.HttpContext.Request.Path = "/Admin/Product/Edit/" + product.Id;
        try
        {
            product.Price = 99m;
            await scope.ServiceProvider.GetRequiredService<IRepository<Product>>().UpdateAsync(product);
        }
        finally
        {
            // Clearing the context in finally keeps the admin path from affecting later saves,
            // even if the update throws.
            accessor.HttpContext = null;
        }

        Assert.Empty(Items("Product", product.Id, HistoryType.Update));
        product.Price = 100m;
        await host.Get<IRepository<Product>>().UpdateAsync(product);
        // The old value 99 shows that the admin-page save went through even though it was not
        // recorded.
        Assert.Equal(["Price=99>100"], Items("Product", product.Id, HistoryType.Update));
    }
}
