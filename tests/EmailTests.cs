/*
 * Covers the change e-mails from three starting points: the Configure page's notify button, a
 * direct EmailLogAsync call, and the scheduled task run by the host's own loop. The checks read
 * QueuedEmail rows and the IsSend flag on history records. Three tests share one fixture, so each
 * counts queued e-mails from a baseline taken before acting. The retention test uses its own host,
 * so that only its four records are in the history table.
 */
using MelveVo.Plugin.Misc.HistoryofChanges.Domain;
using MelveVo.Plugin.Misc.HistoryofChanges.Services;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Data;

namespace HistoryofChanges.Tests;

public class EmailTests(TestHost host) : IClassFixture<TestHost>
{
    /// <summary>
    /// Posting only the "notifyadminbyemail" key selects the notify action on the Configure route
    /// rather than the save action.
    /// </summary>
    private Task<HttpResponseMessage> PressNotifyAsync() => host.Client.PostAsync("/Admin/HistoryofChanges/Configure",
        new FormUrlEncodedContent(new Dictionary<string, string> { ["notifyadminbyemail"] = "" }));

    [Fact]
    public async Task NotifyButtonQueuesOneEmailPerAdminAddressAndMarksTheRecordsSent()
    {
        // Two comma-separated addresses should give two queued e-mails, one per address, each with
        // the same body.
        await host.ChangeSettingsAsync(s => { s.NotifyProduct = s.NotifyCustomer = true; s.AdminEmails = "anna@store.example,ben@store.example"; });
        var product = new Product { Name = "Kettle", Price = 30m };
        await host.Get<IRepository<Product>>().InsertAsync(product);
        var customer = new Customer { Email = "jane@store.example" };
        await host.Get<IRepository<Customer>>().InsertAsync(customer);
        // A record is written directly for the "Address" group under the customer's id. The body
        // then lists it under a link to that customer, as the assertion further down shows.
        await host.Get<IHistoryofChangesService>().InsertHistoryRecAsync(new HistoryRec { EntityGroup = "Address", EntityId = customer.Id, CreatedOnUtc = DateTime.UtcNow });
        // The baseline count is bound as @p0 below, so only e-mails with a higher Id are read,
        // that is, the ones queued by this press.
        var queued = host.Scalar("SELECT COUNT(*) FROM QueuedEmail");

        (await PressNotifyAsync()).EnsureSuccessStatusCode();

        var emails = host.Rows("SELECT \"To\", \"From\", Subject, Body FROM QueuedEmail WHERE Id > @p0 ORDER BY \"To\"", queued);
        Assert.Equal(["anna@store.example", "ben@store.example"], emails.Select(e => e.Split('|')[0]));
        // Split('|', 2) keeps everything after the To column, so each row has to start with the
        // store's From address and the subject "History of Changes".
        Assert.All(emails, e => Assert.StartsWith("store@store.example|History of Changes|", e.Split('|', 2)[1]));
        Assert.Contains($"<a href=\"http://127.0.0.1:5000/Admin/Product/Edit/{product.Id}\">Kettle</a><table><tr><th>Entity</th><th>Old value</th>", emails[0]);
        Assert.Contains("<tr><td>Product</td><td></br></br>", emails[0]);
        Assert.Contains($"- Customer / <a href=\"http://127.0.0.1:5000/Admin/Customer/Edit/{customer.Id}\">jane@store.example</a><table><tr><th>Entity</th><th>Old value</th><th>New value</th><th>Date</th></tr><tr><td>Address</td>", emails[0]);
        Assert.EndsWith("</tr></table>", emails[0]);
        // Sending marks the Product records as sent, so no unsent Product record is left.
        Assert.Equal(0, host.Scalar("SELECT COUNT(*) FROM FSHistoryofChanges_HistoryRec WHERE EntityGroup = 'Product' AND IsSend = 0"));

        (await PressNotifyAsync()).EnsureSuccessStatusCode();
        // A second press queues nothing more, because every record sent the first time is already
        // marked sent. The count stays at baseline + 2.
        Assert.Equal(queued + 2, host.Scalar("SELECT COUNT(*) FROM QueuedEmail"));
    }

