// Stand-in for the host's installation: its tables and the data of one shop (store, language, email account, admin).
using FluentMigrator;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Data.Extensions;
using Nop.Data.Migrations;
using Nop.Services.Configuration;
using Nop.Services.Localization;

namespace Nop.Web;

public class HostSchemaMigration : AutoReversingMigration
{
    public override void Up()
    {
        Create.TableFor<Setting>();
        Create.TableFor<Store>();
        Create.TableFor<Language>();
        Create.TableFor<LocaleStringResource>();
        Create.TableFor<LocalizedProperty>();
        Create.TableFor<EmailAccount>();
        Create.TableFor<QueuedEmail>();
        Create.TableFor<ScheduleTask>();
        Create.TableFor<Picture>();
        Create.TableFor<Product>();
        Create.TableFor<Category>();
        Create.TableFor<Manufacturer>();
        Create.TableFor<ProductCategory>();
        Create.TableFor<ProductManufacturer>();
        Create.TableFor<ProductPicture>();
        Create.TableFor<ProductAttributeCombination>();
        Create.TableFor<Customer>();
        Create.TableFor<Address>();
        Create.TableFor<CustomerAddressMapping>();
    }
}

public static class Installation
{
    public static async Task InstallShopAsync(IServiceProvider services, string connectionString, AppSettings appSettings)
    {
        MigrationManager.Run(connectionString, new HostSchemaMigration(), true);

        await services.GetRequiredService<IRepository<Store>>().InsertAsync(new Store { Name = "Your store", Url = appSettings.StoreUrl });
        await services.GetRequiredService<IRepository<Language>>().InsertAsync(new Language { Name = "English" });
        var emailAccount = new EmailAccount { Email = "store@store.example", DisplayName = "Store" };
        await services.GetRequiredService<IRepository<EmailAccount>>().InsertAsync(emailAccount);
        await services.GetRequiredService<ISettingService>().SaveSettingAsync(new EmailAccountSettings { DefaultEmailAccountId = emailAccount.Id });
        await services.GetRequiredService<IRepository<Customer>>().InsertAsync(new Customer
        {
            Email = appSettings.AdminEmail,
            Active = true,
            LastActivityDateUtc = DateTime.UtcNow
        });
        await services.GetRequiredService<ILocalizationService>().AddOrUpdateLocaleResourceAsync(new Dictionary<string, string>
        {
            ["Admin.Common.DataSuccessfullyUpdated"] = "The data has been updated successfully.",
            ["Admin.Customers.ActivityLog.Fields.CreatedOn"] = "Created on",
            ["Admin.Customers.ActivityLog.Fields.CreatedOnFrom"] = "Created from",
            ["Admin.Customers.ActivityLog.Fields.CreatedOnTo"] = "Created to"
        });
    }
}
