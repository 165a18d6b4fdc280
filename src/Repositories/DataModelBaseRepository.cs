using Volo.Abp.DependencyInjection;

namespace IxvoLio.Abp.LowCode.Repositories
{
    /// <summary>
    /// Base of the data model repositories, registered by ABP as transient services.
    /// </summary>
    public abstract class DataModelBaseRepository : ITransientDependency
    {
    }
}
