/*
 * Wraps each fiscal-storage command as one FsCmd exchange carried by the cash register's
 * FsExchange command. Every public method builds an argument object and passes it to Exchange
 * together with a freshly created answer object. It returns the FS result code rather than
 * throwing on a non-success code. Exchange serializes the argument, sends it, fills the answer
 * only on Success and logs the raw reply with the decoded fields. Multi-step operations such as
 * begin/add/end or begin read/next/end depend on callers issuing commands in that order; the class
 * keeps no state besides the command executor.
 */
using System;
using System.IO;
using Draveren.Model;
using Fs.Native;

namespace Draveren.Native
{
    /// <summary>Команды ФН, передаваемые через ККТ</summary>
    public class FsDirect : IArchive, ILifecycle2, IWork, IService, IDocData, IOfd
    {
        /// <summary>
        /// Channel for FsExchange and for the data log.
        /// </summary>
        private readonly CmdExecutor _commands;

        /// <summary>
        /// Argument and answer shapes for Exchange: their fields are what DataWriter writes and
        /// ReadTo fills for each command.
        /// </summary>
        private class NumberArg { public uint Number; }
        private class ByteArg { public byte Value; }
        private class TagArg { public ushort Tag; }
        private class RegTagArg { public byte RegNum; public ushort Tag; }
        private class TypeArg { public RegistrationType Type; }
        private class DateArg { public DateTime DT; }
        private class BytesArg { public byte[] Data; }
        private class CounterAnswer { public ushort Counter; }
        private class LengthAnswer { public ushort Length; }
        private class ReadArg { public ushort Offset; public ushort Length; }
        private class FsIdAnswer { [ASCII(16)] public string FsId; }
        private class RegStatAnswer { [DateOnly] public DateTime Expired; public byte RegCountRemains; public byte RegCount; }

        internal FsDirect(CmdExecutor commands)
        {
            _commands = commands;
        }

        /// <summary>Одна команда ФН: данные пишутся WriteClass, ответ читается ReadTo, обмен пишется в журнал данных</summary>
        private FsAnswer Exchange(FsCmd cmd, object data, object answer)
        {
            // One session object is shared by the writer and the reader, and its text is appended
            // to the log line.
            var sd = new FsSessionData();
            var request = new MemoryStream();
            // Commands without arguments send an empty payload.
            if (data != null)
                new DataWriter(request).WriteClass(data, sd);
            byte[] reply;
            FsAnswer rc = _commands.CmdFsExchange(cmd, request.ToArray(), out reply);
            // The answer is parsed only on Success; otherwise the caller's answer object stays as
            // constructed, so out objects hold defaults rather than being null.
            if (rc == FsAnswer.Success && answer != null)
                new DataReader(new MemoryStream(reply)).ReadTo(answer, sd);
            // Logged whatever the result, with the raw reply bytes.
            _commands.LogPos.Trace(reply, string.Format("ФН {0}: {1}{2}{3}", cmd, rc, Environment.NewLine, sd));
            return rc;
        }

        #region IArchive
        public FsAnswer GetDocument(uint number, out ArchiveDoc doc)
        {
            // Assigning the out value inside the call gives the caller a non-null object even when
            // the FS answers with an error; the same pattern is used throughout.
            return Exchange(FsCmd.GetDocument, new NumberArg { Number = number }, doc = new ArchiveDoc());
        }
        public FsAnswer GetAcknowledge(uint number, out ArcAck ack)
        {
            return Exchange(FsCmd.GetAcknowledge, new NumberArg { Number = number }, ack = new ArcAck());
        }
        public FsAnswer GetNoAckCounter(out ushort counter)
        {
            var a = new CounterAnswer();
            // Counter stays 0 unless the exchange succeeds.
            var rc = Exchange(FsCmd.GetNoAckCounter, null, a);
            counter = a.Counter;
            return rc;
        }
        public FsAnswer GetRegistration(out RegInfo reg)
        {
            // Without a number the request has no payload; the overload below sends the
            // registration number as one byte with the same command.
            return Exchange(FsCmd.GetRegistration, null, reg = new RegInfo());
        }
        public FsAnswer GetRegistration(byte regNum, out RegChangeInfo reg)
        {
            return Exchange(FsCmd.GetRegistration, new ByteArg { Value = regNum }, reg = new RegChangeInfo());
        }
        public FsAnswer GetRegParam(ushort tag, out TLV<TLVTag> data)
        {
            return Exchange(FsCmd.GetRegParam, new TagArg { Tag = tag }, data = new TLV<TLVTag>());
        }
        public FsAnswer GetRegParam(byte regNum, ushort tag, out TLV<TLVTag> data)
        {
            return Exchange(FsCmd.GetRegParam, new RegTagArg { RegNum = regNum, Tag = tag }, data = new TLV<TLVTag>());
        }
        public FsAnswer BeginReadDocument(uint fiscalNumber, out TLV<TLVTag> header)
        {
            return Exchange(FsCmd.BeginReadDocument, new NumberArg { Number = fiscalNumber }, header = new TLV<TLVTag>());
        }
        public FsAnswer NextReadDocument(out TLV<TLVTag> documentPart)
        {
            return Exchange(FsCmd.NextReadDocument, null, documentPart = new TLV<TLVTag>());
        }
        public FsAnswer BeginReadReg(byte regNum)
        {
            // Sends only the registration number and reads no answer; NextReadReg then reads the
            // records with its own command.
            return Exchange(FsCmd.GetRegParam, new ByteArg { Value = regNum }, null);
        }
        public FsAnswer NextReadReg(out TLV<TLVTag> req)
        {
            return Exchange(FsCmd.NextRegParam, null, req = new TLV<TLVTag>());
        }
        public FsAnswer Reset(byte code)
        {
            return Exchange(FsCmd.Reset, new ByteArg { Value = code }, null);
        }
        #endregion

