/*
 * Builds the admin grid and search models for a change history. Search models get their page size
 * and, for the main page, an entity-group dropdown. List models fetch history records, or the
 * field-level items of one record, through the history service, page them and map each one to a
 * row. A record row gets a local creation time, the changing customer's email or "N/A", and a
 * display name found by entity group, and several product and address groups are redirected to the
 * "Product" or "Customer" link target. Item rows carry old and new values rendered as HTML plus a
 * language name.
 */
using MelveVo.Plugin.Misc.HistoryofChanges.Domain;
using MelveVo.Plugin.Misc.HistoryofChanges.Extensions;
using MelveVo.Plugin.Misc.HistoryofChanges.Models;
using MelveVo.Plugin.Misc.HistoryofChanges.Services;
using MelveVo.Plugin.Misc.HistoryofChanges.Logger;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Areas.Admin.Models.Customers;
using Nop.Web.Framework.Models.Extensions;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Misc.HistoryofChanges.Factories
{
    /// <summary>
    /// Represents the history of changes model factory implementation
    /// </summary>
    public class HistoryofChangesModelFactory : IHistoryofChangesModelFactory
    {
        #region Fields

        /// <summary>
        /// Every list method reads records or items through this service, and it does no mapping of
        /// its own.
        /// </summary>
        private readonly IHistoryofChangesService _historyofChangesService;
        private readonly ICustomerService _customerService;
        private readonly ILanguageService _languageService;
        private readonly IProductService _productService;
        private readonly ICategoryService _categoryService;
        private readonly IManufacturerService _manufacturerService;
        private readonly IDateTimeHelper _dateTimeHelper;
        private readonly HistoryofChangesSettings _historyofChangesSettings;
        private readonly ZENDATRALogger _logger;

        /// <summary>
        /// Copied from settings once in the constructor, so a later change to the setting does not
        /// reach an existing instance; it gates LogMessage and configures the logger.
        /// </summary>
        private bool _showDebugInfo;

        #endregion

        #region Ctor

        public HistoryofChangesModelFactory(IHistoryofChangesService historyofChangesService,
            ICustomerService customerService,
            ILanguageService languageService,
            IProductService productService,
            ICategoryService categoryService,
            IManufacturerService manufacturerService,
            IDateTimeHelper dateTimeHelper,
            HistoryofChangesSettings historyofChangesSettings)
        {
            _historyofChangesService = historyofChangesService;
            _customerService = customerService;
            _languageService = languageService;
            _productService = productService;
            _categoryService = categoryService;
            _manufacturerService = manufacturerService;
            _dateTimeHelper = dateTimeHelper;
            _historyofChangesSettings = historyofChangesSettings;
            
            _showDebugInfo = _historyofChangesSettings.showDebugInfo;

            // The logger is created here with the debug flag instead of being injected.
            _logger = new ZENDATRALogger(_showDebugInfo);
        }

        #endregion

        /// <summary>
        /// Prepare activity log model
        /// </summary>
        /// <param name="historyRec">History record</param>
        /// <returns>Activity log model</returns>
        private async Task<HistoryRecModel> PrepareHistoryModelRecAsync(HistoryRec historyRec)
        {
            // The mapper fills the base fields, and the lines below overwrite or add the
            // display-specific ones.
            var model = historyRec.ToModel<HistoryRecModel>();

            // Records store UTC, so the time is converted to the current user's time zone for
            // display.
            model.CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(historyRec.CreatedOnUtc, DateTimeKind.Utc);

            // EntityName stays empty when the group is unmatched or the lookup finds nothing, and
            // EntityUrl defaults to the raw group name until a case below replaces it.
            model.EntityName = "";
            model.EntityUrl = historyRec.EntityGroup;
            model.CustomerId = historyRec.CustomerId;
            model.IpAddress = historyRec.IpAddress;

            // This is the customer who made the change, not the changed entity; a missing customer
            // or a blank email both end as "N/A".
            var customer = await _customerService.GetCustomerByIdAsync(historyRec.CustomerId);
            if (customer != null)
            {
                model.CustomerEmail = customer.Email;
            }

            if (string.IsNullOrWhiteSpace(model.CustomerEmail))
            {
                model.CustomerEmail = "N/A";
            }

            // The group string decides which service turns EntityId into a name. For example, a
            // "ProductPicture" record with EntityId 15 loads product 15, shows its Name and sets
            // EntityUrl to "Product" instead of "ProductPicture".
            switch (historyRec.EntityGroup)
            {
                case "Product":
                    var product = await _productService.GetProductByIdAsync(historyRec.EntityId);
                    if (product != null)
                    {
                        model.EntityName = product.Name;
                    }
                    break;
                // For these product sub-groups EntityId is used as a product id, and the link
                // target is the product.
                case "ProductSpecification":
                    model.EntityUrl = "Product";
                    var productSI = await _productService.GetProductByIdAsync(historyRec.EntityId);
                    if (productSI != null)
                    {
                        model.EntityName = productSI.Name;
                    }
                    break;
                case "ProductTag":
                    model.EntityUrl = "Product";
                    var productTag = await _productService.GetProductByIdAsync(historyRec.EntityId);
                    if (productTag != null)
                    {
                        model.EntityName = productTag.Name;
                    }
                    break;
                case "ProductCategory":
                    model.EntityUrl = "Product";
                    var productC = await _productService.GetProductByIdAsync(historyRec.EntityId);
                    if (productC != null)
                    {
                        model.EntityName = productC.Name;
                    }
                    break;
                case "ProductManufacturer":
                case "ProductPicture":
                case "ProductAttributeCombination":
                    model.EntityUrl = "Product";
                    var productM = await _productService.GetProductByIdAsync(historyRec.EntityId);
                    if (productM != null)
                    {
                        model.EntityName = productM.Name;
                    }
                    break;
                // Category and manufacturer records keep their own group as EntityUrl and show the
                // entity's Name.
                case "Category":
                    var category = await _categoryService.GetCategoryByIdAsync(historyRec.EntityId);
                    if (category != null)
                    {
                        model.EntityName = category.Name;
                    }
                    break;
                case "Manufacturer":
                    var manufacturer = await _manufacturerService.GetManufacturerByIdAsync(historyRec.EntityId);
                    if (manufacturer != null)
                    {
                        model.EntityName = manufacturer.Name;
                    }
                    break;
                // Customers have no name field here, so the email is shown.
                case "Customer":
                    var customerR = await _customerService.GetCustomerByIdAsync(historyRec.EntityId);
                    if (customerR != null)
                    {
                        model.EntityName = customerR.Email;
                    }
                    break;
                // An address record is resolved by using EntityId as a customer id and showing
                // that customer's email under the "Customer" link target.
                case "Address":
                    model.EntityUrl = "Customer";
                    var customer1 = await _customerService.GetCustomerByIdAsync(historyRec.EntityId);
                    if (customer1 != null)
                    {
                        model.EntityName = customer1.Email;
                    }
                    break;
            }

            return model;
        }

        #region Methods
        /// <summary>
        /// Shared by both search-model preparations to set the nested item grid's page size; a null
        /// model throws.
        /// </summary>
        protected virtual void PrepareHistoryRecItemSearchModel(HistoryRecItemSearchModel searchModel)
        {
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            searchModel.SetGridPageSize();
        }

        /// <summary>
        /// Returns without calling the logger when debug output is off.
        /// </summary>
        private async Task LogMessage(string message)
        {
            if (!_showDebugInfo) return;
            await _logger.LogMessageAsync(message);
        }
        #endregion

        /// <summary>
        /// Prepares the main search page. Both the nested item grid and the record grid get the
        /// default page size. The dropdown gets an "All" entry, then one entry per supported entity
        /// whose value and text are both the entity name. Entries are appended, so a model prepared
        /// twice holds them twice. Nothing here awaits, so a completed task is returned.
        /// </summary>
        public virtual Task<HistoryRecSearchModel> PrepareHistoryRecSearchModelAsync(HistoryRecSearchModel searchModel)
        {
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            PrepareHistoryRecItemSearchModel(searchModel.HistoryRecItemSearchModel);
            searchModel.SetGridPageSize();

            //prepare available entity group list
            searchModel.EntityGroupList.Add(new SelectListItem { Value = "All", Text = "**ALL**" });
            foreach (var item in PluginSettings.GetSupportEntities())
            {
                searchModel.EntityGroupList.Add(new SelectListItem { Value = item.Name, Text = item.Name });
            }

            return Task.FromResult(searchModel);
        }
        public virtual async Task<HistoryRecListModel> PrepareHistoryRecListModelAsync(HistoryRecSearchModel searchModel)
        {
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            //get parameters to filter log
            DateTime? createdOnFromValue = searchModel.CreatedOnFrom == null ? null
                : _dateTimeHelper.ConvertToUtcTime(searchModel.CreatedOnFrom.Value, await _dateTimeHelper.GetCurrentTimeZoneAsync());
            // The end date gets one extra day after conversion to UTC, so changes made during the
            // chosen end day fall before the bound; an end of 10 March becomes 11 March midnight
            // in the user's zone, expressed in UTC.
            DateTime? createdOnToValue = searchModel.CreatedOnTo == null ? null
                : _dateTimeHelper.ConvertToUtcTime(searchModel.CreatedOnTo.Value, await _dateTimeHelper.GetCurrentTimeZoneAsync()).AddDays(1);

            // The grid's page is one-based and the service's index is zero-based, so page 1
            // becomes index 0.
            var historyRecs = await _historyofChangesService.GetAllHistoryRecsAsync(createdOnFrom: createdOnFromValue,
                createdOnTo: createdOnToValue,
                entityGroup: searchModel.EntityGroup,
                entityId: searchModel.EntityId,
                pageIndex: searchModel.Page - 1,
                pageSize: searchModel.PageSize,
                ipAddress: searchModel.IpAddress);

            //prepare list model
            var model = await new HistoryRecListModel().PrepareToGridAsync(searchModel, historyRecs, () =>
            {
                // Each row is built through PrepareHistoryModelRecAsync, which makes a customer
                // lookup and usually one entity lookup, so a page of 20 records costs up to 40
                // service calls.
                return historyRecs.SelectAwait(async historyRec =>
                {
                    //fill in model values from the entity
                    return await PrepareHistoryModelRecAsync(historyRec);
                });
            });

            return model;
        }

        /// <summary>
        /// Lists the changed fields of a single history record. All items for that record are
        /// fetched at once, then paged in memory with the search model's page settings.
        /// </summary>
        public virtual async Task<HistoryRecItemListModel> PrepareHistoryRecItemListModelAsync(HistoryRecItemSearchModel searchModel)
        {
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            IList<HistoryRecItem> itemsHistoryRecs = await _historyofChangesService.GetAllHistoryRecItemsAsync(
                historyRecId: searchModel.HistoryRecId);

            var historyRecItems = itemsHistoryRecs.ToPagedList(searchModel);

            //prepare list model
            var model = await new HistoryRecItemListModel().PrepareToGridAsync(searchModel, historyRecItems, () =>
            {
                //fill in model values from the entity
                return historyRecItems
                .SelectAwait(async x =>
                {
                    //fill in model values from the entity
                    var (oldValue, newValue) = await HTMLExtentions.PrepareHTMLTagsAsync(x);
                    // Stays empty for values with no language, meaning a LanguageId of zero or
                    // less, and also when the language id is not found.
                    string languageName = "";
                    if (x.LanguageId > 0)
                    {
                        var language = await _languageService.GetLanguageByIdAsync(x.LanguageId);
                        if (language != null) {
                            languageName = language.Name;
                        }
                    }
                    // The row carries only the id, key, language name and the HTML-prepared old
                    // and new values, not the raw values.
                    return new HistoryRecItemModel
                    {
                        Id = x.Id,
                        EntityKey = x.EntityKey,
                        Language = languageName,
                        OldValueHtml = oldValue,
                        NewValueHtml = newValue
                    };
                });
            });
            return model;
        }

        /// <summary>
        /// Prepares the search model for a history tab inside an entity page; unlike the main
        /// search page it adds no dropdown, only grid page sizes.
        /// </summary>
        public virtual Task<TabContentSearchModel> PrepareTabContentSearchModelAsync(TabContentSearchModel searchModel)
        {
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            searchModel.SetGridPageSize();
            PrepareHistoryRecItemSearchModel(searchModel.HistoryRecItemSearchModel);

            return Task.FromResult(searchModel);
        }

        /// <summary>
        /// Overload for an entity tab. It filters only by the tab's group and id, sends no date
        /// bounds and passes null for the IP address, and builds its rows the same way as the main
        /// list.
        /// </summary>
        public virtual async Task<HistoryRecListModel> PrepareHistoryRecListModelAsync(TabContentSearchModel searchModel)
        {
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));


            // The one-based grid page is again shifted to a zero-based page index.
            var historyRecs = await _historyofChangesService.GetAllHistoryRecsAsync(
                entityGroup: searchModel.EntityGroup,
                entityId: searchModel.EntityId,
                pageIndex: searchModel.Page - 1,
                pageSize: searchModel.PageSize,
                ipAddress:null);

            //prepare list model
            var model = await new HistoryRecListModel().PrepareToGridAsync(searchModel, historyRecs, () =>
            {
                return historyRecs.SelectAwait(async x =>
                {
                    return await PrepareHistoryModelRecAsync(x);
                });
            });

            return model;
        }
    }
}
