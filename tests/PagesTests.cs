/*
 * Exercises the plugin's admin pages over HTTP: the history list with its filters and paging, the
 * All group, the change details, delete and clear-all, the product edit tab and the warnings page.
 * A second host without the permission checks the refusals. The grid endpoints return JSON, which
 * the helpers parse and flatten into space-joined strings for comparison. The PagesTests share one
 * TestHost, so their assertions pick out the ids they inserted or count against a value read
 * beforehand.
 */
using System.Net;
using System.Text.Json;
using MelveVo.Plugin.Misc.HistoryofChanges.Domain;
using MelveVo.Plugin.Misc.HistoryofChanges.Services;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Media;
using Nop.Data;

namespace HistoryofChanges.Tests;

public class PagesTests(TestHost host) : IClassFixture<TestHost>
{
    /// <summary>
    /// A repository insert is enough to make the plugin write an Insert history record for the
    /// product, as the edit-tab test shows.
    /// </summary>
    private async Task<Product> InsertProductAsync(string name)
    {
        var product = new Product { Name = name, Price = 10m };
        await host.Get<IRepository<Product>>().InsertAsync(product);
        return product;
    }

    /// <summary>
    /// Fails the test on any non-success status, then returns the parsed JSON root.
    /// </summary>
    private async Task<JsonElement> PostAsync(string url, Dictionary<string, string> form)
    {
        var response = await host.Client.PostAsync(url, new FormUrlEncodedContent(form));
        response.EnsureSuccessStatusCode();
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }

    /// <summary>
    /// The JSON names are camel-cased. Each record becomes "group id name type email", so a name
    /// containing spaces would shift the later fields.
    /// </summary>
    private static List<string> Records(JsonElement list) => list.GetProperty("data").EnumerateArray()
        .Select(r => $"{r.GetProperty("entityGroup")} {r.GetProperty("entityId")} {r.GetProperty("entityName")} {r.GetProperty("historyType")} {r.GetProperty("customerEmail")}").ToList();

    [Fact]
    public async Task HistoryListFiltersByGroupAndEntityAndPages()
    {
        var page = await host.Client.GetStringAsync("/Admin/HistoryofChanges/ListLogs");
        // The group filter offers "All" first, shown as **ALL**, and then each group name as both
        // value and text.
        Assert.Contains("<option value=\"All\">**ALL**</option>", page);
        Assert.Contains("<option value=\"ProductAttributeCombination\">ProductAttributeCombination</option>", page);

        var product = await InsertProductAsync("Vase");
        product.Price = 11m;
        await host.Get<IRepository<Product>>().UpdateAsync(product);
        // After the insert and the update, the product has two records. With PageSize 1 only one
        // is returned, but recordsTotal still counts both.
        var list = await PostAsync("/Admin/HistoryofChanges/ListLogs", new() { ["EntityGroup"] = "Product", ["EntityId"] = product.Id.ToString(), ["PageSize"] = "1" });

        Assert.Equal(2, list.GetProperty("recordsTotal").GetInt32());
        // The single returned record is the Update, so the newest record comes first. The customer
        // shown is the admin account the client is signed in as.
        Assert.Equal([$"Product {product.Id} Vase Update admin@store.example"], Records(list));
        var tomorrow = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
        // A CreatedOnFrom date of tomorrow, in yyyy-MM-dd form, comes after every record's date,
        // so the total is 0.
        Assert.Equal(0, (await PostAsync("/Admin/HistoryofChanges/ListLogs", new() { ["EntityGroup"] = "Product", ["CreatedOnFrom"] = tomorrow, ["PageSize"] = "10" }))
            .GetProperty("recordsTotal").GetInt32());
    }

