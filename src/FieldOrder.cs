/*
 * Sorts results by the named field. Order may be left null.
 */
using IxvoLio.Abp.LowCode.Enums;

namespace IxvoLio.Abp.LowCode
{
    public class FieldOrder
    {
        public string Name { get; set; }

        public OrderType? Order { get; set; }
    }
}
