/*
 * Prints non-fiscal documents on the device. The base constructor opens the document and prints a
 * blank line, and it aborts the document if that print fails. PrintText sends text straight to the
 * printer. Complete prints another blank line and closes the document, and only one Complete is
 * allowed. ReportDoc rejects tenders. TendersDoc accepts only the Income and Outcome types and
 * keeps each tender with its sign, so Total is the net amount.
 */
using System;
using Draveren.Model;
using Draveren.Native;

namespace Draveren.Ecr
{
    public abstract class NonFiscalBase : EcrContext
    {
        /// <summary>
        /// Set by Complete. A second Complete throws.
        /// </summary>
        protected bool _finished;
        protected Draveren.Model.NonFiscalDoc _model;

        public abstract decimal AddTender(Draveren.Model.Tender tender);
        internal NonFiscalBase(EcrCtrl ecr, CmdExecutor.NFDocType nfDocType, string title, bool print) : base(ecr)
        {
            _model = new NonFiscalDoc()
            {
                DocType = nfDocType,
                Title = title,
            };
            // The device document is opened here, so every instance stands for a document already
            // open on the device.
            Ecr.Commands.CmdNFDocOpen(nfDocType, print, title);
            try
            {
                Ecr.Commands.CmdPrintText(CmdExecutor.PrintTextMode.Regular, " ");
            }
            catch (Exception)
            {
                // Aborts and rethrows so the document just opened is not left open when the
                // constructor fails.
                Ecr.Commands.CmdDocAbort(CmdExecutor.DocEndMode.Default);
                throw;
            }
        }

        // public
        public void PrintText(string text)
        {
            LoggedRun(() =>
            {
                // Goes through PrtDirect instead of Commands and does not check _finished.
                Ecr.Draveren.PrtDirect.SendAdjustedText(text, Ecr.Service.DefaultFontIndex);
            });
        }

        public void Complete(CmdExecutor.DocEndMode mode)
        {
            LoggedRun(() =>
            {
                if (_finished)
                {
                    throw EcrException.ReceiptAlreadyFinished;
                }
                Ecr.Commands.CmdPrintText(CmdExecutor.PrintTextMode.Regular, " ");
                Ecr.Commands.CmdNFDocClose(mode);
                _finished = true;
            });
        }

        // nested types
        internal class BeginInfo : AutoContainerBase
        {
            /// <summary>
            /// Default values: a printed document of type Report.
            /// </summary>
            public CmdExecutor.NFDocType DocType = CmdExecutor.NFDocType.Report;
            public string Title = "Отчёт";
            public bool Print = true;

            public BeginInfo(object source, ILogWriter logWriter) : base(source, logWriter) { }
        }
    }
    public sealed class ReportDoc : NonFiscalBase
    {
        internal ReportDoc(EcrCtrl ecr, string title, bool print) : base(ecr, CmdExecutor.NFDocType.Report, title, print)
        {
        }

        public override decimal AddTender(Tender tender)
        {
            throw new InvalidOperationException();
        }
    }
    public sealed class TendersDoc : NonFiscalBase
    {

        internal TendersDoc(EcrCtrl ecr, string title, CmdExecutor.NFDocType nfDocType, bool print) : base(ecr, nfDocType, title, print)
        {
            // Only Income and Outcome pass this check. Any other type throws
            // InvalidEnumArgumentException.
            if (!(nfDocType == CmdExecutor.NFDocType.Income || nfDocType == CmdExecutor.NFDocType.Outcome))
            {
                throw new System.ComponentModel.InvalidEnumArgumentException("nfDocType", (int)nfDocType, typeof(CmdExecutor.NFDocType));
            }
        }

        public override decimal AddTender(Tender tender)
        {
            // A negative amount is sent as a tender deletion using its absolute value. The tender
            // is stored with its original sign. Example: adding 100 and then -30 leaves Total at
            // 70.
            if (Math.Sign(tender.Amount) < 0)
            {
                Ecr.Commands.CmdDocDelTender(new Tender() { Code = tender.Code, Amount = Math.Abs(tender.Amount) });
            }
            else
            {
                Ecr.Commands.CmdDocAddTender(tender);
            }
            _model.Tenders.Add(tender);
            return Total;
        }

        /// <summary>
        /// Recomputed from the stored tenders on every read.
        /// </summary>
        public decimal Total
        {
            get
            {
                decimal res = 0;
                foreach (Tender t in _model.Tenders)
                {
                    res += t.Amount;
                }
                return res;
            }
        }
    }
}