    [Fact]
    public async Task GroupWhoseNotifyIsOffStaysOutAndUnsent()
    {
        // NotifyManufacturer is off, so the new manufacturer's history record has to be skipped by
        // the e-mail run and stay unsent.
        await host.ChangeSettingsAsync(s => { s.NotifyManufacturer = false; s.AdminEmails = "anna@store.example"; });
        var manufacturer = new Manufacturer { Name = "Acme", DisplayOrder = 1 };
        await host.Get<IRepository<Manufacturer>>().InsertAsync(manufacturer);
        var queued = host.Scalar("SELECT COUNT(*) FROM QueuedEmail");

        await host.Get<IHistoryofChangesEmailService>().EmailLogAsync();

        Assert.Equal(queued, host.Scalar("SELECT COUNT(*) FROM QueuedEmail"));
        // Exactly one record exists for this manufacturer id, and its IsSend is still 0.
        Assert.Equal(1, host.Scalar("SELECT COUNT(*) FROM FSHistoryofChanges_HistoryRec WHERE EntityGroup = 'Manufacturer' AND EntityId = @p0 AND IsSend = 0", manufacturer.Id));
    }

    [Fact]
    public async Task HostLoopRunsTheTaskThatEmailsTheChanges()
    {
        await host.ChangeSettingsAsync(s => { s.NotifyCategory = true; s.AdminEmails = "anna@store.example"; });
        var category = new Category { Name = "Kitchen" };
        await host.Get<IRepository<Category>>().InsertAsync(category);

        // Both run times are cleared, then the loop polls until every task has a LastEndUtc again.
        // That proves a task run finished after this point. The wait is at most 100 polls of 100
        // ms each, about 10 seconds.
        host.Execute("UPDATE ScheduleTask SET LastStartUtc = NULL, LastEndUtc = NULL");
        for (var i = 0; i < 100 && host.Scalar("SELECT COUNT(*) FROM ScheduleTask WHERE LastEndUtc IS NULL") > 0; i++)
            Thread.Sleep(100);

        Assert.Equal(1, host.Scalar("SELECT COUNT(*) FROM QueuedEmail WHERE Body LIKE @p0", $"%Admin/Category/Edit/{category.Id}\">Kitchen</a>%"));
        // After the task run, the category's record is marked sent (IsSend = 1).
        Assert.Equal(1, host.Scalar("SELECT IsSend FROM FSHistoryofChanges_HistoryRec WHERE EntityGroup = 'Category' AND EntityId = @p0", category.Id));
    }

    [Fact]
    public async Task EmailingFirstRemovesRecordsPastTheRetentionDaysAndCount()
    {
        using var target = new TestHost();
        // The record limit is cut to 2 so that the cleanup done before emailing has something to
        // remove by count.
        await target.ChangeSettingsAsync(s => s.MaximumRecords = 2);
        var service = target.Get<IHistoryofChangesService>();
        // Each record stores its age in days as its EntityId, so the surviving rows name which
        // records were kept.
        foreach (var days in new[] { 90, 30, 20, 10 })
            await service.InsertHistoryRecAsync(new HistoryRec { EntityGroup = "Product", EntityId = days, CreatedOnUtc = DateTime.UtcNow.AddDays(-days) });

        await target.Get<IHistoryofChangesEmailService>().EmailLogAsync();

        // Of the records aged 90, 30, 20 and 10 days, only the two newest remain, and the 90- and
        // 30-day-old ones are removed.
        Assert.Equal(["10", "20"], target.Rows("SELECT EntityId FROM FSHistoryofChanges_HistoryRec ORDER BY EntityId"));
    }
}
