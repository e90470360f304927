/*
 * Runs the shop app in memory for the tests, with a per-host data folder holding its SQLite
 * database and plugins.json, and lets tests resolve services, change plugin settings and query the
 * database file with raw SQL. Start builds the factory, HTTP client and one long-lived service
 * scope, then waits for the due scheduled tasks. Restart disposes these and starts again on the
 * same folder. Because the engine context is static, tests run one at a time and each service or
 * client access points it back at this host.
 */
using MelveVo.Plugin.Misc.HistoryofChanges;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace HistoryofChanges.Tests;

/// <summary>Starts the host app with its own App_Data, as the README's start command does.</summary>
public class TestHost : IDisposable
{
    /// <summary>
    /// Extra configuration keys passed by the protected constructor and applied on every start,
    /// including restarts.
    /// </summary>
    private readonly (string Key, string Value)[] _settings;
    private WebApplicationFactory<Program> _factory;
    private IServiceScope _scope;

    public TestHost() : this([])
    {
    }

    protected TestHost(params (string Key, string Value)[] settings)
    {
        _settings = settings;
        Start();
    }

    /// <summary>
    /// The initializer runs before the constructor body, so Start already sees this host's unique
    /// folder.
    /// </summary>
    public string DataPath { get; } = Path.Combine(Path.GetTempPath(), "historyofchanges-tests", Guid.NewGuid().ToString("N"));

    private HttpClient _client;

    //a host started later in the same test class took over the engine context
    public HttpClient Client
    {
        get
        {
            EngineContext.Current.Initialize(_factory.Services);
            return _client;
        }
    }

    public T Get<T>() where T : notnull
    {
        EngineContext.Current.Initialize(_factory.Services);
        // Services come from the one scope opened at start, so scoped services are shared across
        // calls until a restart.
        return _scope.ServiceProvider.GetRequiredService<T>();
    }

    private void Start()
    {
        _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder =>
        {
            builder.UseSetting("Nop:DataPath", DataPath);
            foreach (var (key, value) in _settings)
                builder.UseSetting(key, value);
        });
        // Redirects are not followed, so tests see the status code that was actually returned.
        _client = _factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        _scope = _factory.Services.CreateScope();

        //the tasks that are due at start run first
        for (var i = 0; i < 150 && Scalar("SELECT COUNT(*) FROM ScheduleTask WHERE Enabled = 1 AND LastEndUtc IS NULL") > 0; i++)
            Thread.Sleep(100);
    }

    public void Restart()
    {
        // The scope is disposed before the factory that owns its provider.
        _scope.Dispose();
        _factory.Dispose();
        Start();
    }

    public async Task ChangeSettingsAsync(Action<HistoryofChangesSettings> change)
    {
        var settingService = Get<ISettingService>();
        // Loads the current values, applies the change and saves the whole settings object back.
        var settings = await settingService.LoadSettingAsync<HistoryofChangesSettings>();
        change(settings);
        await settingService.SaveSettingAsync(settings);
    }

    private SqliteConnection Open(string sql, object[] values, out SqliteCommand command)
    {
        // Pooling is off so each connection really closes the file, which Dispose needs in order
        // to delete the folder.
        var connection = new SqliteConnection($"Data Source={Path.Combine(DataPath, "nop.db")};Pooling=False");
        connection.Open();
        command = connection.CreateCommand();
        command.CommandText = sql;
        for (var i = 0; i < values.Length; i++)
            command.Parameters.AddWithValue($"@p{i}", values[i] ?? DBNull.Value);
        return connection;
    }

    public long Scalar(string sql, params object[] values)
    {
        using var connection = Open(sql, values, out var command);
        // A query that returns no row counts as 0.
        return Convert.ToInt64(command.ExecuteScalar() ?? 0L);
    }

    public string Text(string sql, params object[] values)
    {
        using var connection = Open(sql, values, out var command);
        // An empty result, whether no row or a NULL value, comes back as an empty string.
        return Convert.ToString(command.ExecuteScalar());
    }

    public List<string> Rows(string sql, params object[] values)
    {
        using var connection = Open(sql, values, out var command);
        using var reader = command.ExecuteReader();
        var rows = new List<string>();
        while (reader.Read())
            rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i)))));
        return rows;
    }

    public void Execute(string sql, params object[] values)
    {
        using var connection = Open(sql, values, out var command);
        command.ExecuteNonQuery();
    }

    public void Dispose()
    {
        _scope.Dispose();
        _factory.Dispose();
        GC.SuppressFinalize(this);
        // A folder that cannot be removed is left behind instead of failing the test.
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }
}
