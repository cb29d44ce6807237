using System;
using Draveren.Native;

namespace Draveren
{
    /// <summary>Точка входа драйвера: подключение к ККТ и доступ к её функциям</summary>
    public class EcrCtrl : IDisposable
    {
        private sealed class RootContext : EcrContext
        {
            internal RootContext(EcrCtrl ecr) : base(ecr) { }
        }

        public EcrCtrl()
        {
            CommonSettings = global::Draveren.Properties.Settings.Default.EcrConfig ?? new EcrCtrlConfig();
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

        /// <summary>Загрузка настроек, поставляемых рядом с библиотекой</summary>
        public static void TryLocalConfig() { throw new NotImplementedException("Step 2"); }

        /// <summary>Подключение по строке соединения ("serial://com:1", "udp://host:port") или по имени экземпляра настроек</summary>
        public void Init(string connection) { throw new NotImplementedException("Step 2"); }

        /// <summary>Подключение по последовательному порту</summary>
        public void Init(int serialPort, int baudRate) { throw new NotImplementedException("Step 2"); }

        public void Trace(string text) { throw new NotImplementedException("Step 2"); }

        public void Dispose() { throw new NotImplementedException("Step 2"); }
    }
}
