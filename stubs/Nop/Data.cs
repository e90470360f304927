// Stand-in for the host platform's data layer (Nop.Data): repositories over linq2db on SQLite,
// schema through FluentMigrator, table names through INameCompatibility.
using System.Data;
using System.Reflection;
using FluentMigrator;
using FluentMigrator.Builders.Create;
using FluentMigrator.Builders.Create.Table;
using FluentMigrator.Runner;
using LinqToDB;
using LinqToDB.Mapping;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Events;
using Nop.Data.Mapping;
using Nop.Data.Mapping.Builders;

namespace Nop.Data
{
    public interface IRepository<TEntity> where TEntity : BaseEntity
    {
        IQueryable<TEntity> Table { get; }
        Task<TEntity> GetByIdAsync(int? id);
        Task InsertAsync(TEntity entity, bool publishEvent = true);
        Task InsertAsync(IList<TEntity> entities, bool publishEvent = true);
        Task UpdateAsync(TEntity entity, bool publishEvent = true);
        Task UpdateAsync(IList<TEntity> entities, bool publishEvent = true);
        Task DeleteAsync(TEntity entity, bool publishEvent = true);
        Task DeleteAsync(IList<TEntity> entities, bool publishEvent = true);
        Task TruncateAsync(bool resetIdentity = false);
    }

    public class EntityRepository<TEntity> : IRepository<TEntity> where TEntity : BaseEntity
    {
        private readonly IEventPublisher _eventPublisher;
        private readonly INopDataProvider _dataProvider;
        protected readonly IStaticCacheManager _staticCacheManager;

        /// <summary>
        /// The short-term cache manager and app settings are taken but not kept, and the static
        /// cache manager is kept but never read here, so no read is cached; the platform's
        /// repository can cache reads through these.
        /// </summary>
        public EntityRepository(IEventPublisher eventPublisher, INopDataProvider dataProvider,
            IShortTermCacheManager shortTermCacheManager, IStaticCacheManager staticCacheManager, AppSettings appSettings)
        {
            _eventPublisher = eventPublisher;
            _dataProvider = dataProvider;
            _staticCacheManager = staticCacheManager;
        }

        public IQueryable<TEntity> Table => _dataProvider.GetTable<TEntity>();

        public virtual async Task<TEntity> GetByIdAsync(int? id) =>
            id == null ? null : await Table.Where(e => e.Id == id).FirstOrDefaultAsync();

        //both overloads go through this, not through the overrides of a derived repository
        private async Task ChangeAsync(IEnumerable<TEntity> entities, Func<TEntity, Task> change, Func<TEntity, Task> publish)
        {
            // Each entity is written and then, if asked, its event is published before the next
            // entity, with no transaction: if the third of five inserts fails, the first two rows
            // stay and their events have already gone out. The platform's list overloads write the
            // whole list in one transaction and publish the events only after it commits.
            foreach (var entity in entities)
            {
                await change(entity);
                if (publish != null)
                    await publish(entity);
            }
        }

        private Task InsertCoreAsync(IEnumerable<TEntity> entities, bool publishEvent) => ChangeAsync(entities, _dataProvider.InsertEntityAsync,
            publishEvent ? e => _eventPublisher.PublishAsync(new EntityInsertedEvent<TEntity>(e)) : null);

        private Task UpdateCoreAsync(IEnumerable<TEntity> entities, bool publishEvent) => ChangeAsync(entities, _dataProvider.UpdateEntityAsync,
            publishEvent ? e => _eventPublisher.PublishAsync(new EntityUpdatedEvent<TEntity>(e)) : null);

        private Task DeleteCoreAsync(IEnumerable<TEntity> entities, bool publishEvent) => ChangeAsync(entities, _dataProvider.DeleteEntityAsync,
            publishEvent ? e => _eventPublisher.PublishAsync(new EntityDeletedEvent<TEntity>(e)) : null);

        /// <summary>
        /// A null entity or list is not checked here and fails later, inside the loop or the data
        /// provider; the platform's repository throws ArgumentNullException first.
        /// </summary>
        public virtual Task InsertAsync(TEntity entity, bool publishEvent = true) => InsertCoreAsync([entity], publishEvent);
        public virtual Task InsertAsync(IList<TEntity> entities, bool publishEvent = true) => InsertCoreAsync(entities, publishEvent);
        public virtual Task UpdateAsync(TEntity entity, bool publishEvent = true) => UpdateCoreAsync([entity], publishEvent);
        public virtual Task UpdateAsync(IList<TEntity> entities, bool publishEvent = true) => UpdateCoreAsync(entities, publishEvent);
        /// <summary>
        /// Delete always removes the row; the platform's repository instead sets Deleted and
        /// updates the row for an entity that implements ISoftDeletedEntity.
        /// </summary>
        public virtual Task DeleteAsync(TEntity entity, bool publishEvent = true) => DeleteCoreAsync([entity], publishEvent);
        public virtual Task DeleteAsync(IList<TEntity> entities, bool publishEvent = true) => DeleteCoreAsync(entities, publishEvent);

