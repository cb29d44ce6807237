/*
 * Turns device commands into request frames, sends them through one EcrPort and parses the
 * replies. Every command goes through Run, which writes a command byte, lets a callback append the
 * parameters, and exchanges the frame while holding a lock on the port. Run treats the first reply
 * byte as the return code and hands back a reader over the rest. Fiscal storage queries travel
 * inside the FsExchange command, and FsRead parses their answers into typed results. Numbers are
 * little-endian as BinaryWriter writes them, strings are code page 866 with a ushort length
 * prefix, dates take six bytes, and amounts are 64-bit counts of hundredths.
 */
using System;
using System.IO;
using System.Text;
using Fs.Native;

namespace Draveren.Native
{
    /// <summary>Команды ККТ: кодирование параметров и разбор ответов</summary>
    public partial class CmdExecutor
    {
        /// <summary>
        /// These numbers differ from Model.VatCode; for example, NoVat is 4 here and 6 there.
        /// Converting between the two needs a mapping by name, not a cast.
        /// </summary>
        public enum VatCodeType : byte
        {
            Vat18 = 1,
            Vat10 = 2,
            Vat0 = 3,
            NoVat = 4,
            Vat18Included = 5,
            Vat10Included = 6,
        }

        public enum TenderCode : byte
        {
            Cash = 0,
            NonCash1 = 1,
            PrePaid = 5,
            PostPaid = 6,
            Other = 7,
            /// <summary>
            /// Max shares the value 7 with Other and marks the highest code.
            /// </summary>
            Max = 7,
        }

        public enum TenderType : byte
        {
            Cash = 0,
            NonCash = 1,
            Advance = 2,
            Credit = 3,
            Barter = 4,
        }

        public enum NFDocType : byte
        {
            ServiceDoc = 0,
            Income = 1,
            Outcome = 2,
            Report = 3,
        }

        /// <summary>
        /// Flags combine, so Cut | Feed is sent as the byte 6.
        /// </summary>
        [Flags]
        public enum DocEndMode : byte
        {
            Default = 0,
            ServiceDefault = 1,
            Cut = 2,
            Feed = 4,
        }

        [Flags]
        public enum DocBeginMode : byte
        {
            Print = 0,
            NoPrint = 128,
        }

        /// <summary>
        /// The value is the 32-bit status word read as bits. For example, 0x180 is Registred |
        /// ShiftOpened.
        /// </summary>
        [Flags]
        public enum Status : uint
        {
            NotSpecified = 0,
            FWError = 1,
            HWError = 2,
            NoFs = 4,
            FsCollision = 8,
            FsBlocked = 16,
            ClockSet = 32,
            IdSet = 64,
            Registred = 128,
            ShiftOpened = 256,
            ShiftOver = 512,
            FDocOpened = 1024,
            NDocOpened = 2048,
            CoverOpened = 4096,
            PaperOut = 8192,
            NoPrinter = 16384,
            NoPrinterRespond = 32768,
        }

        public enum ParameterCode : ushort
        {
            FfdVersion = 1,
            FpdCheckUrl = 2,
            Vat_1102_1106 = 3,
        }

        public enum PrintTextMode : byte
        {
            Regular = 0,
        }

        public class TenderInfo
        {
            public TenderType Mode;
            public string Name;
        }

        public class HexData
        {
            public byte[] bytes;
        }

        public class RegInfo
        {
            public Fs.Native.RegInfo ArchiveReg;
            public HexData HData;
            public RegModeExType ModeExt;
            public string OwnerName;
            public string OfdTaxId;
            public string Address;
        }

        public class EcrModelInfo
        {
            public string Id;
            public string Model;
            public FactoryVersion FV;
        }

        public class FootLineData
        {
            public string Text;
        }

        public class DocAddItemResult
        {
            public decimal Cost;
            public decimal Tax;
        }

        public class DocEndRetuns
        {
            public IFiscalRequisite Freq;
        }

        /// <summary>Кодировка текста ККТ</summary>
        public static Encoding Encoding { get { return Encoding.GetEncoding(866); } }

        /// <summary>
        /// Run uses the port as its lock object, so exchanges through the same port never
        /// interleave.
        /// </summary>
        private readonly EcrPort _port;

        internal CmdExecutor(EcrPort port, ILogWriter log)
        {
            _port = port;
            LogPos = log;
        }

        internal ILogWriter LogPos { get; private set; }

        /// <summary>
        /// The reply fields are read in this order: id string, model string, firmware type and
        /// build as ushorts, then the hardware type byte.
        /// </summary>
        public EcrModelInfo CmdGetModel()
        {
            var r = Run(EcrCommand.GetModel);
            return new EcrModelInfo
            {
                Id = ReadStr(r),
                Model = ReadStr(r),
                FV = new FactoryVersion { FwType = r.ReadUInt16(), FwBuild = r.ReadUInt16(), HwType = r.ReadByte() },
            };
        }

        public Status CmdGetStatus()
        {
            return (Status)Run(EcrCommand.GetStatus).ReadUInt32();
        }

