using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using IxvoLio.Abp.LowCode.Entities;
using IxvoLio.Abp.LowCode.Enums;
using Volo.Abp.DependencyInjection;

namespace IxvoLio.Abp.LowCode.Core
{
    public class TableManager : ITransientDependency
    {
        /// <summary>
        /// The fields that have a Calculate rule, each after the calculated fields that its
        /// expressions name through ${…}. A cycle is broken at the first field left.
        /// </summary>
        public List<Field> SortFieldsByCalculate(List<Field> fields)
        {
            var pending = fields.Where(f => f.DataRules.Any(r => r.DataRuleType == DataRuleType.Calculate)).ToList();
            var sorted = new List<Field>();
            while (pending.Count > 0)
            {
                var next = pending.FirstOrDefault(f => !pending.Any(other => other != f && Parameters(f).Contains(other.Code.ToUpper()))) ?? pending[0];
                sorted.Add(next);
                pending.Remove(next);
            }
            return sorted;
        }

        private static IEnumerable<string> Parameters(Field field)
        {
            return field.DataRules
                .Where(r => r.DataRuleType == DataRuleType.Calculate && r.Expression != null)
                .SelectMany(r => Regex.Matches(r.Expression, LowCodeConsts.DataRuleParameterPattern))
                .Select(m => m.Value.Replace("${", "").Replace("}", "").ToUpper());
        }
    }
}
