using System;
using System.IO.Ports;
using System.Net.Sockets;

namespace Draveren.Native
{
    /// <summary>Порт обмена с ККТ: передаёт кадр EcrCommand (STX, LEN, DATA, CRC) и принимает кадр ответа</summary>
    internal abstract class EcrPort : IDisposable
    {
        private const byte STX = 0x02;

        /// <summary>Ожидание ответа ККТ, мс</summary>
        protected const int ReceiveTimeout = 5000;

        /// <summary>Строка подключения: "serial://com:N" или "udp://host:port"</summary>
        public string Connection { get; private set; }

        /// <summary>Разбор строки подключения; false, если строка не является строкой подключения</summary>
        internal static bool TryParse(string connection, out EcrPortType type, out string host, out int port)
        {
            // The out values are set first, so they are defined even when the method returns
            // false.
            type = EcrPortType.serial;
            host = null;
            port = 0;
            Uri uri;
            if (!Uri.TryCreate(connection, UriKind.Absolute, out uri) || !Enum.TryParse(uri.Scheme, out type) || uri.Port <= 0)
                return false;
            host = uri.Host;
            port = uri.Port;
            return true;
        }

        internal static EcrPort Open(string connection, int baudRate)
        {
            EcrPortType type;
            string host;
            int port;
            if (!TryParse(connection, out type, out host, out port))
                throw new EcrException(string.Format("Неверная строка подключения к ККТ [{0}]. Ожидается serial://com:N или udp://host:port", connection));

            EcrPort result = type == EcrPortType.udp ? (EcrPort)new UdpEcrPort(host, port) : new SerialEcrPort(port, baudRate);
            result.Connection = connection;
            return result;
        }

        /// <summary>Передача DATA запроса и приём DATA ответа</summary>
        internal abstract byte[] Exchange(byte[] data);

        public abstract void Dispose();

        protected static byte[] Pack(byte[] data)
        {
            var frame = new byte[data.Length + 4];
            frame[0] = STX;
            // Length is stored low byte first; for example, 300 data bytes give 0x2C, 0x01.
            frame[1] = (byte)data.Length;
            frame[2] = (byte)(data.Length >> 8);
            Array.Copy(data, 0, frame, 3, data.Length);
            frame[frame.Length - 1] = Crc(data);
            return frame;
        }

        /// <summary>Разбор кадра ответа, readByte читает очередной байт (или бросает исключение по тайм-ауту)</summary>
        protected static byte[] Unpack(Func<byte> readByte)
        {
            // Bytes before STX are skipped, so stray input ahead of the frame is ignored.
            while (readByte() != STX) { }
            int len = readByte() | (readByte() << 8);
            var data = new byte[len];
            for (int i = 0; i < len; i++)
                data[i] = readByte();
            // The checksum covers only the data, not the length bytes.
            if (readByte() != Crc(data))
                throw new EcrException("Ошибка контрольной суммы в ответе ККТ");
            return data;
        }

        protected EcrException NoAnswer()
        {
            return new EcrException(string.Format("Нет ответа ККТ по [{0}] за {1} мс", Connection, ReceiveTimeout));
        }

        private static byte Crc(byte[] data)
        {
            // XOR of all data bytes; empty data gives 0.
            byte crc = 0;
            foreach (byte b in data)
                crc ^= b;
            return crc;
        }
    }

    /// <summary>Последовательный порт (EcrPortType.serial)</summary>
    internal class SerialEcrPort : EcrPort
    {
        private readonly SerialPort _port;

        internal SerialEcrPort(int comNumber, int baudRate)
        {
            _port = new SerialPort("COM" + comNumber, baudRate) { ReadTimeout = ReceiveTimeout };
            _port.Open();
        }

        internal override byte[] Exchange(byte[] data)
        {
            // Clearing leftover input keeps a late reply to an earlier command from being read as
            // this reply.
            _port.DiscardInBuffer();
            byte[] frame = Pack(data);
            _port.Write(frame, 0, frame.Length);
            try
            {
                // Each byte read has its own timeout, so a reply that keeps arriving slowly may
                // take longer than ReceiveTimeout in total.
                return Unpack(() => (byte)_port.ReadByte());
            }
            catch (TimeoutException)
            {
                throw NoAnswer();
            }
        }

        public override void Dispose()
        {
            _port.Close();
        }
    }

    /// <summary>UDP (EcrPortType.udp): один кадр в датаграмме</summary>
    internal class UdpEcrPort : EcrPort
    {
        private readonly UdpClient _client;

        internal UdpEcrPort(string host, int port)
        {
            _client = new UdpClient();
            _client.Client.ReceiveTimeout = ReceiveTimeout;
            _client.Connect(host, port);
        }

        internal override byte[] Exchange(byte[] data)
        {
            System.Net.IPEndPoint from = null;
            // Datagrams already waiting are read and dropped before sending.
            while (_client.Available > 0)
                _client.Receive(ref from);  // запоздавшие ответы

            byte[] frame = Pack(data);
            _client.Send(frame, frame.Length);
            byte[] answer;
            try
            {
                // The whole reply must arrive in this one datagram; reading past its end throws.
                answer = _client.Receive(ref from);
            }
            catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut)
            {
                // Only a timeout becomes NoAnswer; other socket errors propagate unchanged.
                throw NoAnswer();
            }
            int pos = 0;
            return Unpack(() =>
            {
                if (pos >= answer.Length)
                    throw new EcrException("Неполный кадр ответа ККТ");
                return answer[pos++];
            });
        }

        public override void Dispose()
        {
            _client.Close();
        }
    }
}
