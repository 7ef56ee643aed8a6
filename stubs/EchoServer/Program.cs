// Stand-in for the voice server, which cannot be had here: it binds UDP on 127.0.0.1 at the
// given port, prints each datagram with its sender and sends the same bytes back.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace EchoServer
{
    class Program
    {
        static void Main(string[] args)
        {
            UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, int.Parse(args[0])));
            Console.WriteLine("Echo server on {0}", server.Client.LocalEndPoint);
            while (true)
            {
                IPEndPoint sender = null;
                byte[] data = server.Receive(ref sender);
                Console.WriteLine("{0}: {1}", sender, Encoding.UTF8.GetString(data));
                server.Send(data, data.Length, sender);
            }
        }
    }
}
