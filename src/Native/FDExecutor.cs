/*
 * Builds fiscal documents inside the fiscal storage (ФН) reached through the cash register.
 * AddDocument picks the begin command from the document tag, sends each non-empty TLV block,
 * finishes with the matching end command, then prints a service document with the result. AddFD
 * exposes only the TLV-sending step for receipts. GetPending and PutAcknowledge run the exchange
 * with the fiscal data operator: the first unsent message is read in parts, and its
 * acknowledgement is passed back. AddDocument, GetPending, PutAcknowledge and the OfdConnected
 * setter hold one monitor, so their multi-command sequences do not interleave across threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Draveren.Model;
using Fs.Native;

namespace Draveren.Native
{
    /// <summary>Формирование фискальных документов в ФН</summary>
    public class FDExecutor : IFiscalStorage
    {
        /// <summary>
        /// Owner of this executor: it supplies the FFD version, the FS serial, the FS and printer
        /// channels and the command executor used for printing.
        /// </summary>
        private readonly EcrCtrl _ecr;
        /// <summary>
        /// Lock object behind CriticalEnter/CriticalExit; Monitor is reentrant, so a thread that
        /// already holds it can enter again without blocking.
        /// </summary>
        private readonly object _critical = new object();

        internal FDExecutor(EcrCtrl ecr)
        {
            _ecr = ecr;
        }

        /// <summary>
        /// Resolved on every access rather than cached, so it uses whatever FsDirect the owner
        /// holds at call time.
        /// </summary>
        private FsDirect Fs { get { return _ecr.Draveren.FsDirect; } }

        /// <summary>
        /// Open and Close do nothing here; the FS is reached through the owner's existing link.
        /// </summary>
        public void Open() { }
        public void Close() { }
        /// <summary>
        /// Callers must pair these on the same thread, as Monitor requires for Exit.
        /// </summary>
        public void CriticalEnter() { System.Threading.Monitor.Enter(_critical); }
        public void CriticalExit() { System.Threading.Monitor.Exit(_critical); }

        /// <summary>Формирует документ в ФН по его тегу: начало, TLV документа, завершение; печатает его</summary>
        public IFiscalRequisite AddDocument(ITlvDocument document)
        {
            CriticalEnter();
            try
            {
                // Any ITlvDocument that is not a FiscalDocument throws InvalidCastException here.
                var model = (FiscalDocument)document;
                // Set before the begin choice below, which reads it.
                model._ecrFfdVersion = _ecr.Info.FfdVersion;
                // Read once and reused by begin, End and Print; its runtime type follows the tag:
                // DateTime for shift and report documents, registration or close data for
                // registration documents, ReceiptData for corrections.
                object essential = model.DocEssential;
                FsAnswer begin;
                switch (model.DocTag)
                {
                    case TLVTag.DocReg:
                    case TLVTag.DocRegChange:
                        var regType = ((RegDocument)model).RegistrationType;
                        // FFD version below 3 uses the plain begin command, 3 and above the
                        // extended one; e.g. version 2 gives BeginRegistration.
                        begin = model._ecrFfdVersion < 3 ? Fs.BeginRegistration(regType) : Fs.BeginRegistrationEx(regType);
                        break;
                    case TLVTag.DocRegClose:
                        begin = Fs.BeginClose();
                        break;
                    case TLVTag.DocOpenShift:
                        begin = Fs.BeginOpenShift((DateTime)essential);
                        break;
                    case TLVTag.DocCloseShift:
                        begin = Fs.BeginCloseShift((DateTime)essential);
                        break;
                    case TLVTag.DocReport:
                        begin = Fs.BeginReport((DateTime)essential);
                        break;
                    case TLVTag.DocReceiptCorrection:
                    case TLVTag.DocFormCorrection:
                        // Corrections take their time from the model's DT rather than from the
                        // essential data, which End instead casts to ReceiptData.
                        begin = Fs.BeginCorrection(model.DT);
                        break;
                    default:
                        // Any other tag, e.g. an ordinary receipt, is rejected before anything is
                        // sent to the FS.
                        throw new EcrException(string.Format("Документ [{0}] не формируется в ФН этой командой", Utils.EnumDescription(model.DocTag)));
                }
                // A failing begin throws here, before the inner try, so Abort is sent only once a
                // document is open in the FS.
                Check(begin);

                object answer;
                try
                {
                    AddTlv(model);
                    answer = End(model, essential);
                }
                catch
                {
                    // Cancels the open document in the FS; the result of Abort is ignored, and the
                    // original exception is rethrown with its stack kept.
                    Fs.Abort();
                    throw;
                }
                // Printing runs after End, so a print failure reaches the caller even though the
                // document is already finalized in the FS and is not aborted.
                Print(model, essential, answer);
                return Requisite(answer);
            }
            finally
            {
                CriticalExit();
            }
        }

        /// <summary>Передаёт в ФН TLV чека перед его завершением</summary>
        internal void AddFD(FiscalDocument model)
        {
            // Only the TLV step: the FFD version is set as in AddDocument, but no begin or end
            // command is issued here.
            model._ecrFfdVersion = _ecr.Info.FfdVersion;
            AddTlv(model);
        }

        private void AddTlv(FiscalDocument model)
        {
            // Empty blocks are skipped, so they send no FS command; each non-empty block is one
            // Add exchange, and a non-success code stops the loop by throwing.
            foreach (TlvAndSource tlv in ((ITlvDocument)model).TlvList)
                if (tlv.Bytes.Length > 0)
                    Check(Fs.Add(tlv.Bytes));
        }

        /// <summary>Завершает документ в ФН, возвращает ответ ФН</summary>
        private object End(FiscalDocument model, object essential)
        {
            FdRequisiteBase regReq;
            FdRequisite req;
            switch (model.DocTag)
            {
                case TLVTag.DocReg:
                case TLVTag.DocRegChange:
                    // Tested in order: RegChangeDataEx first, then RegChangeData, and anything
                    // else is cast to RegistrationData.
                    if (essential is RegChangeDataEx)
                        Check(Fs.EndRegChangeEx(CompleteEx((RegChangeDataEx)essential, (RegDocument)model), out regReq));
                    else if (essential is RegChangeData)
                        Check(Fs.EndRegChange((RegChangeData)essential, out regReq));
                    else
                        Check(Fs.EndRegistration((RegistrationData)essential, out regReq));
                    return regReq;
                case TLVTag.DocRegClose:
                    Check(Fs.EndClose((CloseData)essential, out regReq));
                    return regReq;
                case TLVTag.DocOpenShift:
                    Check(Fs.EndOpenShift(out req));
                    return req;
                case TLVTag.DocCloseShift:
                    Check(Fs.EndCloseShift(out req));
                    return req;
                case TLVTag.DocReport:
                    ReportRequisite report;
                    Check(Fs.EndReport(out report));
                    return report;
                default:
                    // End is called only from AddDocument, which rejects other tags, so the only
                    // tags reaching here are corrections, whose essential data is cast to
                    // ReceiptData.
                    Check(Fs.EndReceipt((ReceiptData)essential, out req));
                    return req;
            }
        }

        // Данные ФН-1.1, которых нет в RegistrationData
        private static RegChangeDataEx CompleteEx(RegChangeDataEx data, RegDocument model)
        {
            // A null OFD tax id is sent as an empty string.
            data.Base.OfdTaxId = model.OfdTaxId ?? string.Empty;
            // Each true flag ORs in its mode bit; e.g. excise and lottery set gives Excise |
            // Lotery, and no flags set gives 0.
            data.Base.ModeEx = (model.RegModeExcise ? RegModeExType.Excise : 0)
                | (model.RegModeGambling ? RegModeExType.Gambling : 0)
                | (model.RegModeLotery ? RegModeExType.Lotery : 0)
                | (model.AutomatRemotePrinter ? RegModeExType.AutomatRemotePrinter : 0);
            return data;
        }

        private void Print(FiscalDocument model, object essential, object answer)
        {
            // Documents begun with the NoPrint mode bit are finalized but produce no printout.
            if ((model._beginFdMode & CmdExecutor.DocBeginMode.NoPrint) != 0)
                return;
            var lines = new List<string>();
            // Registration documents start with the text of the essential data's ToString.
            if (model is RegDocument)
                lines.Add(essential.ToString());
            // Each non-empty TLV block is expanded into text lines by TLVWrapper.
            foreach (TlvAndSource tlv in ((ITlvDocument)model).TlvList)
                if (tlv.Bytes.Length > 0)
                    lines.AddRange(new TLVWrapper<TLVTag>(tlv.Bytes).ToStringArray());
            var report = answer as ReportRequisite;
            // Only a report answer carries the count of unsent documents and the date of the first
            // one.
            if (report != null)
                lines.Add(string.Format("Непереданных ФД: {0}, первый от {1:d}", report.NoAckCounter, report.FirstNoAckDate));
            // Shift documents print the shift number; End returns an FdRequisite for both of them,
            // so the cast holds.
            if (model is ShiftOpenDocument || model is ShiftCloseDocument)
                lines.Add(string.Format("Смена № {0}", ((FdRequisite)answer).Number));
            IFiscalRequisite requisite = Requisite(answer);
            lines.Add(string.Format("ФН {0} ФД {1} ФП {2}", model.FsId, requisite.FiscalNumber, requisite.FiscalSignature));

            // Printed as a service non-fiscal document titled with the tag's description; the
            // lines are joined with newlines and fitted to the default font.
            _ecr.Commands.CmdNFDocOpen(CmdExecutor.NFDocType.ServiceDoc, true, Utils.EnumDescription(model.DocTag));
            _ecr.Draveren.PrtDirect.SendAdjustedText(string.Join("\n", lines), _ecr.Service.DefaultFontIndex);
            _ecr.Commands.CmdNFDocClose(CmdExecutor.DocEndMode.Default);
        }

        private static IFiscalRequisite Requisite(object answer)
        {
            // An answer implementing IFiscalRequisite is returned as is; otherwise it is cast to
            // ReportRequisite and its Base is used, so any other type throws InvalidCastException.
            return answer as IFiscalRequisite ?? ((ReportRequisite)answer).Base;
        }

        private static void Check(FsAnswer answer)
        {
            // Any code other than Success becomes an EcrException whose message is the code's
            // description.
            if (answer != FsAnswer.Success)
                throw new EcrException(Utils.EnumDescription(answer));
        }

        /// <summary>Первое сообщение ФН для ОФД и номер его ФД; false - передавать нечего</summary>
        public bool GetPending(out byte[] container, out uint fdNumber)
        {
            // Set first, so a false return leaves null and 0.
            container = null;
            fdNumber = 0;
            CriticalEnter();
            try
            {
                OfdStatus status;
                Check(Fs.GetStatus(out status));
                // Nothing pending: returns false without opening a read.
                if (!status.HasPending)
                    return false;
                ushort length;
                Check(Fs.BeginRead(out length));
                var message = new MemoryStream();
                try
                {
                    // Reads parts of at most ReadPartSize bytes, using the current buffer length
                    // as the offset; e.g. length 2500 gives parts at offsets 0, 1024 and 2048 of
                    // 1024, 1024 and 452 bytes.
                    while (message.Length < length)
                    {
                        byte[] part;
                        Check(Fs.NextRead((ushort)message.Length, (ushort)Math.Min(ReadPartSize, length - message.Length), out part));
                        message.Write(part, 0, part.Length);
                    }
                }
                catch
                {
                    // A failed part cancels the read in the FS before rethrowing; EndRead is
                    // reached only after the full length has been read.
                    Fs.AbortRead();
                    throw;
                }
                Check(Fs.EndRead());
                container = message.ToArray();
                // The FD number comes from the status read before the message, under the same
                // lock.
                fdNumber = status.DocumentNumber;
                return true;
            }
            finally
            {
                CriticalExit();
            }
        }

        /// <summary>Передаёт в ФН квитанцию ОФД на ФД fdNumber, возвращает сообщение ФН для ККТ</summary>
        public IMessage PutAcknowledge(uint fdNumber, byte[] container)
        {
            CriticalEnter();
            try
            {
                AcknowledgeResult result;
                Check(Fs.PutAcknowledge(container, out result));
                // A reject reason other than Accepted is an error even though the exchange itself
                // succeeded.
                if (result.RejectReason != AckRejectType.Accepted)
                    throw new EcrException(string.Format("ФН не принял квитанцию ОФД на ФД {0}: {1}", fdNumber, Utils.EnumDescription(result.RejectReason)));
                // The FS message for the register is returned wrapped as its TLV.
                return new OfdMessageToKkt { TLV = result.Message };
            }
            finally
            {
                CriticalExit();
            }
        }

        /// <summary>
        /// Upper bound for one OfdNextRead request in GetPending.
        /// </summary>
        private const int ReadPartSize = 1024;

        /// <summary>
        /// Taken from the register info, not read from the FS here.
        /// </summary>
        public string SerialNumber { get { return _ecr.Info.FsId; } }
        /// <summary>
        /// Write-only: the value is sent to the FS under the lock, and a failure throws.
        /// </summary>
        public bool OfdConnected
        {
            set
            {
                CriticalEnter();
                try
                {
                    Check(Fs.SetConnected(value));
                }
                finally
                {
                    CriticalExit();
                }
            }
        }
    }
}
