using System.Collections.Generic;
using System.Linq;
using IxvoLio.Abp.LowCode.Core;
using IxvoLio.Abp.LowCode.Entities;

namespace IxvoLio.Abp.LowCode.Extensions
{
    public static class FieldExtension
    {
        /// <summary>
        /// The fields, and the system fields when extendFields is true, keyed by the upper-cased Code.
        /// </summary>
        public static Dictionary<string, Field> ToDictionary(this List<Field> fields, bool extendFields)
        {
            var all = extendFields ? fields.Concat(LowCodeConsts.ExtendFields) : fields;
            return all.ToDictionary(x => x.Code.ToUpper());
        }

        /// <summary>
        /// Gives each query field, in the groups and their nested groups, the CsType of the field
        /// whose Code its Name matches, ignoring case.
        /// </summary>
        public static void Format(this List<QueryGroup> groups, List<Field> fields, IEnumerable<FieldTypeProvider> providers)
        {
            foreach (var group in groups)
            {
                foreach (var queryField in group.Fields)
                {
                    var field = fields.FirstOrDefault(x => x.Code.ToUpper() == queryField.Name?.ToUpper());
                    var provider = providers.FirstOrDefault(x => x.Id == field?.FieldType);
                    if (provider != null) queryField.CsType = provider.CsType;
                }
                group.Groups.Format(fields, providers);
            }
        }
    }
}
