/*
 * A query made of condition groups, sort orders, and the names of the fields to return.
 */
using System.Collections.Generic;

namespace IxvoLio.Abp.LowCode
{
    public class Filter
    {
        public List<QueryGroup> Query { get; set; }

        public List<FieldOrder> Orders { get; set; } = new List<FieldOrder>();

        public IEnumerable<string> Fields { get; set; }
    }
}
