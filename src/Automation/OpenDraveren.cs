/*
 * PowerShell cmdlets that open, list, close and connect to cash-register controllers, read and
 * write their parameters, load pictures and cliché text, and inspect or flash firmware packages.
 * The cmdlets that act on a device take REcr objects from the pipeline, so the output of the open,
 * get and connect cmdlets can be piped straight into them. The open, get and close cmdlets share
 * the local instance table held by Fw16Getter. Most device cmdlets report a failing device with
 * WriteError, so the remaining pipeline input is still processed.
 */
using Draveren.Remoting;
using System;
using System.IO;
using System.Collections.Generic;
using System.Management.Automation;

namespace Draveren.Automation
{
    /// <summary>
    /// https://msdn.microsoft.com/en-us/library/dd878291.aspx
    /// Advanced Function Syntax
    /// </summary>

	#region Init

	[Cmdlet(VerbsCommon.Open, "Draveren")]
    public class OpenDraveren : Cmdlet
    {
        [Parameter(Mandatory=false)]
        public byte Port;

        [Parameter(Mandatory = false)]
        public string Name = "default";

        /// <summary>
        /// A Port above 0 opens that serial port, which LocalOpen drives at 57600 baud; 0, the
        /// default, opens by Name instead. As a byte, Port only takes values from 0 to 255.
        /// </summary>
        protected override void ProcessRecord()
        {
            REcr result;
            if (Port > 0)
            {
                result = Fw16Getter.LocalOpen(Port);
            }
            else
            {
                result = Fw16Getter.LocalOpen(Name);
            }

            WriteObject(new REcr[] { result }, true);
        }
    }

    [Cmdlet(VerbsCommon.Get, "Draveren")]
    public class GetDraveren : Cmdlet
    {
            [Parameter(Mandatory = false)]
            public string ConnectionId;

            /// <summary>
            /// Without -ConnectionId every open local instance is written, one per pipeline object.
            /// </summary>
            protected override void ProcessRecord()
            {
                WriteObject(Fw16Getter.LocalGet(ConnectionId), true);
            }
    }

    [Cmdlet(VerbsCommon.Close, "Draveren")]
    public class CloseDraveren : Cmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public REcr REcr;

