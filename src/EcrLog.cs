/*
 * Writes two kinds of daily text logs: a journal of events filtered by level, and a hex dump of
 * the bytes exchanged with the device. Open sets the level and both folders and prunes old files.
 * Until Open is called the folders are null, so every write is dropped. Each entry is appended
 * under one lock, which callers can also take through Mutex, to a file chosen by the entry's date.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Draveren
{
    /// <summary>Журнал работы с ККТ (уровень и срок хранения из EcrCtrlConfig.Log) и журнал данных обмена с ККТ</summary>
    internal class EcrLog : ILogWriter
    {
        /// <summary>
        /// Guards both Open and every file append; Mutex exposes it so callers can keep a group of
        /// entries together.
        /// </summary>
        private readonly object _mutex = new object();
        private EcrCtrlConfig.LogLevel _level;
        private string _journalPath;
        private string _dataPath;

        /// <summary>До вызова ничего не пишется</summary>
        internal void Open(EcrCtrlConfig settings, EcrCtrlConfig.Instance instance)
        {
            lock (_mutex)
            {
                _level = settings.LogSettings.Level;
                _journalPath = instance.GetLogPath(settings);
                RemoveOld(_journalPath, settings.LogSettings.KeepDays);

                int? dataKeepDays = instance.GetDataKeepDays(settings);
                // The data log is enabled only when a retention period is configured; a null path
                // makes every data write a no-op.
                _dataPath = dataKeepDays.HasValue ? instance.GetDataPath(settings) : null;
                if (_dataPath != null)
                    RemoveOld(_dataPath, dataKeepDays.Value);
            }
        }

        public object Mutex { get { return _mutex; } }

        public void Trace(Exception ex)
        {
            // Exceptions are written whatever the configured level, tagged brif, once the journal
            // is open.
            Write(_journalPath, DateTime.Now, EcrCtrlConfig.LogLevel.brif + " " + ex);
        }

        public void TraceAsXml(object xmlSerializable, string description, EcrCtrlConfig.LogLevel level)
        {
            // The level is checked before serializing, so entries for disabled levels cost no
            // serialization.
            if (level > _level || _journalPath == null)
                return;
            var sw = new StringWriter();
            new XmlSerializer(xmlSerializable.GetType()).Serialize(sw, xmlSerializable);
            Trace(description + Environment.NewLine + sw, level);
        }

        public void Trace(string text, EcrCtrlConfig.LogLevel entryLevel = EcrCtrlConfig.LogLevel.general)
        {
            // Lower levels are more important: an entry passes when its level is at or below the
            // configured one.
            if (entryLevel <= _level)
                Write(_journalPath, DateTime.Now, entryLevel + " " + text);
        }

        public void Trace(byte[] data, string description)
        {
            Trace(DateTime.Now, data, description);
        }

        public void Trace(DateTime dt, byte[] data, string description)
        {
            // For example, bytes 0x02 0x1A are written as "description: 02 1A".
            Write(_dataPath, dt, description + ": " + BitConverter.ToString(data).Replace('-', ' '));
        }

        public void Trace(Stream stream, string description)
        {
            // Copies from the stream's current position to its end and leaves the stream there.
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            Trace(ms.ToArray(), description);
        }

        private void Write(string folder, DateTime dt, string line)
        {
            if (folder == null)
                return;
            lock (_mutex)
            {
                // The file is named by the entry's own date as yyyy-MM-dd.log, and each line
                // starts with the time to milliseconds, so an entry with an earlier timestamp goes
                // into that day's file.
                File.AppendAllText(Path.Combine(folder, dt.ToString("yyyy-MM-dd") + ".log"), dt.ToString("HH:mm:ss.fff ") + line + Environment.NewLine);
            }
        }

        private static void RemoveOld(string folder, int keepDays)
        {
            // Creating the folder here keeps later appends from failing on a missing directory.
            Directory.CreateDirectory(folder);
            foreach (var file in new DirectoryInfo(folder).GetFiles("*.log"))
            {
                // The cutoff is midnight today minus keepDays; with keepDays 0, every log last
                // written before today is deleted.
                if (file.LastWriteTime < DateTime.Now.Date.AddDays(-keepDays))
                    file.Delete();
            }
        }
    }
}