        #region ILifecycle, ILifecycle2
        public FsAnswer BeginRegistration(RegistrationType type)
        {
            // Only opens the document; the matching End call carries the registration data and
            // returns the requisites.
            return Exchange(FsCmd.BeginRegistration, new TypeArg { Type = type }, null);
        }
        public FsAnswer EndRegistration(RegistrationData data, out FdRequisiteBase requisite)
        {
            return Exchange(FsCmd.EndRegistration, data, requisite = new FdRequisiteBase());
        }
        public FsAnswer EndRegChange(RegChangeData data, out FdRequisiteBase requisite)
        {
            // Same FS command as EndRegistration; only the type of the serialized data differs.
            return Exchange(FsCmd.EndRegistration, data, requisite = new FdRequisiteBase());
        }
        public FsAnswer BeginClose()
        {
            return Exchange(FsCmd.BeginClose, null, null);
        }
        public FsAnswer EndClose(CloseData data, out FdRequisiteBase requisite)
        {
            return Exchange(FsCmd.EndClose, data, requisite = new FdRequisiteBase());
        }
        public FsAnswer BeginRegistrationEx(RegistrationType type)
        {
            // Extended counterpart of BeginRegistration; it finishes with EndRegistrationEx or
            // EndRegChangeEx.
            return Exchange(FsCmd.BeginRegistrationEx, new TypeArg { Type = type }, null);
        }
        public FsAnswer EndRegistrationEx(RegistrationDataEx data, out FdRequisiteBase requisite)
        {
            return Exchange(FsCmd.EndRegistrationEx, data, requisite = new FdRequisiteBase());
        }
        public FsAnswer EndRegChangeEx(RegChangeDataEx data, out FdRequisiteBase requisite)
        {
            // Same FS command as EndRegistrationEx, with change data instead of registration data.
            return Exchange(FsCmd.EndRegistrationEx, data, requisite = new FdRequisiteBase());
        }
        #endregion

        #region IWork
        public FsAnswer GetShiftData(out ShiftData data)
        {
            return Exchange(FsCmd.GetShiftData, null, data = new ShiftData());
        }
        public FsAnswer BeginOpenShift(DateTime dt)
        {
            // The date is the begin argument; EndOpenShift sends no data and reads the shift
            // requisite.
            return Exchange(FsCmd.BeginOpenShift, new DateArg { DT = dt }, null);
        }
        public FsAnswer EndOpenShift(out FdRequisite data)
        {
            return Exchange(FsCmd.EndOpenShift, null, data = new FdRequisite());
        }
        public FsAnswer BeginCloseShift(DateTime dt)
        {
            return Exchange(FsCmd.BeginCloseShift, new DateArg { DT = dt }, null);
        }
        public FsAnswer EndCloseShift(out FdRequisite data)
        {
            return Exchange(FsCmd.EndCloseShift, null, data = new FdRequisite());
        }
        /// <summary>
        /// Receipt and correction begins differ only in command code; both finish with EndReceipt.
        /// </summary>
        public FsAnswer BeginReceipt(DateTime dt)
        {
            return Exchange(FsCmd.BeginReceipt, new DateArg { DT = dt }, null);
        }
        public FsAnswer BeginCorrection(DateTime dt)
        {
            return Exchange(FsCmd.BeginCorrection, new DateArg { DT = dt }, null);
        }
        public FsAnswer EndReceipt(ReceiptData data, out FdRequisite requisite)
        {
            // Receipt totals are sent in the end command itself.
            return Exchange(FsCmd.EndReceipt, data, requisite = new FdRequisite());
        }
        public FsAnswer BeginReport(DateTime dt)
        {
            return Exchange(FsCmd.BeginReport, new DateArg { DT = dt }, null);
        }
        public FsAnswer EndReport(out ReportRequisite data)
        {
            return Exchange(FsCmd.EndReport, null, data = new ReportRequisite());
        }
        #endregion

