/*
 * Opens a controller for each configured instance name and publishes a Service over the ones that
 * opened, through .NET Remoting on a TCP channel. It then loops forever on a UDP socket and
 * answers discovery probes by sending each matching request back to its sender. Each instance is
 * kept in a dictionary keyed by its instance name, and the one Service object receives that
 * dictionary. An instance whose initialization throws is reported on the error stream and left
 * out, so the service still starts with the others.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Text;
using Draveren.Remoting;

namespace Draveren.RemoteService
{
    /// <summary>Служба удалённого доступа к ККТ: открывает экземпляры из настроек рядом с библиотекой,
    /// публикует их как tcp://host:RemoteConfig.TcpPort/Fw16RemoteService и отвечает на поиск Fw16UdpDetector</summary>
    static class Program
    {
        static void Main()
        {
            EcrCtrl.TryLocalConfig();
            var conf = Properties.Settings.Default.RemoteConfig;

            var instances = new Dictionary<string, REcr>();
            foreach (string name in EcrCtrlConfig.InstanceNames)
            {
                try
                {
                    var ecr = new EcrCtrl();
                    // Init may throw for this instance alone. The catch below reports the failure
                    // and the loop moves on to the next name.
                    ecr.Init(name);
                    // Dictionary.Add throws on a repeated key. A repeated instance name would
                    // therefore land in the catch and be reported as not connected.
                    instances.Add(name, new REcr(ecr, ecr.Info.EcrInfo.Id));
                    Console.WriteLine("[{0}] {1}", name, instances[name]);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("[{0}] не подключен: {1}", name, ex.Message);
                }
            }

            // The second argument is ensureSecurity. With false, the channel does no
            // authentication or encryption of its own.
            ChannelServices.RegisterChannel(new TcpChannel(conf.TcpPort), false);
            // Marshal publishes this single Service object under the URI. Every remote client
            // works against the same object and the same instance dictionary.
            RemotingServices.Marshal(new Service(instances), "Fw16RemoteService", typeof(Service));
            Console.WriteLine("tcp://{0}:{1}/Fw16RemoteService, поиск: udp {2}:{3}", Dns.GetHostName(), conf.TcpPort, conf.DiscoveryMCAddress, conf.TcpPortDetecting);

            // The socket is bound to the discovery port from the settings. Probes arrive on it and
            // replies leave from it.
            using (var udp = new UdpClient(conf.TcpPortDetecting))
            {
                // GetAddressBytes()[0] is the leading octet of an IPv4 address. Only that octet
                // decides whether the address is in the multicast range.
                byte first = IPAddress.Parse(conf.DiscoveryMCAddress).GetAddressBytes()[0];
                if (first >= 224 && first <= 239)   // групповой адрес; на обычный (например 127.0.0.1) запрос приходит и так
                    udp.JoinMulticastGroup(IPAddress.Parse(conf.DiscoveryMCAddress));
                while (true)
                {
                    IPEndPoint from = null;
                    byte[] request;
                    try
                    {
                        // Receive blocks until a datagram arrives and sets from to its sender. The
                        // reply below goes to that endpoint.
                        request = udp.Receive(ref from);
                    }
                    catch (SocketException ex) when (ex.SocketErrorCode == SocketError.ConnectionReset)
                    {
                        continue;   // спросивший закрылся раньше, чем пришёл ответ
                    }
                    // The whole datagram is decoded as ASCII and must equal the request string
                    // exactly, so any extra byte means no reply. The reply is the request bytes
                    // themselves.
                    if (Encoding.ASCII.GetString(request) == Fw16UdpDetector.Request)
                        udp.Send(request, request.Length, from);
                }
            }
        }
    }
}
