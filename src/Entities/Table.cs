/*
 * A user-defined table. Its upper-cased Code names the physical table built from its Fields.
 */
using System;
using System.Collections.Generic;

namespace IxvoLio.Abp.LowCode.Entities
{
    public class Table
    {
        public Guid Id { get; set; }

        public string Code { get; set; }

        public List<Field> Fields { get; set; } = new List<Field>();
    }
}
