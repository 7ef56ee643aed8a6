/*
 * Checks that TPTcpPdu serializes with Json.NET to the lowercase keys action and data, in that
 * order, and that the same keys fill both fields when read back.
 */
using Newtonsoft.Json;
using Xunit;

namespace LibCommClient.Tests
{
    public class TPTcpPduTests
    {
        [Fact]
        public void JsonUsesTheLowercaseKeysBothWays()
        {
            TPTcpPdu pdu = new TPTcpPdu { action = "login", data = "010011000111" };
            Assert.Equal("{\"action\":\"login\",\"data\":\"010011000111\"}", JsonConvert.SerializeObject(pdu));

            TPTcpPdu back = JsonConvert.DeserializeObject<TPTcpPdu>("{\"action\":\"voice\",\"data\":\"abc\"}");
            Assert.Equal("voice", back.action);
            Assert.Equal("abc", back.data);
        }
    }
}
