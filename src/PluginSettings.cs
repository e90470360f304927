/*
 * Lists the entity types the plugin supports, one for each prefix of the AuditProperty rows seeded
 * at install.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;

namespace MelveVo.Plugin.Misc.HistoryofChanges
{
    public static class PluginSettings
    {
        /// <summary>
        /// Each call builds a fresh list, so a caller can change its copy without affecting others.
        /// </summary>
        public static IList<Type> GetSupportEntities()
        {
            return new List<Type>
            {
                typeof(Product),
                typeof(Category),
                typeof(Manufacturer),
                typeof(Customer),
                typeof(ProductCategory),
                typeof(ProductManufacturer),
                typeof(ProductPicture),
                typeof(ProductAttributeCombination),
                typeof(Address)
            }.ToList();
        }
    }
}
