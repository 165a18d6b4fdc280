/*
 * Sort direction of a FieldOrder: ascending or descending.
 */
namespace IxvoLio.Abp.LowCode.Enums
{
    public enum OrderType
    {
        Asc,
        Desc
    }
}
