/*
 * Pairs a field type's numeric id with the CLR type that imported cell values are converted to.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using IxvoLio.Abp.Extenssions;
using IxvoLio.Abp.LowCode.Enums;

namespace IxvoLio.Abp.LowCode.Core
{
    public class FieldTypeProvider
    {
        public FieldTypeProvider(FieldType fieldType, Type csType)
        {
            // Id is the enum's int value, so it compares directly with Field.FieldType.
            Id = fieldType.ToInt();
            CsType = csType;
        }

        public int Id { get; }

        public Type CsType { get; }

        /// <summary>
        /// Turns an imported cell into CsType. A blank cell or DBNull gives null.
        /// </summary>
        public Task<object> ParserAsync(object value, Dictionary<string, string> providers)
        {
            if (value == null || value == DBNull.Value || value.ToString().IsNullOrWhiteSpace()) return Task.FromResult<object>(null);
            // Conversion uses the invariant culture, so "9.5" becomes 9.5m for Number under any
            // machine culture. A value that cannot convert throws.
            return Task.FromResult(Convert.ChangeType(value, CsType, CultureInfo.InvariantCulture));
        }
    }
}
