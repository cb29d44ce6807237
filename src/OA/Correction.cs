/*
 * Adapts a fiscal correction to the OA interfaces by sending each call either to an Ecr.Correction
 * or to an Ecr.Receipt. Every public method runs its work through _ctx.LoggedRun and branches on
 * _ffdVersion. Below 3 it uses the Correction object, which keeps a running total in _corrTotal;
 * from 3 on it uses the Receipt. Items are created, checked and wrapped as DocItem at version 1 or
 * as DocItemEx otherwise, then handed back through AddEntry. CustomerProxy exposes the receipt's
 * recipient name and tax id and creates the RecipientData on first write.
 */
using System;
using Fs.Native; using Draveren.Native;
using Draveren.Model;

namespace Draveren.OA {
    /// <summary>
    /// The constructor used must match _ffdVersion, because each branch dereferences only one of
    /// _corr and _rcpt.
    /// </summary>
    public class Correction : FfdDependency, IFiscalDocWithItemsOA, IFiscalDocOA, INonfiscalDocOA
    {
        private readonly Draveren.Ecr.Receipt _rcpt;
        private readonly Draveren.Ecr.Correction _corr;
        /// <summary>
        /// Running total for the version-below-3 path; the correction constructor sets it to 0, and
        /// each AddAmount result replaces it.
        /// </summary>
        private decimal _corrTotal = decimal.MinValue;
        private readonly EcrContext _ctx;
        private readonly CustomerProxy _customer;

