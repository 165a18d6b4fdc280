/*
 * Registers one SqlSugar client, shared as a singleton, on the Default connection string.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SqlSugar;
using Volo.Abp.Modularity;

namespace IxvoLio.Abp.SqlSugarCore
{
    /// <summary>
    /// Registers the SqlSugar client on the database of ConnectionStrings:Default.
    /// </summary>
    public class AbpSqlSugarCodeModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            // Like the EF Core module, this reads the connection string once, while services are
            // configured.
            var connectionString = context.Services.GetConfiguration().GetConnectionString("Default");
            context.Services.AddSingleton<ISqlSugarClient>(new SqlSugarClient(connectionString));
        }
    }
}
