using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Draveren.Tests
{
    /// <summary>Стенд ККТ (Device.exe) на свободном порту UDP, настройки с экземпляром "default" на нём и EcrCtrl, подключённый к нему</summary>
    public sealed class DeviceFixture : IDisposable
    {
        private readonly Process _device;
        private readonly List<string> _printed = new List<string>();

        public DeviceFixture()
        {
            int port;
            // Binding a probe to port 0 lets the system pick a free loopback port. The probe is
            // closed before the stand binds that same number. The port also names the log root, so
            // each run writes its own folder, e.g. port 50123 gives draveren-tests-50123.
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            Connection = "udp://127.0.0.1:" + port;
            LogRoot = Path.Combine(Path.GetTempPath(), "draveren-tests-" + port);

            string folder = Path.GetDirectoryName(new Uri(typeof(DeviceFixture).Assembly.CodeBase).LocalPath);
            _device = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "Device.exe") + "\" " + port)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            // Output lines arrive on a thread-pool thread, so _printed is only touched under its
            // own lock. A null Data marks the end of the stream and is skipped.
            _device.OutputDataReceived += (s, e) => { if (e.Data != null) lock (_printed) _printed.Add(e.Data); };
            _device.BeginOutputReadLine();
            // Blocks until the stand writes to standard error; Program.cs writes its listening
            // line right after binding the UDP socket, so Init below does not talk to an unbound
            // port.
            _device.StandardError.ReadLine();   // стенд слушает порт

            EcrCtrl.TryLocalConfig();
            Settings = NewSettings(LogRoot);
            Properties.Settings.Default.EcrConfig = Settings;

            Ecr = new EcrCtrl();
            Ecr.Init(Connection);
        }

        public string Connection { get; private set; }
        public string LogRoot { get; private set; }
        public EcrCtrlConfig Settings { get; private set; }
        public EcrCtrl Ecr { get; private set; }

        /// <summary>Настройки с экземпляром "default" на стенде</summary>
        public EcrCtrlConfig NewSettings(string logRoot)
        {
            var settings = new EcrCtrlConfig { LogRoot = logRoot };
            settings.Instances.Add(new EcrCtrlConfig.Instance { Name = "default", DRAVEREN = new Native.Config { Port = Connection } });
            return settings;
        }

        /// <summary>Оператор стенда заменяет ФН новым, готовым к регистрации</summary>
        public void ReplaceFn()
        {
            // The stand reads this line on a background thread and replaces the FN under its
            // device lock, so the change can land after this method returns.
            _device.StandardInput.WriteLine("fn");
        }

        /// <summary>Число строк, напечатанных стендом</summary>
        public int Printed
        {
            get { lock (_printed) return _printed.Count; }
        }

        /// <summary>Строки, напечатанные стендом начиная с from, когда среди них появится text</summary>
        public List<string> WaitPrinted(int from, string text)
        {
            // Polls 50 times at 100 ms, about five seconds. Each try copies the lines after from
            // under the lock and searches the copy without holding it. On timeout Assert.Fail
            // throws with those lines, so the final return is never reached.
            for (int i = 0; i < 50; i++)
            {
                List<string> lines;
                lock (_printed)
                    lines = _printed.Skip(from).ToList();
                if (lines.Any(l => l.Contains(text)))
                    return lines;
                Thread.Sleep(100);
            }
            lock (_printed)
                Assert.Fail("Стенд не напечатал [" + text + "]:" + Environment.NewLine + string.Join(Environment.NewLine, _printed.Skip(from)));
            return null;
        }

        /// <summary>Строки журнала (Logs-name) или журнала данных (Data-name) в каталоге root</summary>
        public static string[] LogLines(string root, string folder)
        {
            // Concatenates the lines of every *.log file directly inside root/folder;
            // Directory.GetFiles throws if that folder does not exist.
            return Directory.GetFiles(Path.Combine(root, folder), "*.log").SelectMany(File.ReadAllLines).ToArray();
        }

        /// <summary>Начало регистрации стенда: общие реквизиты (РН, ИНН, пользователь, адрес, ОФД) и заданные СНО</summary>
        public Draveren.Ecr.Register BeginRegistration(Draveren.Ecr.EcrOperator cashier, Fs.Native.TaxationType taxations)
        {
            // Fills only the shared registration fields and the given taxations; nothing here
            // completes the registration, that is left to the caller.
            var reg = Ecr.Service.BeginRegistration(cashier);
            reg.RegId = "0000000001012345";
            reg.TaxId = "7700000000";
            reg.OwnerName = "ООО Ромашка";
            reg.Address = "г. Москва, ул. Ленина, 1";
            reg.Taxations = taxations;
            reg.OfdTaxId = "7704358518";
            return reg;
        }

        public void Dispose()
        {
            // The EcrCtrl is disposed while the stand is still running; the stand is then killed
            // unless it has already exited.
            Ecr.Dispose();
            if (!_device.HasExited)
                _device.Kill();
        }
    }

    /// <summary>
    /// xUnit creates one DeviceFixture for all classes marked [Collection("Device")] and runs their
    /// tests one after another, so they share one stand, its registers, its FN state and its
    /// printed lines.
    /// </summary>
    [CollectionDefinition("Device")]
    public class DeviceCollection : ICollectionFixture<DeviceFixture>
    {
    }
}
