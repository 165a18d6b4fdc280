/*
 * One rule on a field: its kind, expression, error tips and sort index. Calculate expressions name
 * fields through ${…}.
 */
using IxvoLio.Abp.LowCode.Enums;

namespace IxvoLio.Abp.LowCode.Entities
{
    public class DataRule
    {
        public DataRuleType DataRuleType { get; set; }

        public string Expression { get; set; }

        public string ErrorTips { get; set; }

        public int SortIndex { get; set; }
    }
}
