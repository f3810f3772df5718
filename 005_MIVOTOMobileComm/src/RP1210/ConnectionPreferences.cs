namespace MIVOTO.Mobile.Comm.RP1210
{
    /// <summary>
    /// The user's bus settings, as text: baud rate in kbit/s and CAN channel.
    /// </summary>
    public class ConnectionPreferences
    {
        public string BaudRate { get; set; }
        public string Channel { get; set; }
    }
}
