/*
 * Comparison that a QueryField applies between its named field and its Value.
 */
namespace IxvoLio.Abp.LowCode.Enums
{
    public enum Operation
    {
        Equals,
        NotEqual,
        LessThan,
        GreaterThan,
        LessThanOrEqual,
        GreaterThanOrEqual,
        Contains,
        NotContains,
        In,
        NotIn,
        IsNull,
        IsNotNull
    }
}
