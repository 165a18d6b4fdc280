// Stand-in for ABP's Volo.Abp.Guids generator, which is not served here.
using System;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Guids
{
    public interface IGuidGenerator
    {
        Guid Create();
    }

    public class GuidGenerator : IGuidGenerator, ITransientDependency
    {
        public Guid Create() => Guid.NewGuid();
    }
}
