/*
 * Status of one merged row, reported in a DataMergeResult.
 */
namespace IxvoLio.Abp.LowCode.Enums
{
    public enum DataMergeStatus
    {
        Add,
        Cover,
        Exist,
        Faild
    }
}
