// Stand-in for the host platform's web framework (Nop.Web.Framework) and admin area types that the plugin calls.
using System.ComponentModel;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.Mapper;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Framework.Models;

namespace Nop.Web.Framework.Models
{
    public record BaseNopModel;

    public record BaseNopEntityModel : BaseNopModel
    {
        public virtual int Id { get; set; }
    }

    public interface ISettingsModel
    {
    }

    /// <summary>Paging of a grid: the page (from 1) and its size.</summary>
    public record BaseSearchModel : BaseNopModel
    {
        public int Page { get; set; } = 1;
        public int PageSize { get; set; } = 15;
        public int Draw { get; set; }

        /// <summary>
        /// Only PageSize changes here. In nopCommerce, SetGridPageSize also resets Page to 1 and
        /// sets the available page sizes, and its parameterless form takes the default size from
        /// the admin area settings instead of a fixed 15.
        /// </summary>
        public void SetGridPageSize(int pageSize = 15) => PageSize = pageSize;
    }

    public abstract record BasePagedListModel<T> : BaseNopModel where T : BaseNopModel
    {
        public IEnumerable<T> Data { get; set; }
        public int Draw { get; set; }
        public int RecordsFiltered { get; set; }
        public int RecordsTotal { get; set; }
    }
}

namespace Nop.Web.Framework.Models.Extensions
{
    public static class PagedListExtensions
    {
        public static async Task<TListModel> PrepareToGridAsync<TListModel, TModel, TObject>(this TListModel listModel,
            BaseSearchModel searchModel, IPagedList<TObject> objectList, Func<IAsyncEnumerable<TModel>> dataFillFunction)
            where TListModel : BasePagedListModel<TModel> where TModel : BaseNopModel
        {
            listModel.Data = await dataFillFunction().ToListAsync();
            listModel.Draw = searchModel.Draw;
            listModel.RecordsTotal = objectList.TotalCount;
            listModel.RecordsFiltered = objectList.TotalCount;
            return listModel;
        }

        public static IPagedList<T> ToPagedList<T>(this IList<T> list, BaseSearchModel searchModel) =>
            new PagedList<T>(list, searchModel.Page - 1, searchModel.PageSize);

        public static async IAsyncEnumerable<TResult> SelectAwait<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, ValueTask<TResult>> selector)
        {
            foreach (var item in source)
                yield return await selector(item);
        }
    }
}

namespace Nop.Web.Framework.Mvc
{
    public class NullJsonResult() : JsonResult(null);
}

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>Asks IPermissionService and answers 403 when the permission is refused.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class CheckPermissionAttribute(string permissionSystemName) : Attribute, IAsyncAuthorizationFilter
    {
        public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            if (!await context.HttpContext.RequestServices.GetRequiredService<IPermissionService>().AuthorizeAsync(permissionSystemName))
                context.Result = new StatusCodeResult(Microsoft.AspNetCore.Http.StatusCodes.Status403Forbidden);
        }
    }
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    /// <summary>A display name taken from localization.</summary>
    public class NopResourceDisplayNameAttribute(string resourceKey) : DisplayNameAttribute(resourceKey)
    {
        public string ResourceKey { get; } = resourceKey;

        public override string DisplayName =>
            EngineContext.Current.Resolve<ILocalizationService>().GetResourceAsync(ResourceKey).GetAwaiter().GetResult();
    }
}

namespace Nop.Web.Framework.Controllers
{
    public static class AreaNames
    {
        public const string ADMIN = "Admin";
    }

    /// <summary>Selects the action only when the posted form holds one of the named keys.</summary>
    public class FormValueRequiredAttribute(params string[] submitButtonNames) : ActionMethodSelectorAttribute
    {
        public override bool IsValidForRequest(RouteContext routeContext, ActionDescriptor action) =>
            routeContext.HttpContext.Request.HasFormContentType
            && submitButtonNames.Any(name => routeContext.HttpContext.Request.Form.ContainsKey(name));
    }
}

namespace Nop.Web.Framework.Components
{
    public abstract class NopViewComponent : ViewComponent;
}

namespace Nop.Web.Framework.Infrastructure
{
    public static class AdminWidgetZones
    {
        public const string ProductDetailsBlock = "admin_product_details_block";
        public const string CategoryDetailsBlock = "admin_category_details_block";
        public const string ManufacturerDetailsBlock = "admin_manufacturer_details_block";
        public const string CustomerDetailsBlock = "admin_customer_details_block";
    }
}

namespace Nop.Web.Areas.Admin.Controllers
{
    [Area(Framework.Controllers.AreaNames.ADMIN)]
    public abstract class BaseAdminController : Controller;
}

namespace Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions
{
    /// <summary>Maps over the AutoMapper profiles found.</summary>
    public static class MappingExtensions
    {
        public static TModel ToModel<TModel>(this BaseEntity entity) where TModel : BaseNopEntityModel =>
            AutoMapperConfiguration.Mapper.Map<TModel>(entity);

        public static TModel ToSettingsModel<TModel>(this ISettings settings) where TModel : ISettingsModel =>
            AutoMapperConfiguration.Mapper.Map<TModel>(settings);

        public static TSettings ToSettings<TSettings, TModel>(this TModel model, TSettings settings)
            where TSettings : ISettings where TModel : ISettingsModel =>
            AutoMapperConfiguration.Mapper.Map(model, settings);
    }
}

namespace Nop.Web.Areas.Admin.Models.Catalog
{
    public record ProductModel : BaseNopEntityModel;

    public record CategoryModel : BaseNopEntityModel;

    public record ManufacturerModel : BaseNopEntityModel;
}

namespace Nop.Web.Areas.Admin.Models.Customers
{
    public record CustomerModel : BaseNopEntityModel;
}

namespace Nop.Web.Areas.Admin.Models.Common
{
    public enum SystemWarningLevel
    {
        Pass,
        Recommendation,
        CopyrightRemovalKey,
        Warning,
        Fail
    }

    public record SystemWarningModel : BaseNopModel
    {
        public SystemWarningLevel Level { get; set; }
        public string Text { get; set; }
        public bool DontEncode { get; set; }
    }

    public class SystemWarningCreatedEvent
    {
        public IList<SystemWarningModel> SystemWarnings { get; } = [];
    }
}
