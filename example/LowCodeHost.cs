/*
 * Builds the module's application from an in-memory configuration holding the given connection
 * string, initializes it, and creates the metadata tables before returning it. The caller owns the
 * returned application and disposes it.
 */
using IxvoLio.Abp.LowCode;
using IxvoLio.Abp.LowCode.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;

/// <summary>
/// The host's part: the application of AbpLowCodeSqlSugarCoreModule on a SQLite database, with the
/// metadata schema created.
/// </summary>
public static class LowCodeHost
{
    public static async Task<IAbpApplicationWithInternalServiceProvider> StartAsync(string connectionString)
    {
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["ConnectionStrings:Default"] = connectionString,
                ["Abp:Telemetry:IsEnabled"] = "false",
            })
            .Build();
        // ReplaceConfiguration must come before the modules configure services, because
        // LowCodeEntityFrameworkCoreModule reads ConnectionStrings:Default from the configuration
        // during ConfigureServices.
        var application = await AbpApplicationFactory.CreateAsync<AbpLowCodeSqlSugarCoreModule>(options => options.Services.ReplaceConfiguration(configuration));
        await application.InitializeAsync();
        using var scope = application.ServiceProvider.CreateScope();
        // This runs after InitializeAsync, so the context is registered, and inside a scope that
        // disposes the context. EnsureCreated adds the schema only when it is absent.
        scope.ServiceProvider.GetRequiredService<LowCodeDbContext>().Database.EnsureCreated();
        return application;
    }
}
