/*
 * Registers a misc and widget plugin that shows one view component in the admin product, category,
 * manufacturer and customer detail blocks. Install saves default settings, seeds AuditProperty
 * rows naming each tracked field as "Entity.Field", adds a daily schedule task and activates the
 * widget. Uninstall removes the locale resources, task, settings and widget activation.
 * UpdateAsync reads the stored settings Version to decide which one-time data steps to run, then
 * stamps the release version so they are not repeated. Apart from the web helper, every service is
 * resolved from EngineContext inside the method that needs it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.HistoryofChanges.Components;
using MelveVo.Plugin.Misc.HistoryofChanges.Domain;
using MelveVo.Plugin.Misc.HistoryofChanges.Logger;
using MelveVo.Plugin.Misc.HistoryofChanges.Services;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Web.Framework.Infrastructure;

namespace MelveVo.Plugin.Misc.HistoryofChanges;

/// <summary>
/// Represents the Misc History of change plugin implementation
/// </summary>
public class HistoryofChangesPlugin : BasePlugin, IMiscPlugin, IWidgetPlugin
{
    #region Fields

    private readonly IWebHelper _webHelper;

    #endregion

    #region Ctor

    public HistoryofChangesPlugin(IWebHelper webHelper)
    {
        _webHelper = webHelper;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets a configuration page URL
    /// </summary>
    public override string GetConfigurationPageUrl()
    {
        // Concatenates the store location with the configuration route name constant; no separator
        // is inserted between the two parts.
        return $"{_webHelper.GetStoreLocation()}{HistoryofChangesDefaults.ConfigurationRouteName}";
    }

    /// <summary>
    /// The widget is offered only in these four admin zones, returned as a fixed list on each call.
    /// </summary>
    public Task<IList<string>> GetWidgetZonesAsync()
    {
        return Task.FromResult<IList<string>>(new List<string>
        {
            AdminWidgetZones.ProductDetailsBlock,
            AdminWidgetZones.CategoryDetailsBlock,
            AdminWidgetZones.ManufacturerDetailsBlock,
            AdminWidgetZones.CustomerDetailsBlock,
        });
    }

    public Type GetWidgetViewComponent(string widgetZone)
    {
        // The zone argument is ignored, so every zone gets the same view component type.
        return typeof(HistoryofChangesViewComponent);
    }

    public bool HideInWidgetList => true;

    /// <summary>
    /// Install the plugin
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    public override async Task InstallAsync()
    {
        // Locale resources go in first. The settings object is saved whole, so every field gets an
        // explicit default here.
        await InstallLocaleResources.InstallAsync();

        var settingService = EngineContext.Current.Resolve<ISettingService>();
        // Version 300 is the baseline UpdateAsync compares against: a store installed with it and
        // later updated is below 302, so the six extra Product fields are seeded at that point.
        await settingService.SaveSettingAsync(new HistoryofChangesSettings
        {
            Enabled = true,
            LoggingCustomer = true,
            LoggingProduct = true,
            LoggingCategory = true,
            LoggingManufacturer = true,
            SaveLogDays = 60,
            SendEmailPerMinutes = 180,
            NotifyCustomer = false,
            NotifyProduct = false,
            NotifyCategory = false,
            NotifyManufacturer = false,
            SerialNumber = string.Empty,
            showDebugInfo = false,
            MaximumRecords = 100000,
            AdminEmails = string.Empty,
            Version = 300
        });

        // Each tracked field becomes one AuditProperty row whose Property is the entity prefix
        // plus the field name, e.g. "Product" and "Price" give "Product.Price". Rows are inserted
        // one at a time.
        var auditPropertyRepository = EngineContext.Current.Resolve<IRepository<AuditProperty>>();

        var list = new List<string>
        {
            "Id",
            "ProductTypeId",
            "Price",
            "DisableWishlistButton",
            "AvailableForPreOrder",
            "ManageInventoryMethodId",
            "StockQuantity",
            "BackorderModeId",
            "AllowBackInStockSubscriptions",
            "MinStockQuantity",
            "LowStockActivityId",
            "TaxCategoryId",
            "IsShipEnabled",
            "ShippingRateComputationMethodSystemName",
            "IsFreeShipping",
            "AdditionalShippingCharge",
            "DeliveryDateId",
            "Published"
        };

        foreach (var item in list)
        {
            await auditPropertyRepository.InsertAsync(new AuditProperty
            {
                Property = "Product." + item
            });
        }

        list = new List<string>
        {
            "ParentCategoryId",
            "MetaKeywords",
            "CategoryTemplateId",
            "PriceRangeFiltering",
            "ManuallyPriceRange",
            "ShowOnHomepage",
            "Published",
            "IncludeInTopMenu",
            "DisplayOrder",
            "ShowOnSearchBox",
        };

        foreach (var item in list)
        {
            await auditPropertyRepository.InsertAsync(new AuditProperty
            {
                Property = "Category." + item
            });
        }

        list = new List<string>
        {
            "MetaKeywords",
            "CategoryTemplateId",
            "Published",
            "DisplayOrder",
        };

        foreach (var item in list)
        {
            await auditPropertyRepository.InsertAsync(new AuditProperty
            {
                Property = "Manufacturer." + item
            });
        }

        list = new List<string>
        {
            "BillingAddressId",
            "ShippingAddressId",
            "Active",
            "LastActivityDateUtc"
        };

        foreach (var item in list)
        {
            await auditPropertyRepository.InsertAsync(new AuditProperty
            {
                Property = "Customer." + item
            });
        }

        list = new List<string>
        {
            "FirstName",
            "LastName",
            "Email",
            "PhoneNumber",
            "Address1",
            "ZipPostalCode"
        };

        foreach (var item in list)
        {
            // Billing and shipping fields both live on the Address type, so the role goes into the
            // prefix, giving separate entries such as "Address(BillingAddress).Email" and
            // "Address(ShippingAddress).Email".
            await auditPropertyRepository.InsertAsync(new AuditProperty
            {
                Property = "Address(BillingAddress)." + item
            });
        }

        list = new List<string>
        {
            "FirstName",
            "LastName",
            "Email",
            "PhoneNumber",
            "Address1",
            "ZipPostalCode"
        };

        foreach (var item in list)
        {
            await auditPropertyRepository.InsertAsync(new AuditProperty
            {
                Property = "Address(ShippingAddress)." + item
            });
        }

        list = new List<string>
        {
            "DisplayOrder",
            "IsFeaturedProduct"
        };

        foreach (var item in list)
        {
            await auditPropertyRepository.InsertAsync(new AuditProperty
            {
                Property = "ProductCategory." + item
            });
        }

        list = new List<string>
        {
            "DisplayOrder",
            "IsFeaturedProduct"
        };

        foreach (var item in list)
        {
            await auditPropertyRepository.InsertAsync(new AuditProperty
            {
                Property = "ProductManufacturer." + item
            });
        }

        list = new List<string>
        {
            "MappingEnumId",
            "DisplayOrder",
        };

        foreach (var item in list)
        {
            await auditPropertyRepository.InsertAsync(new AuditProperty
            {
                Property = "ProductPicture." + item
            });
        }

        list = new List<string>
        {
            "AttributesXml"
        };

        foreach (var item in list)
        {
            await auditPropertyRepository.InsertAsync(new AuditProperty
            {
                Property = "ProductAttributeCombination." + item
            });
        }

        //Create Scheduler
        var scheduleTaskService = EngineContext.Current.Resolve<IScheduleTaskService>();
        // The lookup by type means an existing task of this type is not inserted twice. 86400
        // seconds schedules one run per day, and StopOnError false keeps the task scheduled after
        // a failed run.
        var task = await scheduleTaskService.GetTaskByTypeAsync(HistoryofChangesDefaults.TaskType);
        if (task == null)
            await scheduleTaskService.InsertTaskAsync(new ScheduleTask
            {
                Name = HistoryofChangesDefaults.TaskName,
                Seconds = 86400,
                Type = HistoryofChangesDefaults.TaskType,
                Enabled = true,
                StopOnError = false,
            });

        //widget
        var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
        // The contains check keeps the system name from being added twice, and settings are saved
        // only when the list actually changes.
        if (!widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
        {
            widgetSettings.ActiveWidgetSystemNames.Add(PluginDescriptor.SystemName);
            await settingService.SaveSettingAsync(widgetSettings);
        }

        // The base install runs last, after all plugin data is in place.
        await base.InstallAsync();
    }

    /// <summary>
    /// Uninstall the plugin
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    public override async Task UninstallAsync()
    {
        // Teardown follows install: resources, schedule task, settings and widget activation are
        // each removed. The task and the widget entry are removed only when present.
        await InstallLocaleResources.UnInstallAsync(HistoryofChangesDefaults.ResourceName);

        //Uninstall schedule
        var scheduleTaskService = EngineContext.Current.Resolve<IScheduleTaskService>();
        var task = await scheduleTaskService.GetTaskByTypeAsync(HistoryofChangesDefaults.TaskType);
        if (task != null)
            await scheduleTaskService.DeleteTaskAsync(task);

        var settingService = EngineContext.Current.Resolve<ISettingService>();
        await settingService.DeleteSettingAsync<HistoryofChangesSettings>();

        var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
        if (widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
        {
            widgetSettings.ActiveWidgetSystemNames.Remove(PluginDescriptor.SystemName);
            await settingService.SaveSettingAsync(widgetSettings);
        }

        await base.UninstallAsync();
    }

    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        var settingService = EngineContext.Current.Resolve<ISettingService>();
        // These settings come from the container, so Version holds the value saved by install or
        // by the previous update.
        var historyofChangesSettings = EngineContext.Current.Resolve<HistoryofChangesSettings>();

        // Steps run only when the stored Version is below PluginLog.ReleaseVersion, and each inner
        // step is gated by its own threshold. For example, a store at 300 or 301 gets the six
        // Product fields below, while one at 302 skips them.
        if (historyofChangesSettings.Version < PluginLog.ReleaseVersion)
        {
            if (historyofChangesSettings.Version < 302)
            {
                var auditPropertyRepository = EngineContext.Current.Resolve<IRepository<AuditProperty>>();

                var list = new List<string>
                {
                    "ParentGroupedProductId",
                    "VisibleIndividually",
                    "OldPrice",
                    "DisableBuyButton",
                    "CallForPrice",
                    "NotifyAdminForQuantityBelow"
                };

                foreach (var item in list)
                {
                    await auditPropertyRepository.InsertAsync(new AuditProperty
                    {
                        Property = "Product." + item
                    });
                }
            }

            // Saving the release version makes the next update skip this whole block.
            historyofChangesSettings.Version = PluginLog.ReleaseVersion;
            await settingService.SaveSettingAsync(historyofChangesSettings);

            //InstallLocaleResources.Update
            await InstallLocaleResources.UpdateAsync();
        }

        //Scheduler Update
        var scheduleTaskService = EngineContext.Current.Resolve<IScheduleTaskService>();
        // This runs on every update, whatever the Version. A task stored under the
        // Domain.Task.SendEmail type string is repointed to Domain.TaskPlugin.SendEmail; if no
        // such task exists, nothing changes.
        var task = await scheduleTaskService.GetTaskByTypeAsync("MelveVo.Plugin.Misc.HistoryofChanges.Domain.Task.SendEmail");
        if (task != null)
        {
            task.Type = "MelveVo.Plugin.Misc.HistoryofChanges.Domain.TaskPlugin.SendEmail";
            await scheduleTaskService.UpdateTaskAsync(task);
        }
    }

    #endregion
}