    [Fact]
    public async Task AllOptionListsEveryGroupAndPicturesCombinationsAndAddressesLinkTheirProductOrCustomer()
    {
        var product = await InsertProductAsync("Bowl");
        await host.Get<IRepository<Category>>().InsertAsync(new Category { Name = "Decor" });
        var customer = new Customer { Email = "jane@store.example" };
        await host.Get<IRepository<Customer>>().InsertAsync(customer);
        foreach (var (group, id) in new[] { ("ProductPicture", product.Id), ("ProductAttributeCombination", product.Id), ("Address", customer.Id) })
            await host.Get<IHistoryofChangesService>().InsertHistoryRecAsync(new HistoryRec { EntityGroup = group, EntityId = id, CreatedOnUtc = DateTime.UtcNow });

        // A PageSize of 1000 is meant to return every group's records on one page.
        var list = await PostAsync("/Admin/HistoryofChanges/ListLogs", new() { ["EntityGroup"] = "All", ["PageSize"] = "1000" });
        var groups = Records(list).Select(r => r.Split(' ')[0]).Distinct().ToList();
        Assert.Contains("Product", groups);
        Assert.Contains("Category", groups);
        var linked = list.GetProperty("data").EnumerateArray()
            .Select(r => $"{r.GetProperty("entityGroup")} {r.GetProperty("entityId")} {r.GetProperty("entityName")} {r.GetProperty("entityUrl")}").ToList();
        // Picture and attribute-combination records with a product id take the product's name and
        // link to the Product.
        Assert.Contains($"ProductPicture {product.Id} Bowl Product", linked);
        Assert.Contains($"ProductAttributeCombination {product.Id} Bowl Product", linked);
        // Address records with a customer id take the customer's e-mail as their name and link to
        // the Customer.
        Assert.Contains($"Address {customer.Id} jane@store.example Customer", linked);
    }

    [Fact]
    public async Task DetailsRenderCategoryIdsAsLinksAndPictureIdsAsThumbnails()
    {
        var service = host.Get<IHistoryofChangesService>();
        // Both properties are added to the audit set, so the product category and picture inserts
        // below produce detail items for them.
        await service.InsertAuditPropertyAsync(new AuditProperty { Property = "ProductCategory.CategoryId" });
        await service.InsertAuditPropertyAsync(new AuditProperty { Property = "ProductPicture.PictureId" });
        var product = await InsertProductAsync("Mug");
        var category = new Category { Name = "Cups & Mugs" };
        await host.Get<IRepository<Category>>().InsertAsync(category);
        var picture = new Picture { MimeType = "image/jpeg" };
        await host.Get<IRepository<Picture>>().InsertAsync(picture);
        await host.Get<IRepository<ProductCategory>>().InsertAsync(new ProductCategory { ProductId = product.Id, CategoryId = category.Id });
        await host.Get<IRepository<ProductPicture>>().InsertAsync(new ProductPicture { ProductId = product.Id, PictureId = picture.Id });

        // Finds the record of the given group for this product and posts its id to GetDetails. The
        // local function blocks on .Result to get the JSON. It keeps only the CategoryId and
        // PictureId items, formatted as key:language:old:new.
        string Details(string group) => string.Join(" ", PostAsync("/Admin/HistoryofChanges/GetDetails", new()
        {
            ["HistoryRecId"] = host.Text("SELECT Id FROM FSHistoryofChanges_HistoryRec WHERE EntityGroup = @p0 AND EntityId = @p1", group, product.Id),
            ["PageSize"] = "100"
        }).Result.GetProperty("data").EnumerateArray().Where(i => i.GetProperty("entityKey").GetString() is "CategoryId" or "PictureId")
            .Select(i => $"{i.GetProperty("entityKey")}:{i.GetProperty("language")}:{i.GetProperty("oldValueHtml")}:{i.GetProperty("newValueHtml")}"));

        // The language and the old value are empty for an insert. The new category id shows as an
        // edit link with its name HTML-encoded, so & becomes &amp;.
        Assert.Equal($"CategoryId:::<a href=\"/Admin/Category/Edit/{category.Id}\">Cups &amp; Mugs</a>", Details("ProductCategory"));
        // The thumbnail name pads the picture id to seven digits and adds size 75 and the jpeg
        // extension, so id 12 gives 0000012_75.jpeg.
        Assert.Equal($"PictureId:::<img src=\"http://127.0.0.1:5000/images/thumbs/{picture.Id:0000000}_75.jpeg\" alt=\"Picture by id \">", Details("ProductPicture"));
    }