        public DateTime CmdGetClock()
        {
            return ReadDt(Run(EcrCommand.GetClock));
        }

        public void CmdSetClock(DateTime value)
        {
            Run(EcrCommand.SetClock, w => WriteDt(w, value));
        }

        public string CmdGetParam(ParameterCode code)
        {
            return ReadStr(Run(EcrCommand.GetParam, w => w.Write((ushort)code)));
        }

        public void CmdSetParam(ParameterCode code, string value)
        {
            Run(EcrCommand.SetParam, w => { w.Write((ushort)code); WriteStr(w, value); });
        }

        public TenderInfo CmdGetTender(byte index)
        {
            var r = Run(EcrCommand.GetTender, w => w.Write(index));
            return new TenderInfo { Mode = (TenderType)r.ReadByte(), Name = ReadStr(r) };
        }

        public void CmdSetTender(byte index, TenderInfo info)
        {
            Run(EcrCommand.SetTender, w => { w.Write(index); w.Write((byte)info.Mode); WriteStr(w, info.Name); });
        }

        public ushort CmdGetCounter(ushort index)
        {
            return Run(EcrCommand.GetCounter, w => w.Write(index)).ReadUInt16();
        }

        public decimal CmdGetRegister(ushort index)
        {
            return ReadAmt(Run(EcrCommand.GetRegister, w => w.Write(index)));
        }

        public Draveren.Ecr.Shift.Info CmdGetShiftInfo()
        {
            var r = Run(EcrCommand.GetShiftInfo);
            // Object initializer assignments run in written order, and that order is the parse
            // order. The fields are the opened byte (nonzero means open), the ushort number, the
            // six-byte date, the uint last document number and the ushort counter, so reordering
            // these lines would misread the reply.
            return new Draveren.Ecr.Shift.Info
            {
                Opened = r.ReadByte() != 0,
                Number = r.ReadUInt16(),
                DT = ReadDt(r),
                LastDocNum = r.ReadUInt32(),
                DocCounter = r.ReadUInt16(),
            };
        }

        /// <summary>Текст заголовка (header = true) или подвала документа</summary>
        public void CmdSetCliche(bool header, string text)
        {
            // The selector byte is 0 for the header and 1 for the footer.
            Run(EcrCommand.SetCliche, w => { w.Write((byte)(header ? 0 : 1)); WriteStr(w, text); });
        }

        /// <summary>Печать заголовка (header = true) или подвала документа</summary>
        public void CmdPrintCliche(bool header, DocEndMode mode)
        {
            Run(EcrCommand.PrintCliche, w => { w.Write((byte)(header ? 0 : 1)); w.Write((byte)mode); });
        }

        public void CmdPrintText(PrintTextMode mode, string text)
        {
            Run(EcrCommand.PrintText, w => { w.Write((byte)mode); WriteStr(w, text); });
        }

        public void CmdPrintBarcode(byte[] prtData)
        {
            Run(EcrCommand.PrintBarcode, w => WriteBytes(w, prtData));
        }

        public void CmdLoadLogo(byte[] data)
        {
            // Sends the data in pieces of FwChunkSize bytes, each with the total length, its
            // offset and its count. 10000 bytes go out as 4096 at 0, 4096 at 4096 and 1808 at
            // 8192. Empty data sends nothing. Capturing offset is correct because Run invokes the
            // callback before the loop advances.
            for (int offset = 0; offset < data.Length; offset += FwChunkSize)
            {
                int count = Math.Min(FwChunkSize, data.Length - offset);
                Run(EcrCommand.LoadLogo, w => { w.Write((uint)data.Length); w.Write((uint)offset); w.Write((ushort)count); w.Write(data, offset, count); });
            }
        }

        public void CmdOpenDrawer(int drawer)
        {
            // Only the low byte of drawer is sent, so 257 arrives as 1.
            Run(EcrCommand.OpenDrawer, w => w.Write((byte)drawer));
        }

        public void CmdXReport(DocEndMode mode)
        {
            Run(EcrCommand.XReport, w => w.Write((byte)mode));
        }

        public void CmdNFDocOpen(NFDocType docType, bool print, string title)
        {
            // A null title is sent as an empty string, which has a zero length prefix.
            Run(EcrCommand.NFDocOpen, w => { w.Write((byte)docType); w.Write((byte)(print ? 1 : 0)); WriteStr(w, title ?? string.Empty); });
        }

        public void CmdNFDocClose(DocEndMode mode)
        {
            Run(EcrCommand.NFDocClose, w => w.Write((byte)mode));
        }

        public void CmdDocAbort(DocEndMode mode)
        {
            Run(EcrCommand.DocAbort, w => w.Write((byte)mode));
        }

        public void CmdRestartFS(int delayMs)
        {
            // The delay is sent as a ushort, so only 0 to 65535 ms fit as given.
            Run(EcrCommand.RestartFS, w => w.Write((ushort)delayMs));
        }

        public StatusData CmdFnGetStatus()
        {
            return FsRead(FsCmd.GetStatus, new StatusData());
        }

