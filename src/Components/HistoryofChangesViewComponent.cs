/*
 * Renders a history-of-changes tab on the admin product, category, manufacturer and customer
 * detail pages. InvokeAsync first checks the plugin's manage permission. It then matches the
 * widget zone to the page's model and fills a TabContentSearchModel with an entity group name, the
 * entity id and the page's form id. The model is passed to one shared view. A missing permission,
 * an unexpected model type or an unsaved entity yields empty content.
 */
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.HistoryofChanges.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Areas.Admin.Models.Customers;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;

namespace MelveVo.Plugin.Misc.HistoryofChanges.Components
{
    [ViewComponent(Name = "HistoryofChanges")]
    public class HistoryofChangesViewComponent : NopViewComponent
    {
        #region Fields

        private readonly IPermissionService _permissionService;

        #endregion

        #region Ctor

        public HistoryofChangesViewComponent(IPermissionService permissionService)
        {
            _permissionService = permissionService;
        }

        #endregion
        /// <summary>
        /// Builds the view path by joining three constants; for "_HistoryTab" it yields
        /// "~/Views/_HistoryTabComponent.cshtml".
        /// </summary>
        private string GetViewComponentFullName(string name)
        {
            return HistoryofChangesDefaults.ViewComponentPath + name + HistoryofChangesDefaults.TabComponentName;
        }

        #region Methods

        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData = null)
        {
            // Without the manage permission the widget returns empty content instead of an error,
            // so the host page still loads.
            if (!await _permissionService.AuthorizeAsync(HistoryofChangesPermissionProvider.ManageHistoryofChanges))
                return Content("");


            var model = new TabContentSearchModel();

            // Each branch accepts only the admin model type expected for its zone. A zone not
            // listed here skips every branch, and the view is rendered with the model's default
            // values.
            if (widgetZone.Equals(AdminWidgetZones.ProductDetailsBlock))
            {
                if (additionalData is not ProductModel productModel)
                    return Content("");

                var productId = productModel.Id;
                // An Id of 0 marks a new, unsaved entity, which cannot have recorded history, so
                // nothing is shown.
                if (productId == 0)
                    return Content("");

                // nameof gives the bare class name, such as "Product", which is set as the entity
                // group key.
                model.EntityGroup = nameof(Nop.Core.Domain.Catalog.Product);
                model.EntityId = productId;
                model.FormId = HistoryofChangesDefaults.ProductFormId;
            }
            else if (widgetZone.Equals(AdminWidgetZones.CategoryDetailsBlock))
            {
                if (additionalData is not CategoryModel categoryModel)
                    return Content("");

                var categoryId = categoryModel.Id;
                if (categoryId == 0)
                    return Content("");

                model.EntityGroup = nameof(Nop.Core.Domain.Catalog.Category);
                model.EntityId = categoryId;
                model.FormId = HistoryofChangesDefaults.CategoryFormId;
            }
            
            else if (widgetZone.Equals(AdminWidgetZones.ManufacturerDetailsBlock))
            {
                if (additionalData is not ManufacturerModel manufModel)
                    return Content("");

                var manufId = manufModel.Id;
                if (manufId == 0)
                    return Content("");

                model.EntityGroup = nameof(Nop.Core.Domain.Catalog.Manufacturer);
                model.EntityId = manufId;
                model.FormId = HistoryofChangesDefaults.ManufacturerFormId;
            }
            
            else if (widgetZone.Equals(AdminWidgetZones.CustomerDetailsBlock))
            {
                if (additionalData is not CustomerModel custModel)
                    return Content("");

                var custId = custModel.Id;
                if (custId == 0)
                    return Content("");

                model.EntityGroup = nameof(Nop.Core.Domain.Customers.Customer);
                model.EntityId = custId;
                model.FormId = HistoryofChangesDefaults.CustomerFormId;
            }

            return View(GetViewComponentFullName(HistoryofChangesDefaults.HistoryTabName), model);
        }
        #endregion
    }
}