        /// <summary>
        /// A failure here, such as an unknown ConnectionId, is not caught and stops the pipeline.
        /// The closed REcr is only named in the message, not written back.
        /// </summary>
        protected override void ProcessRecord()
        {
            Fw16Getter.LocalClose(REcr.ConnectionId);

            WriteObject($"Closed {REcr}");
        }
    }
    #endregion

    [Cmdlet(VerbsCommunications.Connect, "Draveren")]
    public class ConnectToDraveren : Cmdlet
    {
        [Parameter(Mandatory = false, Position = 0)]
        public string Address { get; set; } = "localhost";

        [Parameter(Mandatory = false, Position = 1)]
        public int Wait { get; set; } = DefaultWait;

        private const int DefaultWait = 5;
        /// <summary>
        /// The warning appears only when Wait differs from 5 and Address is not "*", because Wait
        /// is used only for discovery.
        /// </summary>
        protected override void BeginProcessing()
        {
            if (Address != "*" && Wait != DefaultWait)
            {
                WriteWarning("Параметр Wait иммет смысл только для Address *");
            }
        }

        protected override void ProcessRecord()
        {
            var result = Fw16Getter.Connect(Address, Wait);
            // Only the first element is fetched to test for emptiness; WriteObject then walks the
            // result again, which works because Connect returns a List. Finding no hosts ends the
            // cmdlet with an error.
            if (!result.GetEnumerator().MoveNext())
            {
                throw new Exception("По адресу [" + Address + "] нет подключений к ККТ");
            }

            WriteObject(result, true);
        }

    }

    [Cmdlet(VerbsCommon.Get, "Fw16Parameter")]
    public class GetFw16Parameter : Cmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public REcr REcr;
        
        [Parameter(Mandatory = true, Position = 0)]
        public uint Index { get; set; }

        /// <summary>
        /// Errors are written as non-terminating, so the next piped REcr is still read.
        /// </summary>
        protected override void ProcessRecord()
        {
            try
            {
                string val = REcr.GetParameter(Index);
                WriteObject(new { Index = Index, Value = val });
            }
            catch (Exception cex)
            {
                WriteError(new ErrorRecord(cex, "GetFw16Parameter", ErrorCategory.InvalidResult, REcr));
            }
        }
    }

    [Cmdlet(VerbsCommon.Set, "Fw16Parameter")]
    public class SetFw16Parameter : Cmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public REcr REcr;

        [Parameter(Mandatory = true, Position = 0)]
        public uint Index { get; set; }
        
        [Parameter(Mandatory = true, Position = 1)]
        public string Value { get; set; }

        /// <summary>
        /// The old value is read first; if that read fails, SetParameter is never called.
        /// CurrentValue reports the requested Value, not a value read back from the device.
        /// </summary>
        protected override void ProcessRecord()
        {
            try
            {
                string oldVal = REcr.GetParameter(Index);
                REcr.SetParameter(Index, Value);
                WriteObject(new { Name = REcr, BeforeValue = oldVal, CurrentValue = Value });
            }
            catch (Exception cex)
            {
                WriteError(new ErrorRecord(cex, "SetFw16Parameter", ErrorCategory.InvalidResult, REcr));
            }
        }
    }

    [Cmdlet(VerbsData.ConvertTo, "Fw16Pictures")]
    public class ConvertToFw16Pictures : Cmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public FileInfo FileInfo;

        /// <summary>
        /// Accepted files collected across all pipeline records; BeginProcessing creates both lists
        /// before the first record arrives.
        /// </summary>
        private List<FileInfo> _fileInfos;
        private List<string> _knownExtensions;

        protected override void BeginProcessing()
        {
            _fileInfos = new List<FileInfo>();
            _knownExtensions = new List<string>( new[] {
                ".bmp", ".png", ".pim"
            } );
        }

        protected override void ProcessRecord()
        {
            // The extension check ignores case, so "LOGO.PNG" passes. A file with another
            // extension or one that does not exist only produces a warning and is left out of the
            // output.
            if (_knownExtensions.FindIndex(ext => string.Equals(ext, FileInfo.Extension, StringComparison.OrdinalIgnoreCase)) < 0)
            {
                WriteWarning($"Не поддерживаемое расширение имени фала [{FileInfo}]");
                return;
            }

            if (!FileInfo.Exists)
            {
                WriteWarning($"Файл не найден [{FileInfo}]");
                return;
            }

            _fileInfos.Add(FileInfo);
        }

        /// <summary>
        /// Runs once after all input, converting every accepted file in pipeline order in a single
        /// call.
        /// </summary>
        protected override void EndProcessing()
        {
            var utilsObj = new PictureUtilite(null);

            var names = new List<string>();
            foreach (var fi in _fileInfos)
            {
                names.Add(fi.FullName);
            }

            var data = utilsObj.BuildPicturesData(names.ToArray(), 576);
            // The result is written as one object rather than unrolled into its elements.
            WriteObject(data, false);
        }
    }

    [Cmdlet(VerbsCommunications.Write, "Fw16Pictures")]
    public class WriteFw16Pictures : Cmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public REcr REcr;

        [Parameter(Mandatory = true, Position = 0)]
        public byte[] Data;

        /// <summary>
        /// The same Data is loaded into each piped REcr, and a failure on one device does not stop
        /// the next.
        /// </summary>
        protected override void ProcessRecord()
        {
            try
            {
                REcr.LoadPictures(Data);
                WriteObject($"{REcr} загружено успешно");
            }
            catch (Exception cex)
            {
                WriteError(new ErrorRecord(cex, "Fw16Pictures", ErrorCategory.InvalidResult, REcr));
            }
        }
    }

    [Cmdlet(VerbsCommon.Set, "Fw16Cliche")]
    public class SetFw16Cliche : Cmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public REcr REcr;

        [Parameter(Mandatory = false, Position = 0)]
        public FileInfo Source;
        [Parameter(Mandatory = false)]
        public string Text;
        [Parameter]
        public SwitchParameter Footer;
        [Parameter]
        public SwitchParameter Print;

        /// <summary>
        /// Runs once before any pipeline input, so the text settled here goes to every piped REcr.
        /// A Source file replaces -Text: it must be at most 1140 bytes and its text at most 570
        /// characters. For example, 600 one-byte characters pass the size check but fail the length
        /// check.
        /// </summary>
        protected override void BeginProcessing()
        {
            if (Source != null)
            {
                if (Source.Length > 1140)
                {
                    throw new Exception($"Размер файла {Source.Name} первышает {1140}");
                }
                Text = File.ReadAllText(Source.FullName);

                if (Text.Length > 570)
                {
                    throw new Exception($"Длина текста в файле {Source.Name} первышает {570}");
                }
            }

            // With neither Source nor Text the device receives an empty string, never null.
            if (Text == null)
            {
                Text = string.Empty;
            }
        }

        protected override void ProcessRecord()
        {
            try
            {
                // The second argument is true unless -Footer is given.
                REcr.SetClicheText(Text, !Footer, Print);

                WriteObject($"{REcr} установлено");
            }
            catch (Exception cex)
            {
                WriteError(new ErrorRecord(cex, "SetFw16Cliche", ErrorCategory.InvalidResult, REcr));
            }
        }
    }

    /// <summary>
    /// Read-only view of a firmware package file: the constructor loads and parses the whole file,
    /// and the properties only read the parsed package.
    /// </summary>
    public class Fw16CodeInfo
    {
        FileInfo _fi;
        Native.FwPackage _fw;

        internal Fw16CodeInfo(FileInfo fi)
        {
            _fi = fi;

            // The size is taken in whole kilobytes and must be 50 to 1024. For example, 51,199
            // bytes gives 49 and is rejected, and 51,200 gives 50 and is accepted. Likewise
            // 1,049,599 bytes gives 1024 and is accepted, while 1,049,600 gives 1025 and is
            // rejected.
            long len = _fi.Length / 1024;
            if (len > 1024 || len < 50)
            {
                throw new Exception("Не ожидаемый размер файла пакета обновления");
            }

            byte[] data = File.ReadAllBytes(fi.FullName);
            _fw = new Native.FwPackage(data);
        }

        /// <summary>
        /// The names differ from the package fields they expose: HwCode is Board, FwMajor is Type
        /// and FwMinor is Build.
        /// </summary>
        public int HwCode
        {
            get
            {
                return _fw.Board;
            }
        }

        public int FwMajor
        {
            get
            {
                return _fw.Type;
            }
        }

        public int FwMinor
        {
            get
            {
                return _fw.Build;
            }
        }

        public string Author
        {
            get
            {
                return _fw.Creator;
            }
        }

        /// <summary>
        /// Length of the first firmware image in the package; HasEtalon is true when the package
        /// holds more than one.
        /// </summary>
        public int Size
        {
            get
            {
                return _fw.Firmwares[0].Length;
            }
        }

        public bool HasEtalon
        {
            get
            {
                return _fw.FirmwaresCount > 1;
            }
        }

        public string Serials
        {
            get
            {
                return SerialsInfoText(_fw.Serials);
            }
        }

        /// <summary>
        /// Null or empty gives "Any"; otherwise at most three serials are joined with ", ",
        /// followed by a count of the rest. For example, serials a to e give "a, b, c... and 2
        /// more".
        /// </summary>
        private string SerialsInfoText(List<string> serials)
        {
            if (serials == null || serials.Count == 0)
            {
                return "Any";
            }

            string res = "";
            for (int i = 0; i < serials.Count && i < 3; i++)
            {
                if (i > 0) res += ", ";
                res += serials[i];
            }

            if (3 < serials.Count)
            {
                res += $"... and {serials.Count - 3} more";
            }

            return res;
        }

        public bool Protected
        {
            get
            {
                return _fw.Protected;
            }
        }

        public bool ResetRequired
        {
            get
            {
                return _fw.ResetRequired;
            }
        }
    }

    [Cmdlet(VerbsCommon.Get, "Fw16CodeInfo")]
    public class GetFw16CodeInfo : Cmdlet
    {
        [Parameter(Mandatory = true, Position = 0)]
        public FileInfo Fw16File;

        protected override void ProcessRecord()
        {
            WriteObject(new Fw16CodeInfo(Fw16File));
        }
    }

    [Cmdlet(VerbsData.Update, "Draveren")]
    public class UpdateDraveren : Cmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public REcr REcr;

        [Parameter(Mandatory = true, Position = 0)]
        public FileInfo Fw16File;

        [Parameter]
        public SwitchParameter IgnoreMajor = false;
        [Parameter]
        public SwitchParameter IgnoreMinor = false;

        [Parameter(Mandatory = false)]
        [AllowNull]
        public string Password;

        /// <summary>
        /// Both checks run once before any pipeline input and end the cmdlet with an error, so no
        /// device is touched when the file is missing or lacks the .draveren extension, compared
        /// ignoring case.
        /// </summary>
        protected override void BeginProcessing()
        {
            if (!Fw16File.Exists)
            {
                throw new FileNotFoundException("Файл не найден", Fw16File.FullName);
            }

            if (!Fw16File.Extension.Equals(".draveren", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Файл должен иметь расширение .draveren");
            }
        }

        protected override void ProcessRecord()
        {
            try
            {
                WriteObject($"Начинаем обновлять {REcr} ...");
                // The third and fourth arguments invert the switches, and IgnoreMajor clears both.
                // With neither switch both are true, with only -IgnoreMinor they are true and
                // false, and with -IgnoreMajor both are false.
                Service.FwUpdate(REcr, Fw16File.FullName, !IgnoreMajor, !IgnoreMajor && !IgnoreMinor, Password);

                WriteObject($"{REcr} обновлено успешно");

                // Reconnect runs only after a successful update, and the same REcr object is
                // written again for later pipeline stages.
                REcr.Reconnect();
                WriteObject(REcr);
            }
            catch (Exception cex)
            {
                WriteError(new ErrorRecord(cex, @"FwUpdateError", ErrorCategory.InvalidResult, REcr));
            }
        }
    }
}