        public virtual Task TruncateAsync(bool resetIdentity = false) => _dataProvider.TruncateAsync<TEntity>(resetIdentity);
    }

    public interface INopDataProvider
    {
        IQueryable<TEntity> GetTable<TEntity>() where TEntity : BaseEntity;
        Task InsertEntityAsync<TEntity>(TEntity entity) where TEntity : BaseEntity;
        Task UpdateEntityAsync<TEntity>(TEntity entity) where TEntity : BaseEntity;
        Task DeleteEntityAsync<TEntity>(TEntity entity) where TEntity : BaseEntity;
        Task TruncateAsync<TEntity>(bool resetIdentity) where TEntity : BaseEntity;
    }

    /// <summary>SQLite through linq2db; each entity maps to the table that name compatibility gives it.</summary>
    public class SqliteNopDataProvider(string connectionString) : INopDataProvider
    {
        private static readonly MappingSchema _mappingSchema = new();
        private static readonly HashSet<Type> _mappedTypes = [];

        public string ConnectionString => connectionString;

        public static string CreateConnectionString(string path) =>
            new Microsoft.Data.Sqlite.SqliteConnectionStringBuilder { DataSource = path, ForeignKeys = true }.ToString();

        private DataContext CreateContext<TEntity>()
        {
            lock (_mappedTypes)
            {
                if (_mappedTypes.Add(typeof(TEntity)))
                {
                    var builder = new FluentMappingBuilder(_mappingSchema);
                    builder.HasAttribute(typeof(TEntity), new TableAttribute(NameCompatibilityManager.GetTableName(typeof(TEntity))) { IsColumnAttributeRequired = false });
                    foreach (var property in typeof(TEntity).GetProperties())
                        builder.HasAttribute(property, new ColumnAttribute
                        {
                            IsColumn = NameCompatibilityManager.IsColumn(property),
                            IsPrimaryKey = property.Name == nameof(BaseEntity.Id),
                            IsIdentity = property.Name == nameof(BaseEntity.Id)
                        });
                    builder.Build();
                }
            }

            return new DataContext(new DataOptions().UseSQLite(connectionString, LinqToDB.DataProvider.SQLite.SQLiteProvider.Microsoft).UseMappingSchema(_mappingSchema));
        }

        public IQueryable<TEntity> GetTable<TEntity>() where TEntity : BaseEntity => CreateContext<TEntity>().GetTable<TEntity>();

        public async Task InsertEntityAsync<TEntity>(TEntity entity) where TEntity : BaseEntity
        {
            using var context = CreateContext<TEntity>();
            entity.Id = await context.InsertWithInt32IdentityAsync(entity);
        }

        public async Task UpdateEntityAsync<TEntity>(TEntity entity) where TEntity : BaseEntity
        {
            using var context = CreateContext<TEntity>();
            await context.UpdateAsync(entity);
        }

        public async Task DeleteEntityAsync<TEntity>(TEntity entity) where TEntity : BaseEntity
        {
            using var context = CreateContext<TEntity>();
            await context.DeleteAsync(entity);
        }

        public async Task TruncateAsync<TEntity>(bool resetIdentity) where TEntity : BaseEntity
        {
            using var context = CreateContext<TEntity>();
            await context.GetTable<TEntity>().TruncateAsync(resetIdentity);
        }
    }

    /// <summary>Async LINQ over IQueryable.</summary>
    public static class AsyncIQueryableExtensions
    {
        public static Task<List<TSource>> ToListAsync<TSource>(this IQueryable<TSource> source) =>
            LinqToDB.Async.AsyncExtensions.ToListAsync(source);

        public static Task<TSource> FirstOrDefaultAsync<TSource>(this IQueryable<TSource> source) =>
            LinqToDB.Async.AsyncExtensions.FirstOrDefaultAsync(source);

        public static Task<int> CountAsync<TSource>(this IQueryable<TSource> source) =>
            LinqToDB.Async.AsyncExtensions.CountAsync(source);

        public static async Task<IPagedList<TSource>> ToPagedListAsync<TSource>(this IQueryable<TSource> source, int pageIndex, int pageSize)
        {
            var count = await source.CountAsync();
            var items = await source.Skip(Math.Max(pageIndex, 0) * pageSize).Take(pageSize).ToListAsync();
            return new PagedList<TSource>(items, pageIndex, pageSize, count);
        }
    }
}

namespace Nop.Data.Mapping
{
    public interface INameCompatibility
    {
        Dictionary<Type, string> TableNames { get; }
        Dictionary<(Type, string), string> ColumnName { get; }
    }

    /// <summary>Table names from the INameCompatibility classes of the loaded assemblies; columns are the mappable properties.</summary>
    public static class NameCompatibilityManager
    {
        private static readonly Type[] _mappableTypes =
            [typeof(int), typeof(long), typeof(bool), typeof(string), typeof(decimal), typeof(double), typeof(DateTime), typeof(Guid)];

