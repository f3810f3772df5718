namespace MIVOTO.Core.Data.Calibrate
{
    /// <summary>
    /// One record of an S-record file: its type and its data bytes.
    /// </summary>
    public class SRecordLine
    {
        public SRecordType RecordType { get; set; }

        public byte[] Data { get; set; }
    }
}
