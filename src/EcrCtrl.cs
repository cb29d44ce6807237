/*
 * Opens a connection to the register and builds the objects that talk to it. The constructor loads
 * the settings file next to the assembly once per process, takes the driver settings from the
 * application settings (or an empty config), and creates the root context, but sends nothing to
 * the device. Init accepts either a connection string, which it turns into an ad hoc settings
 * instance, or the name of a configured instance, and both paths end in Open. Open closes any
 * earlier port, opens the log and then the port, and builds the command layers in order. A failure
 * there closes the port and rethrows, while a failure applying the start settings is only logged.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using Draveren.Native;

namespace Draveren
{
    /// <summary>Точка входа драйвера: подключение к ККТ и доступ к её функциям</summary>
    public class EcrCtrl : IDisposable
    {
        /// <summary>
        /// The only EcrContext subclass created here; it just passes the controller to the base
        /// constructor.
        /// </summary>
        private sealed class RootContext : EcrContext
        {
            internal RootContext(EcrCtrl ecr) : base(ecr) { }
        }

        /// <summary>Файл настроек рядом с библиотекой: корневой элемент с EcrCtrlConfig и RemoteConfig</summary>
        private const string LocalConfigFileName = "Draveren.config.xml";
        /// <summary>
        /// Static, so it is shared by every controller in the process.
        /// </summary>
        private static bool _localConfigTried;

        /// <summary>
        /// Created with the controller, but it writes nothing until Open calls its Open.
        /// </summary>
        private readonly EcrLog _log = new EcrLog();
        private EcrPort _port;

        public EcrCtrl()
        {
            // Must run before the next line, because it may replace
            // Properties.Settings.Default.EcrConfig with the file's section.
            TryLocalConfig();
            CommonSettings = Properties.Settings.Default.EcrConfig ?? new EcrCtrlConfig();
            LogPos = _log;
            Context = new RootContext(this);
        }

        public EcrCtrlConfig CommonSettings { get; private set; }
        public EcrContext Context { get; private set; }
        public CmdExecutor Commands { get; private set; }
        public DraverenPrinter Draveren { get; private set; }
        public IFiscalStorage Fdm { get; private set; }
        public global::Draveren.Ecr.Info Info { get; private set; }
        public global::Draveren.Ecr.Shift Shift { get; private set; }
        public global::Draveren.Ecr.Service Service { get; private set; }
        public ILogWriter LogPos { get; private set; }
        /// <summary>Экземпляр настроек, с которым открыта ККТ</summary>
        internal EcrCtrlConfig.Instance Instance { get; private set; }

        /// <summary>Загрузка настроек, поставляемых рядом с библиотекой (один раз за процесс)</summary>
        public static void TryLocalConfig()
        {
            // The flag is set before the file is read, so a missing or broken file is tried only
            // once per process; later calls return quietly even after a throw.
            if (_localConfigTried)
                return;
            _localConfigTried = true;

            // A missing file is not an error; the built-in default settings stay in effect.
            string path = Path.Combine(Path.GetDirectoryName(typeof(EcrCtrl).Assembly.Location), LocalConfigFileName);
            if (!File.Exists(path))
                return;
            try
            {
                var doc = new XmlDocument();
                doc.Load(path);
                // Each section is optional: the indexer returns the first child element with that
                // name, or null, and a setting is replaced only when its section is present.
                XmlElement ecrConfig = doc.DocumentElement["EcrCtrlConfig"];
                if (ecrConfig != null)
                    Properties.Settings.Default.EcrConfig = (EcrCtrlConfig)new XmlSerializer(typeof(EcrCtrlConfig)).Deserialize(new XmlNodeReader(ecrConfig));
                XmlElement remoteConfig = doc.DocumentElement["RemoteConfig"];
                if (remoteConfig != null)
                    Properties.Settings.Default.RemoteConfig = (Remoting.RemoteConfig)new XmlSerializer(typeof(Remoting.RemoteConfig)).Deserialize(new XmlNodeReader(remoteConfig));
            }
            catch (Exception ex)
            {
                // Any load or deserialization error is rethrown with the file path, keeping the
                // original exception as the inner one.
                throw new EcrException(string.Format("Ошибка чтения настроек [{0}]: {1}", path, ex.Message), ex);
            }
        }

        /// <summary>Подключение по строке соединения ("serial://com:1", "udp://host:port") или по имени экземпляра настроек</summary>
        public void Init(string connection)
        {
            // A string counts as a connection string only if it is an absolute URI whose scheme
            // names an EcrPortType and whose port is positive; the parsed parts are discarded
            // here.
            if (EcrPort.TryParse(connection, out _, out _, out _))
            {
                Open(ConnectionInstance(connection, new Config { Port = connection }));
                return;
            }

            // The name must match exactly, case included, and the first match wins.
            var instance = CommonSettings.Instances.Find(i => i.Name == connection);
            if (instance == null)
                throw new EcrException(string.Format("Экземпляр ККТ [{0}] не найден в настройках. Настроены: [{1}]. Строка подключения: serial://com:N или udp://host:port",
                    connection, string.Join(", ", CommonSettings.Instances.ConvertAll(i => i.Name).ToArray())));
            Open(instance);
        }

        /// <summary>Подключение по последовательному порту</summary>
        public void Init(int serialPort, int baudRate)
        {
            string connection = "serial://com:" + serialPort;
            Open(ConnectionInstance(connection, new Config { Port = connection, BaudRate = baudRate }));
        }

        public void Trace(string text)
        {
            // The line is written only if the configured journal level admits general entries.
            _log.Trace(text, EcrCtrlConfig.LogLevel.general);
        }

        /// <summary>
        /// Releases only the port and clears the field, so a second call, or the call at the start
        /// of Open, does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_port != null)
            {
                _port.Dispose();
                _port = null;
            }
        }

        /// <summary>Экземпляр для строки соединения: журналы в корне настроек под именем, полученным из строки</summary>
        private static EcrCtrlConfig.Instance ConnectionInstance(string connection, Config config)
        {
            return new EcrCtrlConfig.Instance { Name = Regex.Replace(connection, @"[^\w.]+", "-"), DRAVEREN = config };
        }

        internal void Open(EcrCtrlConfig.Instance instance)
        {
            // Closing any earlier port first lets Open be called again to switch devices.
            Dispose();
            Instance = instance;
            // The log is opened before the port so that connection failures can be written to it.
            _log.Open(CommonSettings, instance);
            // An instance without a DRAVEREN section falls back to a default Config.
            var config = instance.DRAVEREN ?? new Config();
            try
            {
                // Each object below is built on the previous one, and the DraverenPrinter
                // constructor already sends a model query, so the device is queried during Open.
                _port = EcrPort.Open(config.Port, config.BaudRate);
                Commands = new CmdExecutor(_port, _log);
                Draveren = new DraverenPrinter(Commands);
                Fdm = new FDExecutor(this);
                Info = new global::Draveren.Ecr.Info(this);
                Shift = new global::Draveren.Ecr.Shift(this);
                Service = new global::Draveren.Ecr.Service(this);
                _log.Trace(string.Format("Подключение [{0}] {1}: ККТ {2}", instance.Name, _port.Connection, Info.EcrInfo.Id), EcrCtrlConfig.LogLevel.brif);
            }
            catch (Exception ex)
            {
                // The error is logged, the half-opened port is closed, and the original exception
                // is rethrown.
                _log.Trace(ex);
                Dispose();
                throw;
            }
            try
            {
                // Runs only after every command object exists, since it receives the whole
                // controller.
                CommonSettings.StartSettings.Apply(this);
            }
            catch (Exception ex)
            {
                _log.Trace(ex);     // настройки запуска не применены, ККТ остаётся подключённой
            }
        }
    }
}
