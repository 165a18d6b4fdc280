// Stand-in for ABP's domain module: loading it registers the clock, Guid generator and current user
// of this stand-in by ABP's conventions.
using Volo.Abp.Modularity;

namespace Volo.Abp.Domain
{
    public class AbpDddDomainModule : AbpModule
    {
    }
}
