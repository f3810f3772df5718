/*
 * Holds a source byte, data bytes, error text and two status fields; the constructor presets
 * Status to 32000 and MivotoStatus to DataBAD until a caller overwrites them.
 */
namespace MIVOTO.Core
{
    public class DataManagerResponse
    {
        public DataManagerResponse()
        {
            this.Status = 32000;
            this.MivotoStatus = MIVOTOStatusType.DataBAD;
        }
        public string ErrorInformation { get; set; }
        public byte Source { get; set; }
        public byte[] Data { get; set; }
        public ushort Status { get; set; }
        public MIVOTOStatusType MivotoStatus { get; set; }
    }
}
