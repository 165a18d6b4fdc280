/*
 * The conjunction that joins a query field or group to the others.
 */
namespace IxvoLio.Abp.LowCode.Enums
{
    public enum Conjunction
    {
        And,
        Or
    }
}
