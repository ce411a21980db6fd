// 替身（stand-in）：电阻仪，不是真实设备。
// 收到启动命令 01 09 64 00 05 ... 后，每次查询 03 01 04 回一帧38字节：
// 2字节帧头，Int32命令码2，double电压(V)、电流(A)、电阻(Ω)，UInt16年，月、日、时、分、秒，1字节校验。
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace LineDevices
{
    public static class ResistanceMeter
    {
        public static void Listen(int port, double resistance, double current)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("电阻仪替身 监听端口" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Task.Run(() => Serve(client, resistance, current));
            }
        }

        private static void Serve(TcpClient client, double resistance, double current)
        {
            using (client)
            {
                Socket socket = client.Client;
                bool started = false;
                byte[] buffer = new byte[64];
                int count;
                while ((count = socket.Receive(buffer)) > 0)
                {
                    if (count == 11 && buffer[0] == 0x01 && buffer[1] == 0x09) started = true;
                    else if (started && count == 3 && buffer[0] == 0x03 && buffer[1] == 0x01 && buffer[2] == 0x04) socket.Send(Frame(resistance, current));
                }
            }
        }

        private static byte[] Frame(double resistance, double current)
        {
            DateTime now = DateTime.Now;
            byte[] frame = new byte[38];
            frame[0] = 0xAA;
            frame[1] = 0x55;
            BitConverter.GetBytes(2).CopyTo(frame, 2);
            BitConverter.GetBytes(current * resistance).CopyTo(frame, 6);
            BitConverter.GetBytes(current).CopyTo(frame, 14);
            BitConverter.GetBytes(resistance).CopyTo(frame, 22);
            BitConverter.GetBytes((ushort)now.Year).CopyTo(frame, 30);
            frame[32] = (byte)now.Month;
            frame[33] = (byte)now.Day;
            frame[34] = (byte)now.Hour;
            frame[35] = (byte)now.Minute;
            frame[36] = (byte)now.Second;
            for (int i = 0; i < 37; i++) frame[37] += frame[i];//校验：前37字节之和
            return frame;
        }
    }
}
