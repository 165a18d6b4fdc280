/*
 * Declares an ABP module that adds no services itself but pulls in the SqlSugar and low-code
 * Entity Framework Core modules as dependencies.
 */
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Modularity;
using IxvoLio.Abp.LowCode.EntityFrameworkCore;
using IxvoLio.Abp.SqlSugarCore;

namespace IxvoLio.Abp.LowCode
{
    [DependsOn(typeof(AbpSqlSugarCodeModule),
        typeof(LowCodeEntityFrameworkCoreModule)
        )]
    public class AbpLowCodeSqlSugarCoreModule : AbpModule
    {
        public AbpLowCodeSqlSugarCoreModule()
        {
           
        }
    }
}
