/*
 * Adapts a fiscal receipt for automation. Each document operation runs through the receipt's
 * LoggedRun. Items are created as plain or extended wrappers depending on the format version, and
 * customer data goes through a proxy tied to the same receipt. AddEntry applies an extended item's
 * transfer data before passing its entry back.
 */
using Fs.Native;
using Draveren.Native;

namespace Draveren.OA
{
    public class Receipt : FfdDependency, IFiscalDocWithItemsOA
    {
        private Draveren.Ecr.Receipt _rcpt;
        private CustomerProxy _customer;

        internal Receipt(Draveren.Ecr.Receipt rcpt, EcrCtrl ecr):base(ecr)
        {
            this._rcpt = rcpt;
            // Created once, so Customer returns the same proxy on every read.
            _customer = new CustomerProxy(_rcpt);
        }

        IFiscalRequisite INonfiscalDocOA.Close(byte cut)
        {
            return _rcpt.LoggedRun(() =>
            {
                return _rcpt.Complete((CmdExecutor.DocEndMode)cut);
            });
        }

        public void PrintText(string TextToPrint)
        {
            _rcpt.LoggedRun(() =>
            {
                _rcpt.PrintText(TextToPrint);
            });
        }

        public void GetTotal(out decimal total)
        {
            total = _rcpt.LoggedRun(() => _rcpt.Total);
        }

        public IFiscalDocItemOA NewItemPriced(string Barcode, string Name, CmdExecutor.VatCodeType VatCode, decimal Price, decimal Quantity)
        {
            return _rcpt.LoggedRun(() =>
            {
                var entry = _rcpt.NewItemPriced(Barcode, Name, VatCode, Price, Quantity);
                // A format version of 1 gives a plain DocItem; any other value gives a DocItemEx
                // with extra item properties and transfer data.
                if (_ffdVersion != 1)
                    return new DocItemEx(entry);
                else
                    return new DocItem(entry);
            });
        }

        public IFiscalDocItemOA NewItemCosted(string Barcode, string Name, decimal Quantity, CmdExecutor.VatCodeType VatCode, decimal Cost)
        {
            return _rcpt.LoggedRun(() =>
            {
                var entry = _rcpt.NewItemCosted(Barcode, Name, Quantity, VatCode, Cost);
                if (_ffdVersion != 1)
                    return new DocItemEx(entry);
                else
                    return new DocItem(entry);

            });
        }

        public void AddEntry(IFiscalDocItemOA Entry)
        {
            _rcpt.LoggedRun(()=> {
                (Entry as DocItemEx)?.ApplyTransferInfo();
                // Transfer data is copied first so the entry carries it when added; the entry is
                // then taken from the wrapper and passed to the receipt.
                _rcpt.AddEntry((Entry as DocItem)._entry); 
            });
        }

        public IFiscalDocItemOA StornoItem(int Position = -1)
        {
            // The default of -1 is passed to Storno as it is, and the storned entry comes back as
            // a plain DocItem.
            return _rcpt.LoggedRun(() => new DocItem(_rcpt.Storno(Position)));
        }

        public void AddAdjustment(decimal Amount, string Description)
        {
            _rcpt.LoggedRun( () => _rcpt.AddAdjustment(Description, Amount));
        }

        public void AddCorrection(decimal Amount, CmdExecutor.VatCodeType ignore, string Description)
        {
            // Uses SetAdjustment rather than AddAdjustment, and here the amount comes before the
            // description.
            _rcpt.LoggedRun(()=>_rcpt.SetAdjustment(Amount, Description));
        }

        public void AddInfo(string name, string value)
        {
            _rcpt.LoggedRun(() => _rcpt.AddInfo(name, value));
        }

        public void AddTender(CmdExecutor.TenderCode Code, decimal Amount)
        {            
            _rcpt.LoggedRun(() => _rcpt.AddPayment(Code, Amount));
        }

        public ICustomerOA Customer
        {
            get { return _customer; }
        }
    }
}
