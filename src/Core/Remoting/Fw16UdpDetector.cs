using System;
using System.Collections.Generic;
using System.Net;

namespace Draveren.Remoting
{
    public class Fw16UdpDetector
    {
        private readonly string _multicastAddress;
        private readonly int _port;

        public Fw16UdpDetector(string multicastAddress, int port)
        {
            _multicastAddress = multicastAddress;
            _port = port;
        }

        public void SendMulticastRequest()
        {
            throw new NotImplementedException("Step 8");
        }

        public IEnumerable<IPAddress> WaitResponds(int timeoutMs)
        {
            throw new NotImplementedException("Step 8");
        }
    }
}
