/*
 * Registers LowCodeDbContext with EF Core's SQLite provider.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Domain;
using Volo.Abp.Modularity;

namespace IxvoLio.Abp.LowCode.EntityFrameworkCore
{
    /// <summary>
    /// Keeps the metadata in LowCodeDbContext on the SQLite database of ConnectionStrings:Default.
    /// </summary>
    [DependsOn(typeof(AbpDddDomainModule))]
    public class LowCodeEntityFrameworkCoreModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            // The connection string is read once, while services are configured, so it must
            // already be in configuration when the application is created, as LowCodeHost
            // arranges.
            var connectionString = context.Services.GetConfiguration().GetConnectionString("Default");
            context.Services.AddDbContext<LowCodeDbContext>(options => options.UseSqlite(connectionString));
        }
    }
}