        /// <summary>
        /// Receipt path: _corr stays null, and a CustomerProxy is created for Customer.
        /// </summary>
        internal Correction(Draveren.Ecr.Receipt rcpt, EcrCtrl ecr)
            : base(ecr)
        {
            _corr = null;
            _rcpt = rcpt;
            _ctx = _rcpt;
            _customer = new CustomerProxy(_rcpt);
        }
        /// <summary>
        /// Correction path: no CustomerProxy is made, so Customer returns null.
        /// </summary>
        internal Correction(Draveren.Ecr.Correction corr, EcrCtrl ecr)
            : base(ecr)
        {
            _rcpt = null;
            _corr = corr;
            _corrTotal = 0;
            _ctx = _corr;
        }
        IFiscalRequisite INonfiscalDocOA.Close(byte cut)
        {
            // cut is cast to a DocEndMode for the receipt; the correction path ignores it.
            return _ctx.LoggedRun(() => _ffdVersion < 3 ? _corr.Complete() : _rcpt.Complete((CmdExecutor.DocEndMode)cut));
        }
        public void PrintText(string TextToPrint)
        {
            _ctx.LoggedRun(() =>
            {
                if (_ffdVersion < 3)
                    throw new NotSupportedException();
                _rcpt.PrintText(TextToPrint);
            });
        }
        public void GetTotal(out decimal total)
        {
            total = _ctx.LoggedRun(() => _ffdVersion < 3 ? _corrTotal : _rcpt.Total);
        }
        public IFiscalDocItemOA NewItemPriced(String Barcode, String Name, CmdExecutor.VatCodeType VatCode, Decimal Price, Decimal Quantity)
        {
            return _ctx.LoggedRun(() => {
                // Below version 3, Barcode and Name are dropped, because the local builder passes
                // empty strings instead.
                var res = _ffdVersion < 3 ? NewItemPriced(VatCode, Price, Quantity) : _rcpt.NewItemPriced(Barcode, Name, VatCode, Price, Quantity);
                return _ffdVersion == 1 ? new DocItem(res) : (IFiscalDocItemOA)new DocItemEx(res);
            });
        }
        private Draveren.Ecr.ReceiptEntry NewItemPriced(CmdExecutor.VatCodeType vatCode, decimal price, decimal quantity)
        {
            return _ctx.LoggedRun(() =>
            {
                // Quantity must be above zero and price must not be negative; for example,
                // quantity 0 throws QuantityMustBePositive before any entry is built.
                if (quantity <= 0) throw EcrException.QuantityMustBePositive(quantity);
                if (price < 0) throw new ArgumentException("price < 0");
                return new Draveren.Ecr.ReceiptEntry(_ecr, string.Empty, string.Empty, vatCode, price, quantity, null);
            });
        }
        public IFiscalDocItemOA NewItemCosted(string Barcode, string Name, decimal Quantity, CmdExecutor.VatCodeType VatCode, decimal Cost)
        {
            return _ctx.LoggedRun(() => {
                var res = _ffdVersion < 3 ? NewItemCosted(Quantity, VatCode, Cost) : _rcpt.NewItemCosted(Barcode, Name, Quantity, VatCode, Cost);
                return _ffdVersion == 1 ? new DocItem(res) : (IFiscalDocItemOA)new DocItemEx(res);
            });
        }
        private Draveren.Ecr.ReceiptEntry NewItemCosted(decimal quantity, CmdExecutor.VatCodeType vatCode, decimal cost)
        {
            return _ctx.LoggedRun(() =>
            {
                if (quantity <= 0) throw EcrException.QuantityMustBePositive(quantity);
                if (cost < 0) throw new ArgumentException("cost < 0");
                return new Draveren.Ecr.ReceiptEntry(_ecr, string.Empty, string.Empty, vatCode, null, quantity, cost);
            });
        }
        public void AddEntry(IFiscalDocItemOA Entry)
        {
            _ctx.LoggedRun(() => {
                var e = (Entry as DocItem)?._entry;
                // Below version 3, the entry's cost is sent, or price × quantity rounded to 2
                // places when cost is 0 (19.99 × 3 = 59.97); the returned value becomes the new
                // total.
                if (_ffdVersion < 3)
                    _corrTotal = _corr.AddAmount(DocItem.MapVatCode(e.VatCode), e.Cost == 0 ? decimal.Round(e.Price*e.Quantity, 2) : e.Cost);
                else
                    _rcpt.AddEntry(e);
            });
        }
        /// <summary>
        /// Marked Obsolete with the error flag, so any compiled call fails; the body only throws
        /// NotSupportedException, as AddAdjustment does.
        /// </summary>
        [Obsolete("Исключено в соотвествии с требованиями ФНС", true)]
        public IFiscalDocItemOA StornoItem(Int32 Position = -1)
        {
            _ctx.LoggedRun(() => { throw new NotSupportedException(); });
            return null;
        }
        [Obsolete("Исключено в соотвествии с требованиями ФНС", true)]
        public void AddAdjustment(decimal Amount, string Description)
        {
            _ctx.LoggedRun(() => { throw new NotSupportedException(); });
        }
        /// <summary>
        /// The VAT code argument is not used; only version 3 and later accept adjustments.
        /// </summary>
        public void AddCorrection(decimal Amount, CmdExecutor.VatCodeType ignore, string Description)
        {
            _ctx.LoggedRun(() => {
                if (_ffdVersion < 3) throw new NotSupportedException();
                _rcpt.SetAdjustment(Amount, Description);
            });
        }
        public void AddInfo(string name, string value)
        {
            _ctx.LoggedRun(() =>
            {
                if (_ffdVersion < 3)
                    _corr.AddInfo(name, value);
                else
                    _rcpt.AddInfo(name, value);
            });
        }
        public void AddTender(Draveren.Native.CmdExecutor.TenderCode Code, decimal Amount)
        {
            _ctx.LoggedRun(() =>
            {
                // The receipt path records tenders through AddPayment.
                if (_ffdVersion < 3) _corr.AddTender(Code, Amount);
                else _rcpt.AddPayment(Code, Amount);
            });
        }
        public ICustomerOA Customer
        {
            get {
                return _customer;
            }
        }
    }
    class CustomerProxy: ICustomerOA
    {
        private readonly Draveren.Ecr.Receipt _host;

        /// <summary>
        /// Requires a host receipt; passing null throws ArgumentNullException.
        /// </summary>
        public CustomerProxy(Draveren.Ecr.Receipt host)
        {
            if (host == null) throw new ArgumentNullException();
            _host = host;
        }
        public string Name
        {
            // Reading gives null while the host has no Recipient; writing creates one through
            // hostRecipient.
            get { return _host.Recipient?.Name; }
            set { hostRecipient.Name = value;}
        }
        public string TaxId
        {
            get { return _host.Recipient?.TaxId; }
            set { hostRecipient.TaxId = value;}
        }

        private RecipientData hostRecipient
        {
            // Creates and stores a RecipientData on the host the first time it is needed, then
            // reuses it.
            get { return _host.Recipient ?? (_host.Recipient = new RecipientData());}
        }
    }
}
