// Stand-in for the host's admin pages that the plugin's jobs need: the edit pages that render
// their widget zones, and the system warnings page.
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Cms;
using Nop.Core.Events;
using Nop.Services.Cms;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Areas.Admin.Models.Common;
using Nop.Web.Areas.Admin.Models.Customers;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Framework.Models;

namespace Nop.Web.Controllers;

public record EditPageModel(string Title, string WidgetZone, BaseNopEntityModel Entity, string FormId, IList<Type> Widgets);

public class AdminPagesController(PluginManager plugins) : Controller
{
    private async Task<IActionResult> EditAsync(string title, string widgetZone, BaseNopEntityModel entity, string formId)
    {
        var widgetSettings = HttpContext.RequestServices.GetRequiredService<WidgetSettings>();
        var widgets = new List<Type>();
        foreach (var descriptor in plugins.Descriptors.Where(d => d.Installed && widgetSettings.ActiveWidgetSystemNames.Contains(d.SystemName)))
            if (HttpContext.RequestServices.GetService(descriptor.PluginType) is IWidgetPlugin widget && (await widget.GetWidgetZonesAsync()).Contains(widgetZone))
                widgets.Add(widget.GetWidgetViewComponent(widgetZone));

        return View("~/Views/AdminPages/Edit.cshtml", new EditPageModel(title, widgetZone, entity, formId, widgets));
    }

    [HttpGet("Admin/Product/Edit/{id:int}")]
    public Task<IActionResult> ProductEdit(int id) =>
        EditAsync("Edit product", AdminWidgetZones.ProductDetailsBlock, new ProductModel { Id = id }, "product-form");

    [HttpGet("Admin/Category/Edit/{id:int}")]
    public Task<IActionResult> CategoryEdit(int id) =>
        EditAsync("Edit category", AdminWidgetZones.CategoryDetailsBlock, new CategoryModel { Id = id }, "category-form");

    [HttpGet("Admin/Manufacturer/Edit/{id:int}")]
    public Task<IActionResult> ManufacturerEdit(int id) =>
        EditAsync("Edit manufacturer", AdminWidgetZones.ManufacturerDetailsBlock, new ManufacturerModel { Id = id }, "manufacturer-form");

    [HttpGet("Admin/Customer/Edit/{id:int}")]
    public Task<IActionResult> CustomerEdit(int id) =>
        EditAsync("Edit customer", AdminWidgetZones.CustomerDetailsBlock, new CustomerModel { Id = id }, "customer-form");

    [HttpGet("Admin/Common/Warnings")]
    public async Task<IActionResult> Warnings([FromServices] IEventPublisher eventPublisher)
    {
        var warningEvent = new SystemWarningCreatedEvent();
        await eventPublisher.PublishAsync(warningEvent);
        return View("~/Views/AdminPages/Warnings.cshtml", warningEvent.SystemWarnings);
    }
}
