/*
 * Metadata of one field of a user-defined table. FieldType holds a FieldType enum value as an int.
 * The upper-cased Code keys the field in FieldExtension.ToDictionary. DataRules are owned by the
 * field and stored with it.
 */
using System;
using System.Collections.Generic;

namespace IxvoLio.Abp.LowCode.Entities
{
    public class Field
    {
        public Guid Id { get; set; }

        public Guid TableId { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public int FieldType { get; set; }

        public bool IsPrimary { get; set; }

        public int? Size { get; set; }

        public int? Scale { get; set; }

        public string DefaultValue { get; set; }

        public bool Published { get; set; }

        public bool Virtually { get; set; }

        public string ProviderName { get; set; }

        public string ProviderKey { get; set; }

        public List<DataRule> DataRules { get; set; } = new List<DataRule>();
    }
}
