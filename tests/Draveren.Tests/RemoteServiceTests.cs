/*
 * Starts Draveren.RemoteService under mono in a folder made by PowerShellTests.NewFolder, with
 * extra remote settings that point discovery at loopback and both TCP ports at free ones. It then
 * connects through Fw16Getter.Connect using the same settings. Calls through the remoting proxy
 * are checked against the bench through the fixture's direct connection: a parameter change,
 * cliche printing, and a firmware update with its rollback. The service process is killed in
 * finally.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Draveren.Automation;
using Draveren.Native;
using Draveren.Remoting;
using Xunit;

namespace Draveren.Tests
{
    /// <summary>Задание J27: служба удалённого доступа на стенде ККТ и Fw16Getter.Connect</summary>
    [Collection("Device")]
    public class RemoteServiceTests
    {
        private readonly DeviceFixture _device;

        public RemoteServiceTests(DeviceFixture device)
        {
            _device = device;
        }

        private static int FreePort()
        {
            // Port 0 makes the OS pick a free loopback port; the listener is stopped right away,
            // so only the number is kept.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void J27_Connect()
        {
            // служба: экземпляр "default" на стенде; поиск - на 127.0.0.1 (групповой адрес без multicast на loopback не доходит)
            var conf = new RemoteConfig { DiscoveryMCAddress = "127.0.0.1", TcpPort = FreePort(), TcpPortDetecting = FreePort() };
            // The same conf values go into the service's config file and, further down, into the
            // client's settings, so both sides use the same ports.
            string folder = PowerShellTests.NewFolder(_device, "service", string.Format(
                "<RemoteConfig><DiscoveryMCAddress>{0}</DiscoveryMCAddress><TcpPortDetecting>{1}</TcpPortDetecting><TcpPort>{2}</TcpPort></RemoteConfig>",
                conf.DiscoveryMCAddress, conf.TcpPortDetecting, conf.TcpPort));
            File.Copy(Path.Combine(PowerShellTests.TestFolder, "Draveren.RemoteService.exe"), Path.Combine(folder, "Draveren.RemoteService.exe"));
            var service = Process.Start(new ProcessStartInfo("mono", "Draveren.RemoteService.exe")
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            try
            {
                // Reading the two startup lines blocks until the service has opened the instance,
                // so later calls don't race its start.
                Assert.Equal("[default] ККТ 049100012345", service.StandardOutput.ReadLine());
                Assert.StartsWith("tcp://", service.StandardOutput.ReadLine());

                EcrCtrl.TryLocalConfig();
                // The client takes its ports from this setting, which is set after TryLocalConfig.
                Properties.Settings.Default.RemoteConfig = conf;
                var ecr = Fw16Getter.Connect("localhost", 1).Single();
                // The returned object is a remoting proxy, so each call below goes through the
                // service.
                Assert.True(System.Runtime.Remoting.RemotingServices.IsTransparentProxy(ecr));
                Assert.Equal("049100012345", ecr.ConnectionId);
                string before = ecr.GetParameter(2);
                ecr.SetParameter(2, "remote.example");
                Assert.Equal("remote.example", _device.Ecr.Service.GetParameter(CmdExecutor.ParameterCode.FpdCheckUrl));
                ecr.SetParameter(2, before);
                int from = _device.Printed;
                ecr.SetClicheText("УДАЛЁННЫЙ ЗАГОЛОВОК", true, true);
                Assert.Equal("УДАЛЁННЫЙ ЗАГОЛОВОК", _device.WaitPrinted(from, "УДАЛЁННЫЙ").First());

                // обновление ПО удалённой ККТ (как Update-Draveren) и назад к сборке стенда
                string package = Path.Combine(folder, "fw.draveren");
                PowerShellTests.WritePackage(package, 9, 12, 206, 60000);
                Service.FwUpdate(ecr, package, true, true, null);
                // Reconnect is called only after this update, before the build is checked.
                ecr.Reconnect();
                Assert.Equal(206, _device.Ecr.Info.EcrInfo.FV.FwBuild);
                // The package file is overwritten in place with build 205 for the rollback.
                PowerShellTests.WritePackage(package, 9, 12, 205, 60000);
                Service.FwUpdate(ecr, package, true, false, null);
                Assert.Equal(205, _device.Ecr.Info.EcrInfo.FV.FwBuild);

                Assert.Equal("049100012345", Fw16Getter.Connect("*", 1).Single().ConnectionId);

                // по адресу никто не слушает
                Properties.Settings.Default.RemoteConfig = new RemoteConfig { DiscoveryMCAddress = "127.0.0.1", TcpPort = FreePort(), TcpPortDetecting = FreePort() };
                Assert.Empty(Fw16Getter.Connect("localhost", 1));
                Assert.Empty(Fw16Getter.Connect("*", 1));
            }
            finally
            {
                service.Kill();
            }
        }
    }
}
