using System;
using Draveren.Model;

namespace Draveren.Native
{
    public partial class CmdExecutor
    {
        public void CmdDocBegin(ReceiptDocument model) { throw new NotImplementedException("Step 4"); }
        public void CmdSetFootLine(FootLineData fld) { throw new NotImplementedException("Step 4"); }
        public decimal CmdDocAddItem(ReceiptItemEntry item) { throw new NotImplementedException("Step 4"); }
        public decimal CmdDocAddItem(ReceiptItemEntry2 item) { throw new NotImplementedException("Step 4"); }
        public decimal CmdDocDelItem(ReceiptItemEntry item) { throw new NotImplementedException("Step 4"); }
        public void CmdDocAddAdjustment(byte[] tlv, DiscountSurcharge adjustment) { throw new NotImplementedException("Step 4"); }
        public decimal CmdDocSetAdjustment(decimal delta, string description) { throw new NotImplementedException("Step 4"); }
        public decimal CmdDocAddTender(Tender tender)
        {
            return ReadAmt(Run(EcrCommand.DocAddTender, w => { w.Write((byte)tender.Code); WriteAmt(w, tender.Amount); }));
        }
        public decimal CmdDocDelTender(Tender tender)
        {
            return ReadAmt(Run(EcrCommand.DocDelTender, w => { w.Write((byte)tender.Code); WriteAmt(w, tender.Amount); }));
        }
        public DocEndRetuns CmdDocEnd(ReceiptDocument model, DocEndMode mode) { throw new NotImplementedException("Step 4"); }
    }
}
