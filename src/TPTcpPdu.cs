/*
 * Plain data holder pairing an action string with a data string.
 */
namespace LibCommClient
{
    public class TPTcpPdu
    {
        public string action { get; set; }
        public string data { get; set; }
    }
}
