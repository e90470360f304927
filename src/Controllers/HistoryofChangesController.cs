/*
 * Admin pages for the change-history plugin. They load and save plugin settings, keep the stored
 * audit properties in step with the checked boxes, set the e-mail schedule task's interval, and
 * serve history-record grids and per-entity tab content. Every action requires the
 * ManageHistoryofChanges permission. Settings go from the settings service into a ConfigureModel
 * and back through ToSettings. Grid data comes from the model factory and is returned as JSON. A
 * file logger is built in the constructor with the showDebugInfo flag, and licence messages from
 * _liceIsOk appear as error notifications when Configure and ListLogs load.
 */
using MelveVo.Plugin.Misc.HistoryofChanges.Domain;
using MelveVo.Plugin.Misc.HistoryofChanges.Factories;
using MelveVo.Plugin.Misc.HistoryofChanges.Logger;
using MelveVo.Plugin.Misc.HistoryofChanges.Models;
using MelveVo.Plugin.Misc.HistoryofChanges.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Services.Messages;
using Nop.Services.ScheduleTasks;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc;
using Nop.Web.Framework.Mvc.Filters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Nop.Services.Configuration;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Core.Configuration;
using Nop.Core.Domain.Messages;

namespace MelveVo.Plugin.Misc.HistoryofChanges.Controllers
{
    public class HistoryofChangesController : BaseAdminController
    {
        #region Fields
        private readonly IHistoryofChangesModelFactory _HistoryofChangesModelFactory;
        private readonly IHistoryofChangesService _HistoryofChangesLogService;
        private readonly IHistoryofChangesEmailService _HistoryofChangesEmailService;
        private readonly ISettingService _settingService;
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly IScheduleTaskService _scheduleTaskService;
        private readonly IEmailAccountService _emailAccountService;
        private readonly EmailAccountSettings _emailAccountSettings;
        private readonly TestDataPlugin _liceIsOk;
        /// <summary>
        /// This is read from the injected settings when the controller is constructed. Because it
        /// is readonly, saving a new value during a request does not change what this instance
        /// logs.
        /// </summary>
        private readonly bool _showDebugInfo;
        private readonly ZENDATRALogger _ZENDATRALogger;
        #endregion

        #region Ctor

        public HistoryofChangesController(
            IHistoryofChangesModelFactory historyofChangesModelFactory,
            IHistoryofChangesService historyofChangesLogService,
            IHistoryofChangesEmailService historyofChangesEmailService,
            ISettingService settingService,
            HistoryofChangesSettings historyofChangesSettings,
            ILocalizationService localizationService,
            INotificationService notificationService,
            IScheduleTaskService scheduleTaskService,
            IEmailAccountService emailAccountService,
            EmailAccountSettings emailAccountSettings
        )
        {
            _HistoryofChangesModelFactory = historyofChangesModelFactory;
            _HistoryofChangesLogService = historyofChangesLogService;
            _HistoryofChangesEmailService = historyofChangesEmailService;
            _settingService = settingService;
            _localizationService = localizationService;
            _notificationService = notificationService;
            _scheduleTaskService = scheduleTaskService;
            _emailAccountService = emailAccountService;
            _emailAccountSettings = emailAccountSettings;
            // The licence helper and the logger are created here rather than injected, so each
            // controller instance holds its own pair.
            _liceIsOk = new TestDataPlugin();
            _showDebugInfo = historyofChangesSettings.showDebugInfo;
            _ZENDATRALogger = new ZENDATRALogger(_showDebugInfo);
        }

        #endregion

        #region Log

        /// <summary>
        /// When debug info is off, the message is dropped without any call to the logger.
        /// </summary>
        private async Task _log(string message)
        {
            if (_showDebugInfo)
                await _ZENDATRALogger.LogMessageAsync(message);
        }

        private void _error(string msg, bool durable = true)
        {
            _notificationService.ErrorNotification(msg, durable);
        }
        private void _info(string msg, bool durable = true)
        {
            _notificationService.SuccessNotification(msg, durable);
        }

