/*
 * Exposes the field type providers, found by FieldType id.
 */
using System.Collections.Generic;

namespace IxvoLio.Abp.LowCode.Core
{
    public interface IFieldTypeProviderManager
    {
        IReadOnlyList<FieldTypeProvider> Providers { get; }
    }
}
