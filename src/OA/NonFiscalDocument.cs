/*
 * Thin wrapper that passes tenders, text and completion to a non-fiscal document; unlike Receipt,
 * it does not run these calls through LoggedRun.
 */
using Draveren.Ecr;
using Draveren.Model;
using Draveren.Native;

namespace Draveren.OA
{
    public class NonFiscalDocument : INonfiscalDocOA
    {
        NonFiscalBase _nfDoc;
        internal NonFiscalDocument(Draveren.Ecr.NonFiscalBase nfDoc)
        {
            this._nfDoc = nfDoc;
        }

        public void AddTender(CmdExecutor.TenderCode Code, decimal Amount)
        {
            _nfDoc.AddTender(new Tender()
            {
                Code = Code,
                Amount = Amount,
            });
        }

        public void PrintText(string TextToPrint)
        {
            _nfDoc.PrintText(TextToPrint);
        }

        Fs.Native.IFiscalRequisite INonfiscalDocOA.Close(byte cut)
        {
            // The cut byte is reinterpreted as a document end mode, and the method returns no
            // fiscal requisite.
            _nfDoc.Complete((CmdExecutor.DocEndMode)cut);
            return null;
        }
    }
}