        /// <summary>
        /// Joins the admin view folder and the view name, e.g. GetViewPath("List") gives
        /// "{AdminView}/List.cshtml".
        /// </summary>
        private string GetViewPath(string viewName)
        {
            return $"{AuditPluginPathHelper.AdminView}/{viewName}.cshtml";
        }

        #endregion Log
        #region Methods

        /// <summary>
        /// A null or empty message means there is nothing to show; any other text becomes an error
        /// notification.
        /// </summary>
        private async Task CheckLicenceMessageAsync()
        {
            string message = await _liceIsOk.GetMessageAboutLicenceAsync();
            if (!string.IsNullOrEmpty(message))
            {
                _error(message);
            }
        }

        #endregion Methods


        #region Configure


        [CheckPermission(HistoryofChangesPermissionProvider.ManageHistoryofChanges)]
        public async Task<IActionResult> Configure()
        {
            // Locale resources are updated on every load of the settings page, before the model is
            // built.
            await InstallLocaleResources.UpdateAsync();

            // prepare model
            var settings = await _settingService.LoadSettingAsync<HistoryofChangesSettings>();
            var model = settings.ToSettingsModel<ConfigureModel>();

            model.LicenseStatus = await _liceIsOk.GetLicenseStatusAsync();
            model.StoreUrl = await _liceIsOk.GetStoreUrlAsync();

            // properties
            var auditProperties = await _HistoryofChangesLogService.GetAllAuditPropertiesAsync("");
            // Builds the checkbox list. For each supported entity, its properties are sorted by
            // name, and arrays and properties with a virtual getter are dropped. Each item's value
            // is "Entity.Property", e.g. "Product.Name". It starts selected when a stored audit
            // property matches it case-insensitively.
            foreach (Type entity in PluginSettings.GetSupportEntities())
            {
                // String is itself IEnumerable (of char), so it needs its own test; without it,
                // string properties would be filtered out with the collections.
                foreach (var property in entity.GetProperties().Where(p => (p.PropertyType == typeof(string) || !typeof(System.Collections.IEnumerable).IsAssignableFrom(p.PropertyType))).OrderBy(p => p.Name))
                {
                    if (property != null && !property.PropertyType.IsArray && !property.GetMethod.IsVirtual)
                    {
                        var value = $"{entity.Name}.{property.Name}";
                        model.AvailableProperties.Add(new Microsoft.AspNetCore.Mvc.Rendering.SelectListItem() { Value = value, Text = property.Name, Selected = auditProperties.Any(p => p.Property.Equals(value, StringComparison.InvariantCultureIgnoreCase)) });
                    }
                }
            }

            // The notification is added before the view is returned so it shows on this same page.
            await CheckLicenceMessageAsync();

            return View(GetViewPath("Configure"), model);
        }