        #region IService
        public FsAnswer GetStatus(out StatusData status)
        {
            // Shares its name with the OFD GetStatus below; the out type selects the overload and
            // thus the FS command.
            return Exchange(FsCmd.GetStatus, null, status = new StatusData());
        }
        public FsAnswer GetFsId(out string fsId)
        {
            var a = new FsIdAnswer();
            var rc = Exchange(FsCmd.GetFsId, null, a);
            // fsId stays null when the exchange fails.
            fsId = a.FsId;
            return rc;
        }
        public FsAnswer GetDateEnd(out DateTime date)
        {
            var a = new DateEndData();
            var rc = Exchange(FsCmd.GetDateEnd, null, a);
            // On failure date keeps DateEndData's default value.
            date = a.DateEnd;
            return rc;
        }
        public FsAnswer GetVersion(out VersionData version)
        {
            return Exchange(FsCmd.GetVersion, null, version = new VersionData());
        }
        public FsAnswer GetErrorDetails(out byte[] details)
        {
            var a = new BytesArg();
            // The byte block is read into a BytesArg, reusing the argument shape as an answer.
            var rc = Exchange(FsCmd.GetErrorDetails, null, a);
            details = a.Data;
            return rc;
        }
        public FsAnswer GetRegStat(out RegStat regStat)
        {
            var a = new RegStatAnswer();
            var rc = Exchange(FsCmd.GetDateEnd, null, a);
            // Answer fields are copied into a new RegStat whatever the result code, so on failure
            // they hold defaults.
            regStat = new RegStat { RegCountRemains = a.RegCountRemains, RegCount = a.RegCount, Expired = a.Expired };
            return rc;
        }
        #endregion

        #region IDocData
        public FsAnswer Abort()
        {
            // Cancels the document currently being built in the FS.
            return Exchange(FsCmd.AbortDocument, null, null);
        }
        public FsAnswer Add(byte[] tlvList)
        {
            // The whole TLV list goes as one byte-array argument.
            return Exchange(FsCmd.AddDocument, new BytesArg { Data = tlvList }, null);
        }
        #endregion

        #region IOfd
        public FsAnswer GetStatus(out OfdStatus status)
        {
            return Exchange(FsCmd.OfdGetStatus, null, status = new OfdStatus());
        }
        public FsAnswer SetConnected(bool connected)
        {
            // true is sent as 1, false as 0.
            return Exchange(FsCmd.OfdSetConnected, new ByteArg { Value = (byte)(connected ? 1 : 0) }, null);
        }
        public FsAnswer BeginRead(out ushort messageLength)
        {
            var a = new LengthAnswer();
            var rc = Exchange(FsCmd.OfdBeginRead, null, a);
            // messageLength is 0 when the exchange fails.
            messageLength = a.Length;
            return rc;
        }
        public FsAnswer NextRead(ushort offset, ushort length, out byte[] data)
        {
            var a = new BytesArg();
            // Offset and length select a slice of the pending message; data stays null on failure.
            var rc = Exchange(FsCmd.OfdNextRead, new ReadArg { Offset = offset, Length = length }, a);
            data = a.Data;
            return rc;
        }
        public FsAnswer AbortRead()
        {
            // AbortRead and EndRead both close a read started by BeginRead: the first after an
            // error, the second after the last part.
            return Exchange(FsCmd.OfdAbortRead, null, null);
        }
        public FsAnswer EndRead()
        {
            return Exchange(FsCmd.OfdEndRead, null, null);
        }
        public FsAnswer PutAcknowledge(byte[] data, out AcknowledgeResult result)
        {
            // The acknowledgement goes as one byte block; the result carries the reject reason and
            // the FS message.
            return Exchange(FsCmd.OfdPutAcknowledge, new BytesArg { Data = data }, result = new AcknowledgeResult());
        }
        #endregion
    }
}
