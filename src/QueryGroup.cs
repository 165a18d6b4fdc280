/*
 * Conditions and nested groups joined by Conjunction. FieldExtension.Format walks the nesting
 * recursively to type each query field.
 */
using System.Collections.Generic;
using IxvoLio.Abp.LowCode.Enums;

namespace IxvoLio.Abp.LowCode
{
    public class QueryGroup
    {
        public Conjunction Conjunction { get; set; }

        public List<QueryField> Fields { get; set; } = new List<QueryField>();

        public List<QueryGroup> Groups { get; set; } = new List<QueryGroup>();
    }
}
