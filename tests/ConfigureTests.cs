/*
 * Drives the plugin's Configure page and debug log endpoints through the test host's HTTP client,
 * then checks the returned HTML and the database rows. The first and third tests share one
 * TestHost fixture. The save test uses its own TestHost, so the settings, schedule interval and
 * audited properties it writes never reach the shared database. Rows from the host come back as
 * one string per row, with columns joined by '|'.
 */
using System.Net;
using Nop.Core.Domain.Catalog;
using Nop.Data;

namespace HistoryofChanges.Tests;

public class ConfigureTests(TestHost host) : IClassFixture<TestHost>
{
    [Fact]
    public async Task ConfigurePageShowsTheSettingsTheAuditedPropertiesAndTheLicenceMessage()
    {
        var page = await host.Client.GetStringAsync("/Admin/HistoryofChanges/Configure");

        Assert.Contains("<div class=\"alert alert-error\">The History of Changes plugin is not registered.</div>", page);
        Assert.Contains("<strong id=\"license-status\">Unregistered</strong>", page);
        // 100000 is the value shown for MaximumRecords; the save test below gets the same number
        // back after posting -1.
        Assert.Contains("name=\"MaximumRecords\" value=\"100000\"", page);
        // An audited property renders with checked="checked", and an unaudited one such as
        // Category.Name ends straight after its value.
        Assert.Contains("value=\"Category.Published\" checked=\"checked\"", page);
        Assert.Contains("value=\"Category.Name\" />", page);
        Assert.Contains("value=\"ProductAttributeCombination.AttributesXml\" checked=\"checked\"", page);
    }

    [Fact]
    public async Task SaveAppliesDefaultsSetsTheTaskIntervalAndReplacesTheAuditedProperties()
    {
        using var target = new TestHost();
        // The empty "save" key picks the save action on this route. The notify button in
        // EmailTests posts a different key to the same URL. CheckedProperties is repeated once for
        // each ticked box.
        var response = await target.Client.PostAsync("/Admin/HistoryofChanges/Configure", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["save"] = "", ["Enabled"] = "true", ["SaveLogDays"] = "0", ["SendEmailPerMinutes"] = "5", ["MaximumRecords"] = "-1", ["AdminEmails"] = ""
        }.Concat([new("CheckedProperties", "Product.Price"), new("CheckedProperties", "Product.Name")])));

        Assert.Contains("<div class=\"alert alert-success\">The data has been updated successfully.</div>", await response.Content.ReadAsStringAsync());
        // substr from position 26 drops the 25-character "HistoryofChangesSettings." prefix. The
        // out-of-range inputs come back replaced: SaveLogDays 0 is stored as 60, MaximumRecords -1
        // as 100000, and an empty AdminEmails as the store address. LoggingProduct was not posted,
        // so it is stored as False.
        Assert.Equal(["AdminEmails|store@store.example", "Enabled|True", "LoggingProduct|False", "MaximumRecords|100000", "SaveLogDays|60", "SendEmailPerMinutes|5"],
            target.Rows("SELECT substr(Name, 26), Value FROM Setting WHERE Name IN ('HistoryofChangesSettings.AdminEmails', 'HistoryofChangesSettings.Enabled', " +
                "'HistoryofChangesSettings.LoggingProduct', 'HistoryofChangesSettings.MaximumRecords', 'HistoryofChangesSettings.SaveLogDays', " +
                "'HistoryofChangesSettings.SendEmailPerMinutes') ORDER BY Name"));
        // The task interval is stored in seconds: 5 minutes × 60 = 300.
        Assert.Equal(300, target.Scalar("SELECT Seconds FROM ScheduleTask"));
        // Only the two posted properties remain. The defaults shown on the page before the save,
        // such as Category.Published, are gone.
        Assert.Equal(["Product.Name", "Product.Price"], target.Rows("SELECT Property FROM FSHistoryofChanges_AuditProperty ORDER BY Property"));
    }

    [Fact]
    public async Task DebugLogFillsDownloadsAndClears()
    {
        // With debug info on, the repository insert and update below write lines to the log file
        // in the host's data folder.
        await host.ChangeSettingsAsync(s => s.showDebugInfo = true);

        var product = new Product { Name = "Clock", Price = 5m };
        await host.Get<IRepository<Product>>().InsertAsync(product);
        product.Price = 6m;
        await host.Get<IRepository<Product>>().UpdateAsync(product);

        var download = await host.Client.GetAsync("/Admin/HistoryofChanges/GetLogFile");
        Assert.Equal("text/plain", download.Content.Headers.ContentType!.MediaType);
        Assert.Equal("MelveVo.HistoryLog.txt", download.Content.Headers.ContentDisposition!.FileName);
        // The log line gives the new price before the old one: 6 != 5.
        Assert.Contains("Update Price 6 != 5", await download.Content.ReadAsStringAsync());

        var clear = await host.Client.GetAsync("/Admin/HistoryofChanges/ClearLogFile");
        Assert.Equal("/Admin/HistoryofChanges/Configure", clear.Headers.Location!.OriginalString);
        Assert.False(File.Exists(Path.Combine(host.DataPath, "MelveVo.HistoryLog.txt")));
        // Once the file is deleted, the download action redirects and sends no file.
        Assert.Equal(HttpStatusCode.Redirect, (await host.Client.GetAsync("/Admin/HistoryofChanges/GetLogFile")).StatusCode);
    }
}
