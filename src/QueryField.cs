/*
 * One condition on the field named by Name. FieldExtension.Format sets CsType from the matching
 * field's provider, comparing names case-insensitively.
 */
using System;
using IxvoLio.Abp.LowCode.Enums;

namespace IxvoLio.Abp.LowCode
{
    public class QueryField
    {
        public Conjunction Conjunction { get; set; }

        public string Name { get; set; }

        public Operation Operation { get; set; }

        public Type CsType { get; set; }

        public string Value { get; set; }
    }
}
