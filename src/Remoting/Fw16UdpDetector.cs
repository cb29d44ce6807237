/*
 * Discovers remote services over UDP. SendMulticastRequest sends the ASCII bytes of Request to the
 * configured multicast address and port, and WaitResponds gathers the distinct sender addresses of
 * replies whose text equals Request. Both share one UdpClient that WaitResponds disposes, so an
 * instance serves one round of send, then wait.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Draveren.Remoting
{
    /// <summary>Поиск служб удалённого доступа к ККТ: запрос на групповой адрес, служба отвечает тем же запросом</summary>
    public class Fw16UdpDetector
    {
        /// <summary>Датаграмма запроса и ответа</summary>
        internal const string Request = "Fw16RemoteService";

        private readonly string _multicastAddress;
        private readonly int _port;
        private readonly UdpClient _client = new UdpClient();

        public Fw16UdpDetector(string multicastAddress, int port)
        {
            _multicastAddress = multicastAddress;
            _port = port;
        }

        public void SendMulticastRequest()
        {
            byte[] request = Encoding.ASCII.GetBytes(Request);
            _client.Send(request, request.Length, _multicastAddress, _port);
        }

        /// <summary>Адреса служб, ответивших за timeoutMs</summary>
        public IEnumerable<IPAddress> WaitResponds(int timeoutMs)
        {
            var result = new List<IPAddress>();
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            using (_client)
            {
                int left;
                // The remaining time is recomputed on each pass; e.g. a 500 ms timeout with 200 ms
                // already spent polls for at most 300 ms.
                while ((left = (int)(end - DateTime.Now).TotalMilliseconds) > 0)
                {
                    // Poll takes microseconds, hence the factor 1000; no datagram within that time
                    // ends the wait early.
                    if (!_client.Client.Poll(left * 1000, SelectMode.SelectRead))
                        break;
                    IPEndPoint from = null;
                    byte[] answer = _client.Receive(ref from);
                    if (Encoding.ASCII.GetString(answer) == Request && !result.Contains(from.Address))
                        result.Add(from.Address);
                }
            }
            return result;
        }
    }
}