        public static IEnumerable<Type> FindTypes(Type assignableTo) => AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => a.GetName().Name == "Nop" || a.GetReferencedAssemblies().Any(r => r.Name == "Nop"))
            .SelectMany(a => a.GetTypes()).Where(t => t.IsClass && !t.IsAbstract && assignableTo.IsAssignableFrom(t));

        public static string GetTableName(Type type) => FindTypes(typeof(INameCompatibility))
            .Select(t => ((INameCompatibility)Activator.CreateInstance(t)).TableNames)
            .Where(names => names.ContainsKey(type)).Select(names => names[type]).FirstOrDefault() ?? type.Name;

        /// <summary>
        /// The ColumnName entries of INameCompatibility are never read in this stub, so each column
        /// keeps its property's name; the platform's manager renames columns through them.
        /// </summary>
        public static bool IsColumn(PropertyInfo property) => property.CanWrite && property.GetSetMethod() != null
            && _mappableTypes.Contains(Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
    }
}

namespace Nop.Data.Mapping.Builders
{
    public interface IEntityBuilder
    {
        void MapEntity(CreateTableExpressionBuilder table);
    }

    public abstract class NopEntityBuilder<TEntity> : IEntityBuilder where TEntity : BaseEntity
    {
        public abstract void MapEntity(CreateTableExpressionBuilder table);
    }
}

namespace Nop.Data.Extensions
{
    public static class FluentMigratorExtensions
    {
        /// <summary>Creates the entity's table: its builder's columns first, then each remaining column, Id as identity key.</summary>
        public static void TableFor<TEntity>(this ICreateExpressionRoot expressionRoot) where TEntity : BaseEntity
        {
            var table = (CreateTableExpressionBuilder)expressionRoot.Table(NameCompatibilityManager.GetTableName(typeof(TEntity)));
            var builder = NameCompatibilityManager.FindTypes(typeof(NopEntityBuilder<TEntity>)).FirstOrDefault();
            if (builder != null)
                ((IEntityBuilder)Activator.CreateInstance(builder)).MapEntity(table);

            foreach (var property in typeof(TEntity).GetProperties().Where(NameCompatibilityManager.IsColumn)
                .Where(p => !table.Expression.Columns.Any(c => c.Name == p.Name)))
            {
                if (property.Name == nameof(BaseEntity.Id))
                {
                    table.WithColumn(property.Name).AsInt32().PrimaryKey().Identity();
                    continue;
                }

                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                var column = table.WithColumn(property.Name);
                var typed = type == typeof(int) ? column.AsInt32()
                    : type == typeof(long) ? column.AsInt64()
                    : type == typeof(bool) ? column.AsBoolean()
                    : type == typeof(decimal) ? column.AsDecimal(18, 4)
                    : type == typeof(double) ? column.AsDouble()
                    : type == typeof(DateTime) ? column.AsDateTime2()
                    : type == typeof(Guid) ? column.AsGuid()
                    : column.AsString(int.MaxValue);
                if (type == typeof(string) || Nullable.GetUnderlyingType(property.PropertyType) != null)
                    typed.Nullable();
                else
                    typed.NotNullable();
            }
        }

        public static ICreateTableColumnOptionOrWithColumnSyntax ForeignKey<TPrimary>(this ICreateTableColumnOptionOrWithColumnSyntax column,
            string primaryTableName = null, string primaryColumnName = null, Rule onDelete = Rule.Cascade) where TPrimary : BaseEntity =>
            column.Indexed().ForeignKey(primaryTableName ?? NameCompatibilityManager.GetTableName(typeof(TPrimary)),
                primaryColumnName ?? nameof(BaseEntity.Id)).OnDelete(onDelete);
    }
}

namespace Nop.Data.Migrations
{
    public enum MigrationProcessType
    {
        NoMatter,
        Installation
    }

    public class NopMigrationAttribute : MigrationAttribute
    {
        public NopMigrationAttribute(string dateTime, string description, MigrationProcessType targetMigrationProcess = MigrationProcessType.NoMatter)
            : base(DateTime.ParseExact(dateTime, ["yyyy/MM/dd HH:mm:ss:fffffff", "yyyy/MM/dd HH:mm:ss"], null).Ticks, description)
        {
            TargetMigrationProcess = targetMigrationProcess;
        }

        public MigrationProcessType TargetMigrationProcess { get; }
    }

    /// <summary>Runs a migration up or down through FluentMigrator's runner on SQLite.</summary>
    public static class MigrationManager
    {
        public static void Run(string connectionString, IMigration migration, bool up)
        {
            using var services = new ServiceCollection().AddFluentMigratorCore()
                .ConfigureRunner(runner => runner.AddSQLite().WithGlobalConnectionString(connectionString))
                .BuildServiceProvider(false);
            var migrationRunner = services.GetRequiredService<IMigrationRunner>();
            if (up)
                migrationRunner.Up(migration);
            else
                migrationRunner.Down(migration);
        }
    }
}