        [HttpPost, FormValueRequired("save")]
        [CheckPermission(HistoryofChangesPermissionProvider.ManageHistoryofChanges)]
        public async Task<IActionResult> Configure(ConfigureModel model)
        {
            // On invalid input the posted values are discarded and the page is rebuilt from stored
            // settings through the GET action.
            if (!ModelState.IsValid)
            {
                return await Configure();
            }
            var licenseStatus = await _liceIsOk.GetLicenseStatusAsync();

            if (licenseStatus == LicenseStatus.Expired || licenseStatus == LicenseStatus.TrialExpired)
            {
                model.Enabled = true;
                _error(await _liceIsOk.GetMessageAboutLicenceAsync());
            }

            // Non-positive values fall back to defaults: 60 days of logs, an e-mail every 180
            // minutes and at most 100000 records.
            if (model.SaveLogDays <= 0)
            {
                model.SaveLogDays = 60;
            }
            if (model.SendEmailPerMinutes <= 0)
            {
                model.SendEmailPerMinutes = 180;
            }
            if (model.MaximumRecords <= 0)
            {
                model.MaximumRecords = 100000;
            }
            // Blank admin e-mails take the address of the default e-mail account, or else the
            // first account found. If there are no accounts, the field stays blank.
            if (String.IsNullOrWhiteSpace(model.AdminEmails))
            {
                var defaultEmailAccount = await _emailAccountService.GetEmailAccountByIdAsync(_emailAccountSettings.DefaultEmailAccountId);
                if (defaultEmailAccount == null)
                {
                    defaultEmailAccount = (await _emailAccountService.GetAllEmailAccountsAsync()).FirstOrDefault();
                }
                if (defaultEmailAccount != null)
                {
                    model.AdminEmails = (defaultEmailAccount.Email);
                }
            }
            // The stored settings are loaded first and the model's values are applied onto that
            // object before it is saved.
            var settings = await _settingService.LoadSettingAsync<HistoryofChangesSettings>();
            settings = model.ToSettings(settings);

            await _settingService.SaveSettingAsync(settings);

            // The task interval is kept in seconds, so 180 minutes becomes 10800 seconds. If no
            // such task exists, only the settings change.
            var task = await _scheduleTaskService.GetTaskByTypeAsync(ZENDATRAPlugInfo.SENDEMAIL_FULLNAME);
            if (task != null)
            {
                task.Seconds = settings.SendEmailPerMinutes * 60;
                await _scheduleTaskService.UpdateTaskAsync(task);
            }

            // When CheckedProperties is null, the stored audit properties are left as they are.
            if (model.CheckedProperties != null)
            {
                // The copy starts as every checked value, and each stored property is removed from
                // it in the loop, so only new ones remain. Example: stored {A.X, A.Y} and checked
                // {A.Y, A.Z} deletes A.X, keeps A.Y and inserts A.Z.
                var newproperties = model.CheckedProperties.ToList();

                foreach (var prop in await _HistoryofChangesLogService.GetAllAuditPropertiesAsync(""))
                {
                    if (!model.CheckedProperties.Any(p => p.Equals(prop.Property, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        await _HistoryofChangesLogService.DeleteAuditPropertyAsync(prop);
                    }
                    newproperties.Remove(prop.Property);
                }

                foreach (var np in newproperties)
                {
                    // Blank entries in the posted list are skipped rather than stored as empty
                    // properties.
                    if (!String.IsNullOrWhiteSpace(np))
                    {
                        await _HistoryofChangesLogService.InsertAuditPropertyAsync(new AuditProperty()
                        {
                            Property = np
                        });
                    }
                }
            }
            await _liceIsOk.RefreshRegisterAsync();
            _info(await _localizationService.GetResourceAsync("Admin.Common.DataSuccessfullyUpdated"));
            // The page is rebuilt through the GET action, so the view shows the saved state
            // together with the success notification.
            return await Configure();
        }

        [CheckPermission(HistoryofChangesPermissionProvider.ManageHistoryofChanges)]
        public IActionResult ClearLogFile()
        {
            // After clearing, the browser is sent back to the settings page.
            _ZENDATRALogger.ClearLogFile();
            return RedirectToAction("Configure", "HistoryofChanges", new { area = AreaNames.ADMIN });
        }

        [CheckPermission(HistoryofChangesPermissionProvider.ManageHistoryofChanges)]

        public async Task<IActionResult> GetLogFile()
        {
            // When the logger returns null, no file is sent and the user returns to the settings
            // page. Otherwise the download is named after the log file's own file name.
            byte[] data = await _ZENDATRALogger.ReadAllBytesAsync();
            if (data != null)
            {
                return File(data, MimeTypes.TextPlain, Path.GetFileName(_ZENDATRALogger.GetLogFilePath()));
            }
            return RedirectToAction("Configure", "HistoryofChanges", new { area = AreaNames.ADMIN });
        }

        /// <summary>
        /// This shares the Configure form. FormValueRequired routes a post here only when the
        /// notifyadminbyemail button was used, and the save button goes to the other Configure
        /// post.
        /// </summary>
        [HttpPost, ActionName("Configure")]
        [FormValueRequired("notifyadminbyemail")]
        [CheckPermission(HistoryofChangesPermissionProvider.ManageHistoryofChanges)]
        public async Task<IActionResult> NotifyAdminByEmail(ConfigureModel model)
        {
            // The e-mail is sent on demand, and then the settings page is rebuilt as on a normal
            // load.
            await _HistoryofChangesEmailService.EmailLogAsync();
            return await Configure();
        }

        #endregion Configure
        #region History Log

        /// <summary>
        /// The GET returns the list view with a prepared empty search model. The POST overload
        /// below returns the grid rows as JSON for that view.
        /// </summary>
        [CheckPermission(HistoryofChangesPermissionProvider.ManageHistoryofChanges)]
        public async Task<IActionResult> ListLogs()
        {
            //prepare model
            var model = await _HistoryofChangesModelFactory.PrepareHistoryRecSearchModelAsync(new HistoryRecSearchModel());

            await CheckLicenceMessageAsync();

            return View(GetViewPath("List"), model);
        }

        [HttpPost]
        [CheckPermission(HistoryofChangesPermissionProvider.ManageHistoryofChanges)]
        public async Task<IActionResult> ListLogs(
            HistoryRecSearchModel searchModel
            )
        {
            var model = await _HistoryofChangesModelFactory.PrepareHistoryRecListModelAsync(searchModel);

            return Json(model);
        }


        /// <summary>
        /// An unknown id throws ArgumentException instead of returning a result. A found record is
        /// deleted and an empty JSON result is returned.
        /// </summary>
        [HttpPost]
        [CheckPermission(HistoryofChangesPermissionProvider.ManageHistoryofChanges)]
        public async Task<IActionResult> Delete(int id)
        {
            //try to get a log record with the specified id
            var log = await _HistoryofChangesLogService.GetHistoryRecByIdAsync(id)
                ?? throw new ArgumentException("No log record found with the specified id");

            await _HistoryofChangesLogService.DeleteHistoryRecAsync(log);

            return new NullJsonResult();
        }

        [CheckPermission(HistoryofChangesPermissionProvider.ManageHistoryofChanges)]
        public async Task<IActionResult> ClearAll()
        {
            // All history records are cleared through the service, then the browser goes to
            // Configure.
            await _HistoryofChangesLogService.ClearAllLogAsync(true);

            return RedirectToAction("Configure");
        }

        /// <summary>
        /// Both arguments are required. A blank group or an id of 0 returns an empty result, so the
        /// tab shows nothing.
        /// </summary>
        [CheckPermission(HistoryofChangesPermissionProvider.ManageHistoryofChanges)]
        public async Task<IActionResult> AdminTabStripContent(string entitygroup = "", int entityid = 0)
        {
            if (string.IsNullOrWhiteSpace(entitygroup) || entityid == 0)
                return new EmptyResult();

            var searchModel = new TabContentSearchModel() { EntityGroup = entitygroup, EntityId = entityid };

            //prepare model
            searchModel = await _HistoryofChangesModelFactory.PrepareTabContentSearchModelAsync(searchModel);
            return View(GetViewPath("_TabContent"), searchModel);
        }

        /// <summary>
        /// Applies the same check as the tab action, returning an empty JSON result instead of
        /// querying with a missing group or zero id.
        /// </summary>
        [HttpPost]
        [CheckPermission(HistoryofChangesPermissionProvider.ManageHistoryofChanges)]
        public async Task<IActionResult> AdminTabStripContentList(TabContentSearchModel searchModel)
        {
            //validate search model
            if (string.IsNullOrWhiteSpace(searchModel.EntityGroup) || searchModel.EntityId == 0)
                return new NullJsonResult();

            //prepare model
            var model = await _HistoryofChangesModelFactory.PrepareHistoryRecListModelAsync(searchModel);

            return Json(model);
        }

        [HttpPost]
        [CheckPermission(HistoryofChangesPermissionProvider.ManageHistoryofChanges)]
        public virtual async Task<IActionResult> GetDetails(HistoryRecItemSearchModel searchModel)
        {
            // Builds the rows for one history record's details, which the grid requests by POST
            // and receives as JSON.
            var model = await _HistoryofChangesModelFactory.PrepareHistoryRecItemListModelAsync(searchModel);

            return Json(model);
        }
        #endregion
    }
}
