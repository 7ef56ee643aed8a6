/*
 * Keeps one connected UDP client socket to a single server and hands each received datagram to a
 * callback on a background thread. Start connects, sends a fixed ASCII payload, then launches the
 * receive thread. Stop clears the running flag, joins that thread, and only then shuts down and
 * closes the socket. The caller and the thread share socket_client and the running flag. RecvData
 * polls for 1 ms at a time so the loop can notice Stop, and it returns null on a socket error,
 * which ends the thread while the socket stays open until Stop.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LibCommClient
{
    public class UdpConnnection
    {
        /// <summary>
        /// Outgoing data longer than this is cut, and the receive buffer is this size.
        /// </summary>
        private const int PACKET_LIMIT = 1472;
        private Socket socket_client;
        private string svr_ip; 
        private int svr_port;
        /// <summary>
        /// Runs on the receive thread for each non-empty datagram; its int result is ignored.
        /// </summary>
        private Func<byte[], int> recv_cb;
        private Thread recvThread;
        /// <summary>
        /// Start sets it, Stop clears it, and the loop rechecks it after each 1 ms poll.
        /// </summary>
        private bool runningReceiving = true;

        /// <summary>
        /// Only stores settings; the socket is created in Start.
        /// </summary>
        public UdpConnnection(string svr_ip, int svr_port, Func<byte[], int> recv_cb)
        {
            this.svr_ip = svr_ip;
            this.svr_port = svr_port;
            this.recv_cb = recv_cb;
        }

        public int Start()
        {
            Console.WriteLine("UDP Connect to server at {0}:{1}", svr_ip, svr_port);
            //创建实例
            socket_client = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            //连接服务器
            try
            {
                // For UDP, Connect sends nothing; it sets the default peer for Send and limits
                // Receive to that peer.
                socket_client.Connect(svr_ip, svr_port);
            }
            catch (SocketException err)
            {
                Console.WriteLine("{0} Error code: {1}.", err.Message, err.ErrorCode);
                // Discarding the socket makes IsClosed report true, and -1 tells the caller Start
                // failed.
                socket_client.Close();
                socket_client = null;
                return -1;
            }

            //发送server, 登录ID
            SendData(Encoding.ASCII.GetBytes("010011000111"));
            // Reset here because an earlier Stop may have cleared it.
            runningReceiving = true;
            recvThread = new Thread(ReceiveDataThreadProc);
            recvThread.Start();
            return 0;
        }

        /// <summary>
        /// Each pass waits at most about 1 ms in Poll, so Stop's Join returns soon after the flag
        /// is cleared.
        /// </summary>
        public void ReceiveDataThreadProc()
        {
            //使用UDPsocket接收数据
            while (runningReceiving)
            {
                byte[] data = RecvData();
                // Null ends the thread for good; an empty array means no data (a timed-out poll or an empty datagram).
                if (data == null) //网络已经断开
                    break;
                if (data.Length == 0)  //没有接收到数据
                    continue;
                //处理语音数据
                recv_cb(data);
            }
        }

        public bool IsClosed()
        {
            //该套接字已经被释放
            return socket_client == null;
        }
        //关闭连接
        public void Stop()
        {
            if(recvThread != null && recvThread.IsAlive)
            {
                //停止接收线程
                runningReceiving = false;
                // The thread has finished before the socket is closed below.
                recvThread.Join();
            }
            // Also covers Stop after a failed Start, or a second Stop.
            if (IsClosed()) //已经关闭或未连接
                return;
            socket_client.Shutdown(SocketShutdown.Both);
            socket_client.Close();
            socket_client = null;
        }

        //向服务端发送数据
        //返回实际发送的字节数
        public int SendData(byte[] data)
        {
            // Empty input sends nothing and returns 0.
            if (data.Length == 0)
                return 0;
            byte[] cData = null;
            //只取前1472个字节
            if(data.Length > PACKET_LIMIT)
            {
                // Example: 2000 bytes in → the first 1472 are sent, 1472 is returned, and the
                // other 528 are dropped.
                cData = new byte[PACKET_LIMIT];
                Array.Copy(data, cData, PACKET_LIMIT);
            }
            else
            {
                cData = data;
            }

            socket_client.Send(cData);
            return cData.Length;   //返回实际发送的字节数
        }

        //从服务端接收数据
        //返回服务器发送的内容，如果没有收到内容返回空数组，连接断开或出错返回NULL
        public byte[] RecvData()
        {
            byte[] buffer = new byte[PACKET_LIMIT];
            // Poll's timeout is in microseconds, so 1000 is 1 ms.
            try
            {
                // check if data is available
                if (socket_client.Poll(1000, SelectMode.SelectRead))
                {
                    //最多接收 PACKET_LIMIT 个字节
                    int recvLen = socket_client.Receive(buffer, PACKET_LIMIT, SocketFlags.None);
                    //UDP 允许空数据报，recvLen为0并不说明对端已经关闭。
                    if (recvLen == 0) 
                    {
                        return new byte[0];  //当作没有收到数据
                    }
                    // Trimmed to the bytes read; a 200-byte datagram yields a 200-byte array.
                    byte[] data = new byte[recvLen];
                    Array.Copy(buffer, data, recvLen);
                    return data;
                }
                else
                {
                    return new byte[0];
                }
            }
            catch (SocketException err)
            {
                Console.WriteLine("{0} Error code: {1}.", err.Message, err.ErrorCode);
                // Null makes ReceiveDataThreadProc exit its loop.
                return null;   //返回NULL
            }
        }
    }
}
