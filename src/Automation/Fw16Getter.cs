/*
 * Finds cash-register controllers and returns them as REcr objects, either through .NET Remoting
 * over TCP or by opening them in this process. Remote lookup turns one address, or the hosts that
 * answer a multicast discovery, into a host list. It registers the TCP client channel once, probes
 * each host and gathers its instances. Local lookup keeps each REcr opened here in a static
 * dictionary keyed by ConnectionId, which LocalGet and LocalClose read.
 */
using System;
using System.Collections.Generic;
using Draveren.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting;

namespace Draveren.Automation
{
    public static class Fw16Getter
    {
        /// <summary>
        /// Set after the first TcpChannel registration, so later Connect calls in the same process
        /// do not register the channel again.
        /// </summary>
        private static bool _channelRegistered = false;

        #region Action Remote
        public static IEnumerable<REcr> Connect(string address, int waitOnMCRSeconds)
        {
            EcrCtrl.TryLocalConfig();
            var conf = Draveren.Properties.Settings.Default.RemoteConfig;

            var addresses = new List<string>();

            // "*" means discovery: a multicast request goes out and each host that answers in time
            // is queried, e.g. waitOnMCRSeconds 5 becomes a 5000 ms wait. A null address is passed
            // on as an empty host name.
            if (address == "*")
            {
                var detector = new Fw16UdpDetector(conf.DiscoveryMCAddress, conf.TcpPortDetecting);
                detector.SendMulticastRequest();

                foreach (var ip in detector.WaitResponds(waitOnMCRSeconds * 1000))
                {
                    addresses.Add(ip.ToString());
                }
            }
            else
            {
                addresses.Add(address ?? "");
            }

            return Connect(addresses, conf.TcpPort);
        }

        private static IEnumerable<REcr> Connect(IEnumerable<string> addresses, int port)
        {
            if (!_channelRegistered)
                {
                ChannelServices.RegisterChannel(new TcpChannel(), false);
                _channelRegistered = true;
            }
            var result = new List<REcr>();
            foreach (var address in addresses)
            {
                result.AddRange(SingleHostConnect(address, port));
            }

            return result;
        }

        private static IEnumerable<REcr> SingleHostConnect(string address, int port)
        {
            // GetObject only builds a proxy and does not contact the host, so the GetInstanceKeys
            // call serves as the reachability probe. A refused connection (a SocketException, or
            // the RemotingException text seen on Mono) yields an empty result for that host and
            // the scan goes on; any other socket error propagates.
            var service = (Service)Activator.GetObject(
                    typeof(Service),
                    String.Format("tcp://{0}:{1}/Fw16RemoteService", address, port));
            if (service == null)
            {
                return new REcr[0];
            }

            try
            {
                service.GetInstanceKeys();
            }
            catch (System.Net.Sockets.SocketException e)
            {
                if (e.SocketErrorCode == System.Net.Sockets.SocketError.ConnectionRefused)
                {
                    return new REcr[0];
                }
                else
                {
                    throw;
                }
            }
            catch (RemotingException e) when (e.Message == "Connection refused")   // Mono
            {
                return new REcr[0];
            }

            try
            {
                return new List<REcr>(service.GetInstances());
            }
            catch (InvalidCastException cEx)
            {
                throw new Exception("Assembly identity problem? The proxy cannot cast the server's type", cEx);
            }
        }
        #endregion

        #region Action Local
        /// <summary>
        /// Instances opened in this process, keyed by ConnectionId; LocalInit fills it and
        /// LocalClose removes from it.
        /// </summary>
        static Dictionary<string, REcr> _instances = new Dictionary<string, REcr>();

        internal static REcr LocalOpen(string instanceName)
        {
            return LocalInit(ecr => ecr.Init(instanceName));
        }

        internal static REcr LocalOpen(int serialPortNum)
        {
            return LocalInit(ecr => ecr.Init(serialPortNum, 57600));
        }

        /// <summary>
        /// If opening, reading the Id or adding to the dictionary fails, the controller is disposed
        /// before the exception is rethrown. A ConnectionId that is already present makes Add
        /// throw, which also counts as a failure.
        /// </summary>
        private static REcr LocalInit(LocalInitDelegate init)
        {
            var ecr = new EcrCtrl();
            try
            {
                init(ecr);

                var result = new REcr(ecr, ecr.Info.EcrInfo.Id);

                _instances.Add(result.ConnectionId, result);
                return result;
            }
            catch
            {
                ecr.Dispose();
                throw;
            }
        }

        /// <summary>
        /// A null id returns a new list of all open instances, empty if none are open; any other id
        /// returns that one instance, and an unknown id throws KeyNotFoundException.
        /// </summary>
        internal static IEnumerable<REcr> LocalGet(string connectionId)
        {
            if (connectionId == null)
            {
                var result = new List<REcr>();
                foreach (var val in _instances.Values)
                {
                    result.Add(val);
                }

                return result;
            }
            else
            {
                return new REcr[] { _instances[connectionId] };
            }
        }

        /// <summary>
        /// An unknown id throws before anything changes; otherwise the entry is removed before
        /// disposal, so it is no longer listed even if Dispose throws.
        /// </summary>
        internal static void LocalClose(string connectionId)
        {
            var rEcr = _instances[connectionId];
            _instances.Remove(connectionId);

            var ecr = rEcr?._wecr?.Target;
            if (ecr is IDisposable disp)
            {
                disp.Dispose();
            }
        }
        #endregion
    }
}
