/*
 * Tests UdpConnnection against a plain UdpClient on loopback that plays the server. Each test
 * learns the client's endpoint from the first datagram it receives, which is the login ID, because
 * the peer cannot reply before then. The tests cover delivery to the callback, restarting after
 * Stop, send truncation and failure to resolve the host.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace LibCommClient.Tests
{
    public class UdpConnnectionTests
    {
        // 服务端一侧：绑定 127.0.0.1 的随机端口，接收超时使测试不会挂起
        private static UdpClient NewPeer()
        {
            UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            peer.Client.ReceiveTimeout = 5000;
            return peer;
        }

        /// <summary>
        /// NewPeer binds to port 0 so the OS picks a free port, and the real port is read back from
        /// the bound socket.
        /// </summary>
        private static int PortOf(UdpClient peer)
        {
            return ((IPEndPoint)peer.Client.LocalEndPoint).Port;
        }

        [Fact]
        public void LogsInAndHandsEachDatagramToTheCallback()
        {
            using (UdpClient peer = NewPeer())
            {
                BlockingCollection<byte[]> received = new BlockingCollection<byte[]>();
                UdpConnnection conn = new UdpConnnection("127.0.0.1", PortOf(peer), data => { received.Add(data); return 0; });
                Assert.Equal(0, conn.Start());

                IPEndPoint client = null;
                // Start sends the ID as its first datagram, and that datagram's source endpoint is
                // where replies must go.
                Assert.Equal("010011000111", Encoding.ASCII.GetString(peer.Receive(ref client)));
                peer.Send(new byte[0], 0, client); // 空数据报不结束接收
                peer.Send(new byte[] { 1, 2, 3 }, 3, client);
                peer.Send(new byte[] { 4, 5 }, 2, client);

                byte[] first, second;
                // Because first must equal {1,2,3}, the empty datagram sent earlier is not handed
                // to the callback.
                Assert.True(received.TryTake(out first, 5000));
                Assert.True(received.TryTake(out second, 5000));
                Assert.Equal(new byte[] { 1, 2, 3 }, first);
                Assert.Equal(new byte[] { 4, 5 }, second);

                conn.Stop();
                Assert.True(conn.IsClosed());

                // Stop 之后可以再次 Start 并继续接收
                Assert.Equal(0, conn.Start());
                // The restarted connection sends a datagram first, which is discarded here; its
                // source endpoint is used for the reply.
                peer.Receive(ref client);
                peer.Send(new byte[] { 6 }, 1, client);
                Assert.True(received.TryTake(out first, 5000));
                Assert.Equal(new byte[] { 6 }, first);
                conn.Stop();
            }
        }

        [Fact]
        public void SendDataCutsToThePacketLimitAndSkipsEmptyData()
        {
            using (UdpClient peer = NewPeer())
            {
                UdpConnnection conn = new UdpConnnection("127.0.0.1", PortOf(peer), data => 0);
                Assert.Equal(0, conn.Start());
                IPEndPoint client = null;
                peer.Receive(ref client); // 登录ID

                Assert.Equal(5, conn.SendData(Encoding.ASCII.GetBytes("hello")));
                Assert.Equal("hello", Encoding.ASCII.GetString(peer.Receive(ref client)));

                byte[] big = new byte[2000];
                new Random(1).NextBytes(big);
                // The 2000-byte array is cut to its first 1472 bytes and sent as one datagram, and
                // SendData returns that count.
                Assert.Equal(1472, conn.SendData(big));
                Assert.Equal(big.AsSpan(0, 1472).ToArray(), peer.Receive(ref client));

                // 空数组不发送：对端收到的下一个数据报是其后的 "end"
                Assert.Equal(0, conn.SendData(new byte[0]));
                conn.SendData(Encoding.ASCII.GetBytes("end"));
                Assert.Equal("end", Encoding.ASCII.GetString(peer.Receive(ref client)));
                conn.Stop();
            }
        }

        [Fact]
        public void StartReturnsMinusOneWhenTheHostCannotResolve()
        {
            // The .invalid top-level domain is reserved, so resolution fails whatever the network
            // setup.
            UdpConnnection conn = new UdpConnnection("no.such.host.invalid", 9000, data => 0);
            Assert.Equal(-1, conn.Start());
            // 失败时套接字已释放，Stop 不抛出
            Assert.True(conn.IsClosed());
            conn.Stop();
        }
    }
}
