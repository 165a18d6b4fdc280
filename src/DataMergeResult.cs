/*
 * Outcome of merging one row: a status, a data string and a message.
 */
using IxvoLio.Abp.LowCode.Enums;

namespace IxvoLio.Abp.LowCode
{
    public class DataMergeResult
    {
        public DataMergeStatus Status { get; set; }

        public string Data { get; set; }

        public string Message { get; set; }
    }
}