    [Fact]
    public async Task DeleteRemovesOneRecordRefusesAnUnknownOneAndClearAllRemovesAll()
    {
        await InsertProductAsync("Plate");
        // The product insert just made gives the newest record, the one with the highest Id.
        var id = host.Scalar("SELECT MAX(Id) FROM FSHistoryofChanges_HistoryRec");
        var before = host.Scalar("SELECT COUNT(*) FROM FSHistoryofChanges_HistoryRec");

        await PostAsync("/Admin/HistoryofChanges/Delete", new() { ["id"] = id.ToString() });
        Assert.Equal(before - 1, host.Scalar("SELECT COUNT(*) FROM FSHistoryofChanges_HistoryRec"));
        // Deleting a record also removes its item rows.
        Assert.Equal(0, host.Scalar("SELECT COUNT(*) FROM FSHistoryofChanges_HistoryRecItem WHERE HistoryRecId = @p0", id));
        var unknown = await host.Client.PostAsync("/Admin/HistoryofChanges/Delete", new FormUrlEncodedContent(new Dictionary<string, string> { ["id"] = "999999" }));
        // An unknown id answers 500 and removes nothing, so the count stays at before - 1.
        Assert.Equal(HttpStatusCode.InternalServerError, unknown.StatusCode);
        Assert.Equal(before - 1, host.Scalar("SELECT COUNT(*) FROM FSHistoryofChanges_HistoryRec"));

        var clear = await host.Client.GetAsync("/Admin/HistoryofChanges/ClearAll");
        Assert.Equal("/Admin/HistoryofChanges/Configure", clear.Headers.Location!.OriginalString);
        // Clear-all empties both the record and the item tables, then redirects to Configure.
        Assert.Equal(0, host.Scalar("SELECT COUNT(*) FROM FSHistoryofChanges_HistoryRec") + host.Scalar("SELECT COUNT(*) FROM FSHistoryofChanges_HistoryRecItem"));
    }

    [Fact]
    public async Task ProductEditPageHasTheHistoryTabWithTheProductsRecords()
    {
        var product = await InsertProductAsync("Jug");

        var page = await host.Client.GetStringAsync($"/Admin/Product/Edit/{product.Id}");
        // The history tab has to be the first element inside the product form.
        Assert.Matches("<div id=\"product-form\">\\s*<div id=\"product-form-history\"", page);
        // The tab loads its content from the plugin's route with the entity group and id. The & is
        // HTML-encoded inside the attribute.
        Assert.Contains($"src=\"/Admin/HistoryofChanges/AdminTabStripContent?entitygroup=Product&amp;entityid={product.Id}\"", page);

        var tab = await host.Client.GetStringAsync($"/Admin/HistoryofChanges/AdminTabStripContent?entitygroup=Product&entityid={product.Id}");
        // The tab page puts the group and id into its script, which then requests the list posted
        // below.
        Assert.Contains($"EntityGroup: 'Product', EntityId: {product.Id}", tab);
        var list = await PostAsync("/Admin/HistoryofChanges/AdminTabStripContentList", new() { ["EntityGroup"] = "Product", ["EntityId"] = product.Id.ToString(), ["PageSize"] = "15" });
        Assert.Equal([$"Product {product.Id} Jug Insert admin@store.example"], Records(list));
    }

    [Fact]
    public async Task WarningsPageShowsTheLicenceMessage()
    {
        var page = await host.Client.GetStringAsync("/Admin/Common/Warnings");
        Assert.Contains("<li class=\"CopyrightRemovalKey\">MelveVo.History: The History of Changes plugin is not registered.</li>", page);
    }
}

/// <summary>
/// Starts the host with one extra configuration pair, Nop:Permissions:0 set to Catalog.Manage.
/// Under this host the checks below expect 403 from the plugin's pages.
/// </summary>
public class NoPermissionHost() : TestHost(("Nop:Permissions:0", "Catalog.Manage"));

public class PermissionTests(NoPermissionHost host) : IClassFixture<NoPermissionHost>
{
    [Fact]
    public async Task CustomerWithoutThePermissionIsRefusedThePagesAndSeesNoTab()
    {
        Assert.Equal(HttpStatusCode.Forbidden, (await host.Client.GetAsync("/Admin/HistoryofChanges/Configure")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await host.Client.PostAsync("/Admin/HistoryofChanges/ListLogs", new FormUrlEncodedContent([]))).StatusCode);
        // This check is case-sensitive: the product edit page must not contain "history" in lower
        // case anywhere.
        Assert.DoesNotContain("history", await host.Client.GetStringAsync("/Admin/Product/Edit/1"));
    }
}
