/*
 * Console client that sends each line read from standard input as UTF-8 to the UDP host and port
 * given as arguments, and prints every datagram the connection hands to its callback.
 */
using System;
using System.Text;
using LibCommClient;

namespace Example
{
    class Program
    {
        // 用法: dotnet run --project example -- HOST PORT，每行输入发送一次
        static int Main(string[] args)
        {
            UdpConnnection conn = new UdpConnnection(args[0], int.Parse(args[1]), data =>
            {
                Console.WriteLine("Received: {0}", Encoding.UTF8.GetString(data));
                return data.Length;
            });
            if (conn.Start() == -1)
                return 1;

            string line;
            // ReadLine returns null at the end of input, which ends the loop and leads to Stop.
            while ((line = Console.ReadLine()) != null)
            {
                Console.WriteLine("Sent {0} bytes", conn.SendData(Encoding.UTF8.GetBytes(line)));
            }
            conn.Stop();
            Console.WriteLine("Closed: {0}", conn.IsClosed());
            return 0;
        }
    }
}
