// Стенд вместо аппаратуры ККТ: приём кадров по UDP 127.0.0.1:<порт>, ответы Device; печать - в стандартный вывод.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stand
{
    static class Program
    {
        const byte STX = 0x02;

        static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("Использование: mono Device.exe <udp-порт>");
                return 2;
            }

            var device = new Device();
            var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            Console.Error.WriteLine("Стенд ККТ {0} № {1} слушает udp://127.0.0.1:{2}", device.Model, device.SerialNumber, port);
            // команда оператора со стандартного ввода (канал или файл, не терминал): "fn" - заменить ФН
            if (Console.IsInputRedirected)
                new Thread(() =>
                {
                    string line;
                    while ((line = Console.In.ReadLine()) != null)
                        if (line.Trim() == "fn")
                            lock (device) device.ReplaceFn();
                }) { IsBackground = true }.Start();

            while (true)
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                byte[] frame = udp.Receive(ref from);
                byte[] request = Unpack(frame);
                if (request == null || request.Length == 0)
                {
                    Console.Error.WriteLine("Неверный кадр: {0}", BitConverter.ToString(frame));
                    continue;
                }
                byte[] answer;
                lock (device) answer = Pack(device.Handle(request));
                udp.Send(answer, answer.Length, from);
            }
        }

        /// <summary>STX LEN(2, LE) DATA CRC(XOR DATA)</summary>
        static byte[] Unpack(byte[] frame)
        {
            if (frame.Length < 4 || frame[0] != STX)
                return null;
            int len = frame[1] | (frame[2] << 8);
            if (frame.Length != len + 4)
                return null;
            var data = new byte[len];
            Array.Copy(frame, 3, data, 0, len);
            return Crc(data) == frame[frame.Length - 1] ? data : null;
        }

        static byte[] Pack(byte[] data)
        {
            var frame = new byte[data.Length + 4];
            frame[0] = STX;
            frame[1] = (byte)data.Length;
            frame[2] = (byte)(data.Length >> 8);
            Array.Copy(data, 0, frame, 3, data.Length);
            frame[frame.Length - 1] = Crc(data);
            return frame;
        }

        static byte Crc(byte[] data)
        {
            byte crc = 0;
            foreach (byte b in data)
                crc ^= b;
            return crc;
        }
    }
}
