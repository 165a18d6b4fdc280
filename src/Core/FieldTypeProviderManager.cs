/*
 * Holds the one list of field type providers, shared as a singleton, which FieldExtension.Format
 * searches by Id.
 */
using System;
using System.Collections.Generic;
using IxvoLio.Abp.LowCode.Enums;
using Volo.Abp.DependencyInjection;

namespace IxvoLio.Abp.LowCode.Core
{
    /// <summary>
    /// One provider per FieldType.
    /// </summary>
    public class FieldTypeProviderManager : IFieldTypeProviderManager, ISingletonDependency
    {
        /// <summary>
        /// Each FieldType has one entry. A Field whose FieldType matches no Id gets no CsType in
        /// FieldExtension.Format.
        /// </summary>
        public IReadOnlyList<FieldTypeProvider> Providers { get; } = new List<FieldTypeProvider>
        {
            new FieldTypeProvider(FieldType.String, typeof(string)),
            new FieldTypeProvider(FieldType.Text, typeof(string)),
            new FieldTypeProvider(FieldType.Number, typeof(decimal)),
            new FieldTypeProvider(FieldType.Boolean, typeof(bool)),
            new FieldTypeProvider(FieldType.Date, typeof(DateTime)),
        };
    }
}
