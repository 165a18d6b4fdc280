/*
 * Kind of a data rule. TableManager orders fields by their Calculate rules.
 */
namespace IxvoLio.Abp.LowCode.Enums
{
    public enum DataRuleType
    {
        Required,
        Validate,
        Calculate
    }
}
