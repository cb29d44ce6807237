/*
 * Holds the controller's settings as an XML-serializable tree: log locations and retention,
 * start-up actions for the device, per-instance device configs and receipt-entry options. Instance
 * builds journal and data folders under RootDataPath, and Log's indexer resolves per-kind log
 * settings with a fallback to the parent entry. Start.Apply pushes clock, pictures, cliché text
 * and parameters to a connected EcrCtrl in that order. Each constructor call replaces the static
 * Utils with a Helper bound to the new object, so Utils reads the receipt-entry settings of the
 * config constructed last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Draveren
{
    public class EcrCtrlConfig
    {
        [System.Xml.Serialization.XmlAttribute("log-journal-name")]
        public string LogJournalName;

        [System.Xml.Serialization.XmlAttribute("log-data-name")]
        public string LogDataName;

        /// <summary>
        /// Read through Instance.GetDataKeepDays, which turns -1 into a disabled data log and maps
        /// values outside 7 to 1000 back to 200.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("log-data-keep-days")]
        public int LogDataKeepDays = 200;      // days of keep

        [System.Xml.Serialization.XmlAttribute("log-root")]
        public string LogRoot = string.Empty;

        [System.Xml.Serialization.XmlElement("Log")]
        public Log LogSettings = new Log();

        [System.Xml.Serialization.XmlElement("Start")]
        public Start StartSettings = new Start()
        {
            SyncClockSettings = new Start.SyncClock() { MaxSecDifference = 300 }
        };

        /// <summary>
        /// Repeat-on-printer-error settings, with Count and Delay handed to the native layer as
        /// they are.
        /// </summary>
        public Native.RunConfig FW16Run = new Native.RunConfig()
        {
            RepeatOnPrinterError = new Native.RunConfig.RepeatOnPrinterErrorConfig()
            {
                Count = 5,
                Delay = 2000,
            }
        };

        public List<Instance> Instances = new List<Instance>();

        public static Helper Utils;

        // недокументированные настройки, и настройки для будущего
        public Fs.Native.TaxationType DefaultReceiptTaxation;
        public bool AddPositionToCashierName;

        [System.Xml.Serialization.XmlArrayItem("Fd")]
        public List<FdOptionalRequisites> FdOptionals;

        public bool UseCustomerGate;

        public OfdThreadSettings OfdThread = new OfdThreadSettings();
        public ReceiptEntryCfg ReceiptEntry = new ReceiptEntryCfg();

        public EcrCtrlConfig()
        {
            Utils = new Helper(this);
        }

        /// <summary>
        /// Reads names from the application's stored settings object, not from this instance's
        /// Instances list.
        /// </summary>
        public static IEnumerable<string> InstanceNames
        {
            get { return Draveren.Properties.Settings.Default.EcrConfig.Instances.ConvertAll(i => i.Name); }
        }

        /// <summary>
        /// Expands environment variables in LogRoot and falls back to
        /// Draveren.Utils.LocalAppDataFolder when the result is empty. A relative root is anchored
        /// at the executing assembly's directory: LogRoot "Logs" with the assembly in folder X
        /// gives the full path X\Logs.
        /// </summary>
        internal string RootDataPath
        {
            get
            {
                string r;
                string root = Environment.ExpandEnvironmentVariables(LogRoot);
                if (root.Length == 0)
                    root = Draveren.Utils.LocalAppDataFolder;

                if (!Path.IsPathRooted(root))
                    r = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), root));
                else
                    r = root;
                return r;
            }
        }

        /// <summary>
        /// Ordered from least to most detail; each trace call passes one of these levels.
        /// </summary>
        public enum LogLevel
        {
            brif = 0,
            general = 1,
            verbose = 2
        }

        public class Instance
        {
            [System.Xml.Serialization.XmlAttribute("name")]
            public string Name;

            public Native.Config DRAVEREN;

            /// <summary>
            /// The folder name is LogJournalName when set, otherwise "Logs-" plus the instance
            /// name, e.g. "Logs-main" for an instance named main. A set LogJournalName therefore
            /// gives every instance sharing these settings the same folder.
            /// </summary>
            internal string GetLogPath(EcrCtrlConfig settings)
            {
                return NormalizeCombinePath(settings.RootDataPath, settings.LogJournalName ?? "Logs-" + Name);
            }

            /// <summary>
            /// Same rule as GetLogPath, using LogDataName and the "Data-" prefix.
            /// </summary>
            internal string GetDataPath(EcrCtrlConfig settings)
            {
                return NormalizeCombinePath(settings.RootDataPath, settings.LogDataName ?? "Data-" + Name);
            }

            /// <summary>
            /// Returns null for -1, which disables the data log. Any value below 7 or above 1000
            /// becomes 200, so 5 gives 200 while 30 stays 30.
            /// </summary>
            internal int? GetDataKeepDays(EcrCtrlConfig settings)
            {
                int days = settings.LogDataKeepDays;
                if (days == -1)
                    return null;    // disables data log

                if (days < 7 || days > 1000)
                    return 200;

                return days;
            }

            /// <summary>
            /// Environment variables in the right part are expanded first, and a rooted right part
            /// replaces root in Path.Combine. The Uri round trip turns the combined absolute path
            /// into a local path with "." and ".." segments collapsed.
            /// </summary>
            private string NormalizeCombinePath(string root, string right)
            {
                right = Environment.ExpandEnvironmentVariables(right);
                Uri uri = new Uri(Path.Combine(root, right));
                return uri.LocalPath;
            }
        }

        public class Log
        {
            public enum CustomKind
            {
                na = 0,
                FP,     // printer
                FO,     // ofd
                FM,     // memory
            }

            [System.Xml.Serialization.XmlAttribute("prefix")]
            public CustomKind CustomName;

            [System.Xml.Serialization.XmlAttribute("keep-days")]
            public int KeepDays = 7;             // days of keep

            [System.Xml.Serialization.XmlAttribute("level")]
            public LogLevel Level = LogLevel.general;

            [System.Xml.Serialization.XmlArray]
            [System.Xml.Serialization.XmlArrayItem("Custom")]
            public Log[] Customs;

            /// <summary>
            /// Returns the first Customs entry whose prefix matches kind. When there is none, it
            /// returns a fresh Log of that kind that copies this entry's KeepDays and Level. That
            /// object is not stored, so each call builds a new one and changes made to it are lost.
            /// </summary>
            public Log this[CustomKind kind]
            {
                get
                {
                    Log log = new List<Log>(Customs ?? new Log[0]).Find(l => l.CustomName == kind);
                    if (log == null)
                    {
                        log = new Log();
                        log.CustomName = kind;
                        log.Customs = null;
                        log.KeepDays = this.KeepDays;
                        log.Level = this.Level;
                    }
                    return log;
                }
            }
        }

        public class Start
        {
            public class SyncClock
            {
                [System.Xml.Serialization.XmlAttribute("max-sec-difference")]
                public int MaxSecDifference;
            }

            [System.Xml.Serialization.XmlElement("SyncClock")]
            public SyncClock SyncClockSettings;

            [System.Xml.Serialization.XmlArrayItem("File")]
            public List<string> Pictures = new List<string>();

            [System.Xml.Serialization.XmlArray("Header")]
            [System.Xml.Serialization.XmlArrayItem("Line")]
            public List<string> HeaderLines = new List<string>();
            /// <summary>
            /// When set and readable, the file's text replaces HeaderLines; FooterFile works the
            /// same way for FooterLines.
            /// </summary>
            public string HeaderFile;

            [System.Xml.Serialization.XmlArray("Footer")]
            [System.Xml.Serialization.XmlArrayItem("Line")]
            public List<string> FooterLines = new List<string>();
            public string FooterFile;

            public class Cliche : List<string>
            {
                [System.Xml.Serialization.XmlAttribute("file-path")]
                public string FilePath;

                [System.Xml.Serialization.XmlArrayItem("Line")]
                public List<string> Lines = new List<string>();
            }

            public abstract class SetParameterBase
            {
                [System.Xml.Serialization.XmlAttribute("index")]
                public int Index;

                internal abstract void Apply(EcrCtrl ecr);
            }

            public class SetParameter : SetParameterBase
            {
                [System.Xml.Serialization.XmlAttribute("value")]
                public string Value;

                internal override void Apply(EcrCtrl ecr)
                {
                    // Index is cast to a parameter code and Value is sent as text.
                    ecr.Service.SetParameter((Native.CmdExecutor.ParameterCode)Index, Value);
                }
            }

            public class SetTender : SetParameterBase
            {
                [System.Xml.Serialization.XmlAttribute("name")]
                public string Name;

                [System.Xml.Serialization.XmlAttribute("is-cash")]
                public bool IsCash;

                internal override void Apply(EcrCtrl ecr)
                {
                    // Index becomes the tender number as a byte, and IsCash selects Cash,
                    // otherwise NonCash.
                    ecr.Service.SetTender((byte)Index, new Native.CmdExecutor.TenderInfo()
                    {
                        Mode = IsCash ? Native.CmdExecutor.TenderType.Cash : Native.CmdExecutor.TenderType.NonCash,
                        Name = Name,
                    });
                }
            }

            /// <summary>
            /// The element name picks the type on deserialization: Ecr items become SetParameter
            /// and Tender items become SetTender.
            /// </summary>
            [System.Xml.Serialization.XmlArrayItem("Ecr", typeof(SetParameter))]
            [System.Xml.Serialization.XmlArrayItem("Tender", typeof(SetTender))]
            public List<SetParameterBase> Parameters = new List<SetParameterBase>();

            /// <summary>
            /// Steps run in a fixed order: clock, pictures, header, footer, then parameters. A
            /// failure in the clock, picture or SetText steps propagates to the caller. A failing
            /// parameter is logged and the loop moves on to the next one.
            /// </summary>
            internal void Apply(EcrCtrl ecrCtrl)
            {
                // Skipped when SyncClockSettings is null or MaxSecDifference is zero or negative,
                // since the lifted comparison with null is false.
                if (this.SyncClockSettings?.MaxSecDifference > 0)
                {
                    // Whole seconds, truncated, so a gap under one second gives 0 and nothing
                    // happens. With a limit of 300, a 45 second gap resets the device clock to
                    // host time, while a 400 second gap is only logged.
                    int sec = (int)Math.Abs((ecrCtrl.Info.Clock - DateTime.Now).TotalSeconds);
                    if (sec > 0)
                    {
                        if (sec < SyncClockSettings.MaxSecDifference)
                        {
                            ecrCtrl.Info.Clock = DateTime.Now;
                            ecrCtrl.LogPos.Trace($"Разница во времени между ККТ и хостом {sec} сек. устранена", EcrCtrlConfig.LogLevel.general);
                        }
                        else
                        {
                            ecrCtrl.LogPos.Trace($"Разница во времени между ККТ и хостом {sec} сек. оставлена без изменений", EcrCtrlConfig.LogLevel.general);
                        }
                    }
                }

                if (this.Pictures.Count > 0)
                {
                    ecrCtrl.Service.LoadPictures(this.Pictures.ToArray());
                }

                // File text wins over the configured lines whenever ReadClicheText returns
                // non-null. An existing empty file returns an empty string, which skips both the
                // lines and SetText.
                string headerText = ReadClicheText(ecrCtrl, this.HeaderFile) ?? string.Join(Environment.NewLine, this.HeaderLines.ToArray());
                if (headerText.Length > 0)
                    ecrCtrl.Service.Header.SetText(headerText);

                string footerText = ReadClicheText(ecrCtrl, this.FooterFile) ?? string.Join(Environment.NewLine, this.FooterLines.ToArray());
                if (footerText.Length > 0)
                    ecrCtrl.Service.Footer.SetText(footerText);

                foreach (SetParameterBase param in Parameters)
                {
                    try
                    {
                        param.Apply(ecrCtrl);
                    }
                    catch (Exception e)
                    {
                        ecrCtrl.LogPos.Trace(e);
                        continue;
                    }
                }
            }

            /// <summary>
            /// Returns null for an empty path, a missing file or any exception, which is logged.
            /// Otherwise it returns at most 600 characters taken by a single Read, so longer text
            /// is cut.
            /// </summary>
            private string ReadClicheText(EcrCtrl ecrCtrl, string filePath)
            {
                try
                {
                    if (string.IsNullOrEmpty(filePath))
                        return null;

                    if (!System.IO.File.Exists(filePath))
                        return null;

                    using (var stream = System.IO.File.OpenText(filePath))
                    {
                        char[] data = new char[600];
                        int len = stream.Read(data, 0, data.Length);

                        return new string(data, 0, len);
                    }
                }
                catch (Exception e)
                {
                    ecrCtrl.LogPos.Trace(e);
                }
                return null;
            }
        }

        public class OfdThreadSettings
        {
            [System.Xml.Serialization.XmlAttribute("enabled")]
            public bool Enabled = true;
        }

        public class ReceiptEntryCfg
        {
            public class DetectBsiCfg
            {
                [System.Xml.Serialization.XmlAttribute("enabled")]
                public bool Enabled = true;

                /// <summary> сканируемые боди кода не дестанут </summary>
                [System.Xml.Serialization.XmlElement("Exclude")]
                public string[] Excludes = new string[] { "BsiGS1Ucc128", "BsiGS1Qr", "BsiGS1Databar", "BsiITF14", "BsiEAN13", "BsiEAN8", };
            }

            public DetectBsiCfg DetectBsi = new DetectBsiCfg();
        }

        /// <summary>
        /// Pairs a document tag from the doc-tag attribute with a list of tags read from Tag
        /// elements.
        /// </summary>
        public class FdOptionalRequisites
        {
            [System.Xml.Serialization.XmlAttribute("doc-tag")]
            public Draveren.Model.TLVTag docTag;

            [System.Xml.Serialization.XmlArrayItem("Tag")]
            public List<Draveren.Model.TLVTag> Optionals;
        }

        public class Helper
        {
            readonly EcrCtrlConfig _cfg;
            Dictionary<string, string> _bsiMap = new Dictionary<string, string>();

            /// <summary>
            /// Fills _bsiMap from a fixed prefix-to-name table. Dictionary.Add throws on a repeated
            /// prefix, so every key in the table must stay unique.
            /// </summary>
            internal Helper(EcrCtrlConfig cfgInstance)
            {
                _cfg = cfgInstance;
                foreach (var pair in new[]{
                        new {key = "]C1", value = "BsiGS1Ucc128"},     // сканер АТОЛ 5200
                        new {key = "]Q3", value = "BsiGS1Qr"},         // сканер АТОЛ 7205
                        new {key = "]e0", value = "BsiGS1Databar"},    // сканер АТОЛ ?
                        new {key = "]I1", value = "BsiITF14"},         // сканер АТОЛ 7205
                        new {key = "]dx", value = "BsiEgais30"},       // ? АТОЛ 2108 model
                        new {key = "]Lx", value = "BsiEgais20"},       // ? АТОЛ 2108 model
                        new {key = "]E0", value = "BsiEAN13"},         // сканер АТОЛ 5200
                        new {key = "]E4", value = "BsiEAN8"},          // сканер АТОЛ 5200

                        new {key = "\x1d", value = "BsiCustomGS1DataMatrix"},  // ? АТОЛ 5200 предположительно при детекте
                        new {key = "]d2", value = "BsiGS1DataMatrix"},         // ? АТОЛ 5200 предположительно при детекте
                        new {key = "]dt", value = "BsiTabacoBox"},             // сканер АТОЛ 7205
                        new {key = "]Xr", value = "BsiRFIDFurs"},              // ? АТОЛ 2108 model

                         })
                {
                    _bsiMap.Add(pair.key, pair.value);
                }
            }

            /// <summary>
            /// Unknown prefixes give false. For known ones the result is Enabled XOR excluded: with
            /// Enabled true a prefix is on unless its name is in Excludes, and with Enabled false
            /// only the listed names are on. So "]E0" maps to BsiEAN13, which is in the default
            /// Excludes, and gives false by default.
            /// </summary>
            internal bool BsiEnabled(string bsi)
            {
                if (!_bsiMap.ContainsKey(bsi))
                    return false;

                string bsiName = _bsiMap[bsi];

                bool excluded = new List<string>(_cfg.ReceiptEntry.DetectBsi.Excludes).Find(e => e == bsiName) != null;

                return _cfg.ReceiptEntry.DetectBsi.Enabled ^ excluded;
            }
        }
    }
}
