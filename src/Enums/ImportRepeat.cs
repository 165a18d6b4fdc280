/*
 * Option for repeated rows in merges and imports. Cover is their default.
 */
namespace IxvoLio.Abp.LowCode.Enums
{
    public enum ImportRepeat
    {
        Cover,
        UnCover
    }
}
