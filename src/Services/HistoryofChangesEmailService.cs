/*
 * Builds one HTML digest of unsent change-history records and queues it as an email to each
 * configured admin address. EmailLogAsync loads every HistoryRec whose IsSend is false and drops
 * the groups whose notification setting is off. It then walks the records sorted by group and
 * entity, opening a new table with a linked heading each time the entity changes, and fills one
 * row per record from its items. Each record is marked sent as its row is written, and the
 * finished body is then queued once per recipient through the default email account.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.HistoryofChanges.Domain;
using MelveVo.Plugin.Misc.HistoryofChanges.Services;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services;
using Nop.Services.Stores;
using MelveVo.Plugin.Misc.HistoryofChanges.Logger;
using Nop.Core.Domain.Stores;
using MelveVo.Plugin.Misc.HistoryofChanges.Extensions;

namespace MelveVo.Plugin.Misc.HistoryofChanges.Services;

/// <summary>
/// Represents Email sending service implementation
/// </summary>
public class HistoryofChangesEmailService: IHistoryofChangesEmailService
{
    #region Fields

    /// <summary>
    /// The repository is used only for the unsent-record query; updates to the same records go
    /// through _historyofChangesService instead.
    /// </summary>
    private readonly IRepository<HistoryRec> _historyRecRepository;
    private readonly IHistoryofChangesService _historyofChangesService;
    private readonly IEmailAccountService _emailAccountService;
    private readonly IQueuedEmailService _queuedEmailService;
    private readonly HistoryofChangesSettings _historyofChangesSettings;
    private readonly EmailAccountSettings _emailAccountSettings;
    private readonly IProductService _productService;
    private readonly ICategoryService _categoryService;
    private readonly IManufacturerService _manufacturerService;
    private readonly ICustomerService _customerService;
    private readonly IStoreService _storeService;
    private readonly ILanguageService _languageService;
    private readonly ILocalizationService _localizationService;
    /// <summary>
    /// Copied from the settings once in the constructor, so a change to showDebugInfo only takes
    /// effect when a new instance is built.
    /// </summary>
    private bool _showDebugInfo = false;
    private readonly ZENDATRALogger _fnslogger;

    #endregion

    #region Ctor

    public HistoryofChangesEmailService
    (
        IRepository<HistoryRec> historyRecRepository
        , IHistoryofChangesService historyofChangesService
        ,IEmailAccountService emailAccountService
        , IQueuedEmailService queuedEmailService
        , HistoryofChangesSettings historyofChangesSettings
        ,EmailAccountSettings emailAccountSettings
        ,IProductService productService
        , ICategoryService categoryService
        , IManufacturerService manufacturerService
        , ICustomerService customerService
        , IStoreService storeService
        , ILanguageService languageService
        , ILocalizationService localizationService 
    )
    {
        _historyRecRepository = historyRecRepository;
        _historyofChangesService = historyofChangesService;
        _emailAccountService = emailAccountService;
        _queuedEmailService = queuedEmailService;
        _historyofChangesSettings = historyofChangesSettings;
        _emailAccountSettings = emailAccountSettings;
        _productService = productService;
        _categoryService = categoryService;
        _manufacturerService = manufacturerService;
        _customerService = customerService;
        _storeService = storeService;
        _languageService = languageService;
        _localizationService = localizationService;

        // The flag is read before the logger is built because the logger receives it as its
        // constructor argument.
        _showDebugInfo = historyofChangesSettings.showDebugInfo;
        _fnslogger = new ZENDATRALogger(_showDebugInfo);
    }

    /// <summary>
    /// Writes to the logger only when the debug flag is on, so every trace call in EmailLogAsync
    /// costs nothing when it is off.
    /// </summary>
    private async Task AddLogMessageAsync(string message)
    {
        if (_showDebugInfo)
            await _fnslogger.LogMessageAsync(message);
    }

    #endregion

    #region Methods

    /// <summary>
    /// E-mail logging.
    /// </summary>
    public virtual async Task EmailLogAsync()
    {
        await AddLogMessageAsync("EmailLog");
        // Called with false before any records are read, so it runs on every call even when
        // nothing is sent afterwards.
        await _historyofChangesService.ClearAllLogAsync(false);

        // The sort puts all records of one entity next to each other, newest first:
        // (Product,5,new), (Product,5,old), (Product,7) gives two tables, the first with two rows.
        // The grouping loop below depends on this order.
        var histories = await (from hr in _historyRecRepository.Table
                               where hr.IsSend == false
                               orderby hr.EntityGroup, hr.EntityId, hr.CreatedOnUtc descending 
                               select hr).ToListAsync();

        if (histories.Any())
        {

            // Each disabled setting removes its groups case-insensitively, and Customer also
            // removes Address. Removed records are not marked sent, so they are loaded again on
            // every later run.
            if (!_historyofChangesSettings.NotifyCustomer)
            {
                histories.RemoveAll(a => a.EntityGroup.Equals("Customer", StringComparison.InvariantCultureIgnoreCase));
                histories.RemoveAll(a => a.EntityGroup.Equals("Address", StringComparison.InvariantCultureIgnoreCase));

            }
            if (!_historyofChangesSettings.NotifyCategory)
            {
                histories.RemoveAll(a => a.EntityGroup.Equals("Category", StringComparison.InvariantCultureIgnoreCase));
            }
            if (!_historyofChangesSettings.NotifyProduct)
            {
                histories.RemoveAll(a => a.EntityGroup.Equals("Product", StringComparison.InvariantCultureIgnoreCase));
                histories.RemoveAll(a => a.EntityGroup.Equals("ProductManufacturer", StringComparison.InvariantCultureIgnoreCase));
                histories.RemoveAll(a => a.EntityGroup.Equals("ProductPicture", StringComparison.InvariantCultureIgnoreCase));
                histories.RemoveAll(a => a.EntityGroup.Equals("ProductAttributeCombination", StringComparison.InvariantCultureIgnoreCase));
                histories.RemoveAll(a => a.EntityGroup.Equals("ProductCategory", StringComparison.InvariantCultureIgnoreCase));

            }
            if (!_historyofChangesSettings.NotifyManufacturer)
            {
                histories.RemoveAll(a => a.EntityGroup.Equals("Manufacturer", StringComparison.InvariantCultureIgnoreCase));
            }
        }

        // Checked again because the filters may have emptied the list, and then nothing is queued
        // and no record changes.
        if (histories.Any())
        {
            // Uses the configured default account and falls back to the first account. If there is
            // none, the method ends without marking any record.
            var mailAccount = await _emailAccountService.GetEmailAccountByIdAsync(_emailAccountSettings.DefaultEmailAccountId);

            if (mailAccount == null)
                mailAccount = (await _emailAccountService.GetAllEmailAccountsAsync()).FirstOrDefault();

            if (mailAccount != null)
            {
                await AddLogMessageAsync("Email: "+ mailAccount.Email);

                // The first store's Url prefixes every admin link. With no store it stays empty
                // and links become relative paths such as Admin/Product/Edit/5.
                var store = (await _storeService.GetAllStoresAsync()).FirstOrDefault();

                string storeUrl = "";

                if (store != null)
                {
                    storeUrl = store.Url;
                }

                await AddLogMessageAsync("storeUrl: "+ storeUrl);

                var langs = await _languageService.GetAllLanguagesAsync();
                var lang = langs.FirstOrDefault();

                // With no language the method returns before any record is marked, so the same
                // records are retried next time.
                if (lang == null)
                    return;

                await AddLogMessageAsync("langName: "+ lang.Name);

                var fromEmail = mailAccount.Email;
                var fromName = mailAccount.DisplayName;
                var subject = "History of Changes";

                // These four lookups give the column headers of every table. logIfNotFound is
                // false, so a missing resource produces no log entry.
                var entityGroupTitle = await _localizationService
                .GetResourceAsync("Plugin.MelveVo.HistoryofChange.Admin.nopCustomer"
                ,lang.Id, logIfNotFound: false);

                var oldValueTitle = await _localizationService
                .GetResourceAsync("Plugin.MelveVo.HistoryofChange.Admin.nopCustomerGuid"
                ,lang.Id, logIfNotFound: false);

                var newValueTitle = await _localizationService
                .GetResourceAsync("Plugin.MelveVo.HistoryofChange.Admin.CustomerProductOrderMapNopCustomerTitle"
                ,lang.Id, logIfNotFound: false);

                var dateTitle = await _localizationService
               .GetResourceAsync("Plugin.MelveVo.HistoryofChange.Admin.CustomerProductOrderMapNopRole"
               ,lang.Id, logIfNotFound: false);
               

                // message gathers the whole body. isFirstRec, oldEntityId and oldEntityGroup track
                // group boundaries, and linkTitle doubles as a marker that a table is already
                // open.
                var message = new StringBuilder();
                bool isFirstRec = true;

                int oldEntityId = 0;
                string oldEntityGroup = "";
                string linkTitle = "";

                foreach (var hr in histories)
                {

                    // A new group starts whenever the id or the group name differs from the
                    // previous record. The first record always starts one because isFirstRec
                    // begins true.
                    if ((hr.EntityId != oldEntityId) || (hr.EntityGroup != oldEntityGroup))
                        isFirstRec = true;

                    oldEntityId = hr.EntityId;
                    oldEntityGroup = hr.EntityGroup;

                    if (isFirstRec)
                    {
                        isFirstRec = false;
                        // linkTitle is empty only before the first group, so the first table gets
                        // no closing tags. Every later group closes the previous table first,
                        // because linkTitle is always set to at least "Undefined".
                        if (!string.IsNullOrEmpty(linkTitle))
                        {
                            message.Append("</table>");
                            message.Append("</br>");
                            message.Append("</br>");
                        }

                        // Stays "Undefined" when the group name matches no case or the entity no
                        // longer exists.
                        linkTitle = "Undefined";
                        // The five Product groups all resolve EntityId as a product id, so a
                        // picture or category mapping links to the owning product's edit page.
                        switch (hr.EntityGroup)
                        {
                            case "Product":
                            case "ProductManufacturer":
                            case "ProductPicture":
                            case "ProductAttributeCombination":
                            case "ProductCategory":
                                var prod = await _productService.GetProductByIdAsync(hr.EntityId);
                                if (prod != null)
                                {
                                    var prodTitle = await _localizationService.GetResourceAsync("Plugin.MelveVo.HistoryofChange.Admin.Product"
                                        ,lang.Id, logIfNotFound: false);
                                    // The store Url is joined to the admin path with no separator.
                                    // Both the URL and the name pass through HtmlEncode before
                                    // they go into the anchor.
                                    linkTitle = "- " + prodTitle + " / " + string.Format("<a href=\"{0}\">{1}</a>", WebUtility.HtmlEncode(storeUrl + "Admin/Product/Edit/" + prod.Id), WebUtility.HtmlEncode(prod.Name));
                                }
                                break;
                            case "Category":
                                var categoryE = await _categoryService.GetCategoryByIdAsync(hr.EntityId);
                                if (categoryE != null)
                                {
                                    var categoryTitle = await _localizationService
                                        .GetResourceAsync("Plugin.MelveVo.HistoryofChange.Admin.Category"
                                        ,lang.Id, logIfNotFound: false);
                                    linkTitle = "- " + categoryTitle +" / "+ string.Format("<a href=\"{0}\">{1}</a>", WebUtility.HtmlEncode(storeUrl + "Admin/Category/Edit/" + categoryE.Id), WebUtility.HtmlEncode(categoryE.Name));
                                }
                                break;
                            case "Manufacturer":
                                var manufacturerE = await _manufacturerService.GetManufacturerByIdAsync(hr.EntityId);
                                if (manufacturerE != null)
                                {
                                    var manufacturerTitle = await _localizationService
                                        .GetResourceAsync("Plugin.MelveVo.HistoryofChange.Admin.Manufacturer"
                                        ,lang.Id, logIfNotFound: false);
                                    linkTitle = "- " + manufacturerTitle + " / " + string.Format("<a href=\"{0}\">{1}</a>", WebUtility.HtmlEncode(storeUrl + "Admin/Manufacturer/Edit/" + manufacturerE.Id), WebUtility.HtmlEncode(manufacturerE.Name));
                                }
                                break;
                            case "Customer":
                            case "CustomerRole":
                            case "Address":
                                // Customer, CustomerRole and Address all treat EntityId as a
                                // customer id and label the link with the customer's email.
                                var customer = await _customerService.GetCustomerByIdAsync(hr.EntityId);
                                if (customer != null)
                                {
                                    var customerTitle = await _localizationService
                                        .GetResourceAsync("Plugin.MelveVo.HistoryofChange.Admin.Customer"
                                        ,lang.Id, logIfNotFound: false);
                                    linkTitle = "- " + customerTitle + " / " + string.Format("<a href=\"{0}\">{1}</a>", WebUtility.HtmlEncode(storeUrl + "Admin/Customer/Edit/" + customer.Id), WebUtility.HtmlEncode(customer.Email));
                                }
                                break;
                        }

                        // The heading sits just before the table, followed by a header row in the
                        // order group, old value, new value, date.
                        message.Append($"{linkTitle}");
                        message.Append("<table>");
                        message.Append("<tr>");
                        message.Append($"<th>{entityGroupTitle}</th>");
                        message.Append($"<th>{oldValueTitle}</th>");
                        message.Append($"<th>{newValueTitle}</th>");
                        message.Append($"<th>{dateTitle}</th>");
                        message.Append("</tr>");
                            
                    }

                    // Every record produces exactly one row, whether or not it opened a new group.
                    message.Append("<tr>");
                    message.Append($"<td>{hr.EntityGroup}</td>");

                    StringBuilder messageHR_Show_Before = new StringBuilder();
                    StringBuilder messageHR_Show_After = new StringBuilder();

                    // Each item of the record contributes one before and one after fragment, each
                    // ending with a break, so the two cells stay aligned line for line.
                    var hrItems = await _historyofChangesService.GetAllHistoryRecItemsAsync(hr.Id);
                     
                    foreach (var hrItem in hrItems)
                    {
                        var (propertyBefore, propertyAfter) = await hrItem.PrepareHTMLTagsAsync(storeUrl);
                        messageHR_Show_Before.Append($"{propertyBefore}</br>");
                        messageHR_Show_After.Append($"{propertyAfter}</br>");
                    }

                    message.Append($"<td>{messageHR_Show_Before.ToString()}</td>");
                    message.Append($"<td>{messageHR_Show_After.ToString()}</td>");
                    // The "G" format uses the current culture and prints the UTC timestamp without
                    // converting it.
                    message.Append($"<td>{hr.CreatedOnUtc.ToString("G")}</td>");
                    message.Append("</tr>");

                    // Records are saved as sent one at a time, before any email is queued. If a
                    // later step throws, the records already updated stay marked.
                    hr.IsSend = true;
                    await _historyofChangesService.UpdateHistoryRecAsync(hr);

                }                
                
                // Closes the last open table. The loop only closes a table when the next group
                // begins.
                message.Append("</table>");

                var body = message.ToString();

                // If AdminEmails is blank, the records are still marked sent but no email is
                // queued.
                if (!string.IsNullOrWhiteSpace(_historyofChangesSettings.AdminEmails))
                {
                    // RemoveEmptyEntries drops empty segments, so "a,,b" yields two addresses. The
                    // entries are not trimmed, and a space after a comma stays part of the
                    // address.
                    var toEmails = _historyofChangesSettings.AdminEmails.Split(','
                        , StringSplitOptions.RemoveEmptyEntries);
 
                    if (toEmails.Any())
                    {
                        foreach (var toEmail in toEmails)
                        {
                            // One low-priority queued email per recipient, each sharing the same
                            // subject, body and account. ToName repeats the address.
                            await _queuedEmailService.InsertQueuedEmailAsync(new QueuedEmail
                            {
                                From = fromEmail,
                                FromName = fromName,
                                To = toEmail,
                                ToName = toEmail,
                                Priority = QueuedEmailPriority.Low,
                                Subject = subject,
                                Body = body,
                                CreatedOnUtc = DateTime.UtcNow,
                                EmailAccountId = mailAccount.Id

                            });
                        }
                    }

                }
            }

        }

        
    }
    #endregion
}
