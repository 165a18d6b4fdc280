/*
 * Gives a FieldType's int value, the form stored in Field.FieldType and FieldTypeProvider.Id.
 */
using IxvoLio.Abp.LowCode.Enums;

namespace IxvoLio.Abp.Extenssions
{
    public static class FieldTypeExtenssion
    {
        public static int ToInt(this FieldType fieldType)
        {
            return (int)fieldType;
        }
    }
}
