/*
 * Builds a correction receipt on top of DocWithTotal. The constructor fills a CorrectionDocument
 * with six VAT buckets set to zero. AddAmount adds each amount's VAT to one bucket and the gross
 * amount to a running _totalAmount, while AddTender records payments through the base class.
 * Complete runs only when _totalAmount equals the base _totalPaid and is positive; it then copies
 * Cause and Kind into the model and hands off to the base _complete. All amounts and tenders must
 * therefore be added before Complete.
 */
using System;
using Draveren.Model;
using Draveren.Native;
using Fs.Native;
using System.ComponentModel;

namespace Draveren.Ecr
{
    public sealed class Correction : DocWithTotal<CorrectionDocument>
    {
        // fields
        public CorrectionCause Cause = new CorrectionCause();
        public CorrectionKind Kind;
        /// <summary>
        /// Sum of the gross amounts passed to AddAmount, not of the computed VAT; Complete checks
        /// it against the paid total.
        /// </summary>
        private decimal _totalAmount;

        // ctor
        internal Correction(EcrCtrl factory, Shift shift, EcrOperator operat,
            ReceiptKind operation, TaxationType taxation, bool print) : base(factory, shift, operat, string.Empty)
        {
            Shift = shift;
            // The registration form flag picks the title, and its negation is passed to
            // CorrectionDocument.
            bool form = _ecr.Info.RegInfo.Mode.Form;
            // The print flag chooses between the Print and NoPrint begin modes.
            _model = new CorrectionDocument(!form)
            {

                Title = form ? "Бланк строгой отчетности коррекции" : "Кacсовый чек корекции",
                Operation = operation,
                Taxation = taxation,
                Vats = new Vats()
                {
                    VATNo = 0, 
                    VAT0 = 0, 
                    VAT10 = 0, 
                    VAT18 = 0, 
                    VAT10Included = 0, 
                    VAT18Included = 0
                },
                _beginFdMode = print ? CmdExecutor.DocBeginMode.Print : CmdExecutor.DocBeginMode.NoPrint,
            };
        }

        // public
        public decimal AddTender(CmdExecutor.TenderCode code, decimal amount)
        {
            // Returns whatever the base AddTender returns for the new tender.
            return LoggedRun(() => AddTender(new Tender() { Code = code, Amount = amount }));
        }
        public decimal AddAmount(VatCode vatCode, decimal amount)
        {
            // Example: AddAmount(Vat10, 110) adds CalcVat(110, 10, true) = 10.00 to VAT10 and adds
            // 110 to _totalAmount. The method returns the new running total.
            return LoggedRun(() =>
            {
                switch (vatCode)
                {
                    case VatCode.Vat18:
                        SmartAdd(ref _model.Vats.VAT18, CalcVat(amount, _ecr.Info.VatGeneral.Percent, true));
                        break;
                    case VatCode.Vat10:
                        SmartAdd(ref _model.Vats.VAT10, CalcVat(amount, 10M, true));
                        break;
                    case VatCode.Vat18Included:
                        SmartAdd(ref _model.Vats.VAT18Included, CalcVat(amount, _ecr.Info.VatGeneral.Percent, true));
                        break;
                    case VatCode.Vat10Included:
                        SmartAdd(ref _model.Vats.VAT10Included, CalcVat(amount, 10M, true));
                        break;
                    case VatCode.Vat0:
                        SmartAdd(ref _model.Vats.VAT0, CalcVat(amount));
                        break;
                    case VatCode.NoVat:
                        SmartAdd(ref _model.Vats.VATNo, CalcVat(amount));
                        break;
                    default:
                        // An unknown code throws before _totalAmount changes.
                        throw new InvalidEnumArgumentException("vatCode", (int)vatCode, typeof(VatCode));
                }
                return _totalAmount += amount;
            });
        }
        /// <summary>
        /// With rate 0 the amount itself is returned, rounded. Otherwise included picks
        /// amount*rate/(100+rate) when true or amount*rate/100 when false, and included must have a
        /// value. Example: 118 at 18 included gives 118*18/118 = 18.00. decimal.Round uses banker's
        /// rounding.
        /// </summary>
        private decimal CalcVat(decimal amount, decimal rate = 0, bool? included = null)
        {
            decimal res = amount;
            if (rate > 0)
            {
                res = amount * rate / (100 + (included.Value ? rate : 0));
            }
            return decimal.Round(res, 2);
        }

        protected override void _fillModel()
        {
            base._fillModel();
            _model.CorrectionCause = Cause;
            _model.CauseKind = Kind;
        }

        public override IFiscalRequisite Complete()
        {
            return LoggedRun(() =>
            {
                // A mismatch between the two sums is reported before the sign check.
                if (_totalAmount != _totalPaid)
                {
                    throw new EcrException(String.Format("Сумма по видам НДС [{0}] != сумме по видам платежных средств [{1}]", _totalAmount, _totalPaid));
                }
                if (_totalAmount <= 0)
                {
                    throw new EcrException(String.Format("Сумма документа [{0}] должна быть положительной", _totalAmount));
                }
                // The model is filled only after both checks pass, so a rejected Complete leaves
                // it unchanged.
                _fillModel();
                return _complete();
            });
        }
    }
}
