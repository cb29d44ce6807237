/*
 * Default discovery multicast address and TCP ports for the remote service.
 */
namespace Draveren.Remoting
{
    public class RemoteConfig
    {
        public string DiscoveryMCAddress = "239.255.16.16";
        public int TcpPortDetecting = 5616;
        public int TcpPort = 5615;
    }
}