        public DateTime CmdFnGetExpd()
        {
            return FsRead(FsCmd.GetDateEnd, new DateEndData()).DateEnd;
        }

        public VersionData CmdFnGetVersion()
        {
            return FsRead(FsCmd.GetVersion, new VersionData());
        }

        public OfdStatus CmdFnExchStatus()
        {
            return FsRead(FsCmd.OfdGetStatus, new OfdStatus());
        }

        /// <summary>Команда ФН через ККТ</summary>
        internal FsAnswer CmdFsExchange(FsCmd cmd, byte[] data, out byte[] answer)
        {
            // The data follows the FS command byte with no length prefix. Run has already removed
            // the device return code, so the next byte read is the fiscal storage's own return
            // code.
            var r = Run(EcrCommand.FsExchange, w => { w.Write((byte)cmd); w.Write(data); });
            var rc = (FsAnswer)r.ReadByte();
            // What remains after that code is the storage's answer data. The stream's length
            // counts only the payload that Run exposed.
            answer = r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position));
            return rc;
        }

        /// <summary>Запрос ФН без параметров; ответ ФН разбирается в result (поля - в журнал данных), ответ ФН с ошибкой - RetCodeException</summary>
        private T FsRead<T>(FsCmd cmd, T result)
        {
            byte[] answer;
            // Queries routed through FsRead carry no data.
            FsAnswer rc = CmdFsExchange(cmd, new byte[0], out answer);
            if (rc != FsAnswer.Success)
                throw new RetCodeException(cmd, (int)rc);
            var sd = new FsSessionData();
            // ReadTo fills result and records every field in sd for the log. The log line below is
            // written only after a successful parse.
            new DataReader(new MemoryStream(answer)).ReadTo(result, sd);
            LogPos.Trace(answer, string.Format("ФН {0}: {1}{2}{3}", cmd, rc, Environment.NewLine, sd));
            return result;
        }

        /// <summary>Команда ККТ: запрос пишется в журнал данных, ответ с ненулевым кодом возврата - RetCodeException</summary>
        private BinaryReader Run(EcrCommand cmd, Action<BinaryWriter> args = null)
        {
            var request = new MemoryStream();
            var w = new BinaryWriter(request);
            w.Write((byte)cmd);
            // With no callback, the request is just the command byte.
            args?.Invoke(w);

            byte[] answer;
            // The lock also covers both log calls, so request and reply lines of concurrent
            // commands stay adjacent.
            lock (_port)
            {
                LogPos.Trace(request.ToArray(), "-> " + cmd);
                answer = _port.Exchange(request.ToArray());
                LogPos.Trace(answer, "<- " + cmd);
            }
            // An empty reply has no return code to inspect, so it raises EcrException instead of
            // RetCodeException.
            if (answer.Length == 0)
                throw new EcrException(string.Format("Пустой ответ ККТ на команду {0}", cmd));
            if (answer[0] != 0)
                throw new RetCodeException(cmd, answer[0]);
            // The reader starts after the return code. A reply of 00 05 00 yields a reader at 05
            // 00.
            return new BinaryReader(new MemoryStream(answer, 1, answer.Length - 1));
        }

        private static void WriteStr(BinaryWriter w, string text)
        {
            // text must not be null, because Encoding.GetBytes rejects null.
            WriteBytes(w, Encoding.GetBytes(text));
        }

        private static void WriteBytes(BinaryWriter w, byte[] data)
        {
            // The length prefix is a ushort, so it can describe at most 65535 bytes.
            w.Write((ushort)data.Length);
            w.Write(data);
        }

        private static void WriteDt(BinaryWriter w, DateTime dt)
        {
            // Each field takes one byte, and a year of 2000+n is sent as n. Only years 2000 to
            // 2255 fit.
            w.Write(new byte[] { (byte)(dt.Year - 2000), (byte)dt.Month, (byte)dt.Day, (byte)dt.Hour, (byte)dt.Minute, (byte)dt.Second });
        }

        private static void WriteAmt(BinaryWriter w, decimal amount)
        {
            // Math.Round on a decimal rounds half to even. 45.50 becomes 4550, and 1.005 becomes
            // 100.5 and then 100.
            w.Write((long)Math.Round(amount * 100));
        }

        private static string ReadStr(BinaryReader r)
        {
            // Reads a ushort length, then that many bytes, and decodes them as code page 866.
            return Encoding.GetString(r.ReadBytes(r.ReadUInt16()));
        }

        private static DateTime ReadDt(BinaryReader r)
        {
            byte[] b = r.ReadBytes(6);
            // The DateTime constructor throws ArgumentOutOfRangeException on impossible fields,
            // such as a month byte of 0.
            return new DateTime(2000 + b[0], b[1], b[2], b[3], b[4], b[5]);
        }

        private static decimal ReadAmt(BinaryReader r)
        {
            // The value is in hundredths, so 455 becomes 4.55.
            return r.ReadInt64() / 100m;
        }
    }
}
