/*
 * Turns stored history values into display HTML with images and links to admin edit pages.
 * PrepareHTMLTagsAsync takes an item's old and new values, with null becoming empty, and for the
 * picture, default category and manufacturer keys passes each one through PrepareHtmlTagAsync.
 * That method parses the value as an id, resolves the matching nopCommerce service from
 * EngineContext, and builds an img tag, an edit link or a not-found text. Values that are not
 * nonzero integers, and all other keys, come back unchanged.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Nop.Core.Domain.Media;
using Nop.Services.Catalog;
using Nop.Services.Media;
using MelveVo.Plugin.Misc.HistoryofChanges.Domain;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.HistoryofChanges.Extensions
{
    public static class HTMLExtentions
    {
        /// <summary>
        /// Returns two empty strings for a null item; with the default storeUrl of "/", a category
        /// id 5 becomes a link to /Admin/Category/Edit/5.
        /// </summary>
        public async static Task<(string oldVal, string newVal)> PrepareHTMLTagsAsync(this HistoryRecItem historyRecItem, string storeUrl = "/")
        {
            var oldVal = "";
            var newVal = "";
            if (historyRecItem == null) return (oldVal, newVal);
            oldVal = historyRecItem.OldValue ?? "";
            newVal = historyRecItem.NewValue ?? "";
            // Keys other than the three listed leave both values as plain text.
            switch (historyRecItem.EntityKey)
            {
                case PluginDefaults.HistoryRecItem.ProductPictureId:
                    oldVal = await PrepareHtmlTagAsync(oldVal, PluginDefaults.HistoryRecItem.ProductPictureId, storeUrl);
                    newVal = await PrepareHtmlTagAsync(newVal, PluginDefaults.HistoryRecItem.ProductPictureId, storeUrl);
                    break;
                case PluginDefaults.HistoryRecItem.ProductDefaultCategoryId:
                    oldVal = await PrepareHtmlTagAsync(oldVal, PluginDefaults.HistoryRecItem.ProductDefaultCategoryId, storeUrl);
                    newVal = await PrepareHtmlTagAsync(newVal, PluginDefaults.HistoryRecItem.ProductDefaultCategoryId, storeUrl);
                    break;
                case PluginDefaults.HistoryRecItem.ProductManufacturerId:
                    oldVal = await PrepareHtmlTagAsync(oldVal, PluginDefaults.HistoryRecItem.ProductManufacturerId, storeUrl);
                    newVal = await PrepareHtmlTagAsync(newVal, PluginDefaults.HistoryRecItem.ProductManufacturerId, storeUrl);
                    break;
            }
            return (oldVal, newVal);
        }

        public async static Task<string> PrepareHtmlTagAsync(this string html, string pattern, string storeUrl = "")
        {
            // Empty or whitespace input, a blank pattern, a non-integer such as "abc", and the id
            // 0 all return html unchanged without any service lookup.
            if (string.IsNullOrWhiteSpace(html)) return html;
            if (string.IsNullOrWhiteSpace(pattern)) return html;
            if (!int.TryParse(html, out var idvalue)) return html;
            if (idvalue == 0) return html;

            string htmlReplace = "";
            if (pattern == PluginDefaults.HistoryRecItem.ProductPictureId)
            {
                // Services are resolved from the engine container on each call because a static
                // extension method cannot receive them by injection.
                var pictureService = EngineContext.Current.Resolve<IPictureService>();
                Picture picture = await pictureService.GetPictureByIdAsync(idvalue);
                if (picture != null)
                {
                    // Asks for the picture URL at target size 75 with the default-picture flag
                    // set.
                    var url = await pictureService.GetPictureUrlAsync(picture, 75, true);
                    htmlReplace = "<img src=\"" + url.Url + "\" alt=\"Picture by id \">";
                }
                else
                {
                    htmlReplace = "Picure not exists";
                }
            }
            if (pattern == PluginDefaults.HistoryRecItem.ProductDefaultCategoryId)
            {
                var categoryService = EngineContext.Current.Resolve<ICategoryService>();
                var category = await categoryService.GetCategoryByIdAsync(idvalue);
                if (category != null)
                {
                    // The category name is HTML-encoded while the numeric id goes into the href as
                    // is; storeUrl must end with a slash, since it is joined directly to Admin/.
                    htmlReplace = "<a href=\"" + storeUrl + "Admin/Category/Edit/" + category.Id + "\">" + WebUtility.HtmlEncode(category.Name) + "</a>";
                }
                else
                {
                    htmlReplace = "Category not exists";
                }
            }
            if (pattern == PluginDefaults.HistoryRecItem.ProductManufacturerId)
            {
                var manufacturerService = EngineContext.Current.Resolve<IManufacturerService>();
                var manufacturer = await manufacturerService.GetManufacturerByIdAsync(idvalue);
                if (manufacturer != null)
                {
                    htmlReplace = "<a href=\"" + storeUrl + "Admin/Manufacturer/Edit/" + manufacturer.Id + "\">" + WebUtility.HtmlEncode(manufacturer.Name) + "</a>";
                }
                else
                {
                    htmlReplace = "Category not exists";
                }
            }

            // Each pattern branch sets a non-empty replacement, so html comes back here only when
            // pattern matches none of the three keys.
            if (string.IsNullOrWhiteSpace(htmlReplace)) return html;
            return htmlReplace;
        }
    }
}
