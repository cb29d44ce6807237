/*
 * Builds a fiscal receipt on the device step by step. The constructor checks the correction and
 * open-document rules, fills a ReceiptDocument from BeginInfo and sends CmdDocBegin. Entries,
 * adjustments and payments are each sent to the device and mirrored into _model. Complete fills in
 * the remaining requisites, ends the document and tries to replace the returned requisite with a
 * QRCodeInfo read back from fiscal storage. _brifFfd splits the behaviour: one branch uses Entries
 * with VAT totals, storno and adjustments, the other uses Entries2, user info, transfer and
 * recipient. Once Complete or Abort sets _finished, most calls throw.
 */
using System;
using Draveren.Model;
using Draveren.Native;
using Fs.Native;

namespace Draveren.Ecr
{
    public sealed class Receipt : DocWithTotal<ReceiptDocument>
    {
        // fields
        private NamedValue _userInfo;
        /// <summary>
        /// Kept next to _model.Transfer so the getter can return the TransferInfo the caller set,
        /// not its created model.
        /// </summary>
        private TransferInfo _transfer;

        // ctor
        internal Receipt(EcrCtrl factory, Shift shift, EcrOperator operat, ReceiptKind operation, BeginInfo beginInfo) : base(factory, shift, operat, string.Empty)
        {
            // A correction reason is accepted only when the device reports FfdVersion 3.
            if(beginInfo.CorrectionReason != null && Ecr.Info.FfdVersion != 3)
            {
                throw new System.InvalidOperationException("Формирование чека коррекции по аналогии с кассовым чеком требует FfdVersion=3");
            }

            Shift = shift;
            bool form = factory.Info.RegInfo.Mode.Form;
            // The title is chosen from the correction reason and the form mode. A Taxation of 0 in
            // beginInfo means the value comes from the registered taxations.
            _model = new ReceiptDocument(!factory.Info.RegInfo.Mode.Form)
            {
                Title = beginInfo.CorrectionReason == null ? (form ? "Бланк строгой отчетности" : "Кассовый чек") : (form ? "Бланк строгой отчетности коррекции" : "Кассовый чек коррекции"),
                Operation = operation,
                Operator = _ecr.CommonSettings.AddPositionToCashierName ? Operator.NameAndPosition : Operator.Name,
                OperatorTaxId = _operator.TaxId,
                Taxation = beginInfo.Taxation == 0 ? DetermineTaxation(_ecrRegInfo.Taxations) : beginInfo.Taxation,
                CustomerAddress = beginInfo.CustomerAddress,
                SenderAddress = beginInfo.SenderAddress,
                _beginFdMode = beginInfo.Mode,
                CorrectionCause = beginInfo.CorrectionReason,
            };
            // Checked after the model is built and before anything is sent, so a document already
            // open on the device blocks the new one.
            if ((Ecr.Info.Status & GeneralStatus.DocOpened) != 0)
            {
                throw new EcrException("Нельзя начать формирование чека, не завершив или неотменив предыдущий.");
            }
            // The device document begins here, so each Receipt stands for a document already
            // opened.
            Commands.CmdDocBegin(_model);
        }

        // public
        public void PrintText(CmdExecutor.PrintTextMode mode, string text)
        {
            LoggedRun(() =>
            {
                if (_finished)
                {
                    throw EcrException.ReceiptAlreadyFinished;
                }
                Commands.CmdPrintText(mode, text);
            });
        }
        /// <summary>
        /// Unlike the other overload, this one skips both the _finished check and LoggedRun, and
        /// prints through PrtDirect.
        /// </summary>
        public void PrintText(string text)
        {
            this.Ecr.Draveren.PrtDirect.SendAdjustedText(text, this.Ecr.Service.DefaultFontIndex);
        }
        /// <summary>
        /// Получает сумму чека (сумма стоимостей товаров)
        /// </summary>
        public decimal Total
        {
            // The sum of entry costs from TotalByEntryCost, not of payments.
            get { return TotalByEntryCost; }
        }
        public override IFiscalRequisite Complete()
        {
            // Passes DocEndMode value 7 to the Complete overload, which also runs its body inside
            // LoggedRun.
            return this.LoggedRun(() => Complete((CmdExecutor.DocEndMode)7));
        }
        protected override void _fillModel()
        {
            base._fillModel();

            // Added to Infos each time this runs. Complete calls it once, just before ending the
            // document.
            if (UserInfo != null)
            {
                _model.Infos.Add(UserInfo);
            }

            // The registered sender address is filled in only when a customer address is set, no
            // sender address was given and FwType is not 11.
            if (!System.String.IsNullOrEmpty(_model.CustomerAddress))
            {
                if (_ecr.Draveren.FV.FwType != 11 && String.IsNullOrEmpty(_model.SenderAddress))
                {
                    _model.SenderAddress = _ecr.Info.RegInfo.SenderAddress;
                }
            }
        }
        public IFiscalRequisite Complete(CmdExecutor.DocEndMode mode)
        {
            return LoggedRun(() =>
            {
                if (_finished)
                {
                    throw EcrException.ReceiptAlreadyFinished;
                }
                _fillModel();
                // EndReceipt registers the model with the FD executor and then sends CmdDocEnd.
                IFiscalRequisite freq = EndReceipt(mode).Freq;
                // Set right after the device ends the document, so a failure in the QR lookup
                // below cannot lead to a second Complete.
                this._finished = true;
                // Any exception while building QRCodeInfo is only traced, and the requisite
                // returned by the device is used instead.
                try
                {
                    uint fdn = freq.FiscalNumber;
                    ushort sfdn = freq.Number;
                    // A fiscal number of 0 makes the code take the last document number and
                    // counter from the shift info.
                    if (fdn == 0)
                    {
                        Shift.Info si = _ecr.Shift.GetInfo();
                        fdn = si.LastDocNum;
                        sfdn = si.DocCounter;
                    }
                    freq = new QRCodeInfo(this.Ecr, fdn, sfdn);
                }
                catch (Exception ex)
                {
                    Ecr.LogPos.Trace(ex);
                }
                return freq;
            });
        }
        public IFiscalRequisite Complete(CmdExecutor.FootLineData fld, CmdExecutor.DocEndMode mode = CmdExecutor.DocEndMode.Default)
        {
            // The foot line is sent before Complete checks _finished, so it reaches the device
            // even when Complete then throws.
            Commands.CmdSetFootLine(fld);
            return Complete(mode);
        }
        public void Abort(CmdExecutor.DocEndMode mode = CmdExecutor.DocEndMode.Default)
        {
            LoggedRun(() =>
            {
                // CmdDocAbort is sent only when the device reports an open document, but the
                // receipt is marked finished in either case.
                if (this._finished)
                {
                    throw EcrException.ReceiptAlreadyFinished;
                }
                if ((this.Ecr.Info.Status & GeneralStatus.DocOpened) != 0)
                {
                    Commands.CmdDocAbort(mode);
                }
                _finished = true;
            });
        }

        // Positions
        /// <summary>
        /// НЕ СТОРНО!
        /// </summary>
        public ReceiptEntry NewItemPriced(string barcode, string name, CmdExecutor.VatCodeType vatCode, decimal price, decimal quantity)
        {
            return LoggedRun(() =>
            {
                if (quantity <= 0)
                {
                    throw EcrException.QuantityMustBePositive(quantity);
                }
                if (price < 0)
                {
                    throw new ArgumentException("price < 0");
                }
                // A null cost tells ReceiptEntry to work from price and quantity.
                return new ReceiptEntry(this.Ecr, barcode, name, vatCode, price, quantity, null);
            });
        }
        /// <summary>
        /// НЕ СТОРНО!
        /// </summary>
        public ReceiptEntry NewItemCosted(string barcode, string name, decimal quantity, CmdExecutor.VatCodeType vatCode, decimal cost)
        {
            return LoggedRun(() =>
            {
                if (quantity <= 0)
                {
                    throw EcrException.QuantityMustBePositive(quantity);
                }
                if (cost < 0)
                {
                    throw new ArgumentException("cost < 0");
                }
                return new ReceiptEntry(this.Ecr, barcode, name, vatCode, null, quantity, cost);
            });
        }
        /// <summary>
        /// Storno allows only FFD versions up to 1 and needs the _brifFfd mode. A position of -1
        /// picks the last entry still marked Added. Any other value indexes Entries directly, and
        /// an index out of range throws from the list. A copy with negated quantity is sent through
        /// AddEntry.
        /// </summary>
        public ReceiptEntry Storno(int position = -1)
        {
            return LoggedRun(() =>
            {
                if (this._ffdVersion > 1)
                {
                    throw EcrException.UnsupportedFfd(this._ffdVersion);
                }
                if (!_brifFfd)
                {
                    throw new System.InvalidOperationException();
                }
                if (_finished)
                {
                    throw EcrException.ReceiptAlreadyFinished;
                }
                if (_model.Entries.Count == 0)
                {
                    throw new EcrException("Операция не может выполняться с пустым чеком");
                }
                ReceiptItemEntry ri;
                if (position < 0)
                {
                    ri = _model.Entries.FindLast(e => e.Disposition == EntryDisposition.Added);
                    if (ri == null)
                    {
                        throw new EcrException("Отсуствуют позиции, доступные для отмены");
                    }
                }
                else
                {
                    ri = _model.Entries[position];
                }
                // Entries already cancelled, or storno entries themselves, cannot be cancelled.
                if (ri.Disposition == EntryDisposition.Storned)
                {
                    throw new EcrException("Storno cannot be applied to the storened position");
                }
                if (ri.Disposition == EntryDisposition.Storno)
                {
                    throw new EcrException("Storno cannot be applied to a storno");
                }
                ReceiptEntry it = new ReceiptEntry(Ecr, ri.Barcode, ri.Name, ri.VatCode, ri.Price, -ri.Quantity, ri.Cost);
                AddEntry(it);
                // The original is marked Storned only after AddEntry succeeds, so a failed send
                // leaves it Added.
                ri.Disposition = EntryDisposition.Storned;
                return it;
            });
        }
        public decimal AddEntry(ReceiptEntry it)
        {
            return LoggedRun(() =>
            {
                if (_finished)
                {
                    throw EcrException.ReceiptAlreadyFinished;
                }
                if(it._finished)
                {
                    throw EcrException.EntryAlreadyFinished;
                }
                // In this branch the entry's VAT is added to the receipt-level buckets before the
                // item is sent. VAT0 is checked on its own and the other rates form an else-if
                // chain, so n goes above 1 only when VAT0 is set together with another rate.
                if (_brifFfd)
                {
                    ReceiptItemEntry ie = it.Model;
                    int n = 0;
                    if (ie.Vats.VAT0.HasValue)
                    {
                        SmartAdd(ref _model.Vats.VAT0, ie.Cost);
                        n++;
                    }
                    if (ie.Vats.VATNo.HasValue)
                    {
                        SmartAdd(ref _model.Vats.VATNo, ie.Cost);
                        n++;
                    }
                    else if (ie.Vats.VAT10.HasValue)
                    {
                        SmartAdd(ref _model.Vats.VAT10, ie.Vats.VAT10.Value);
                        n++;
                    }
                    else if (ie.Vats.VAT18.HasValue)
                    {
                        SmartAdd(ref _model.Vats.VAT18, ie.Vats.VAT18.Value);
                        n++;
                    }
                    else if (ie.Vats.VAT10Included.HasValue)
                    {
                        SmartAdd(ref _model.Vats.VAT10Included, ie.Vats.VAT10Included.Value);
                        n++;
                    }
                    else if (ie.Vats.VAT18Included.HasValue)
                    {
                        SmartAdd(ref _model.Vats.VAT18Included, ie.Vats.VAT18Included.Value);
                        n++;
                    }

                    if (n == 0)
                    {
                        throw new Exception(@"Для товара не указана ставка НДС");
                    }
                    if (n > 1)
                    {
                        throw new Exception(@"Для товара указано более 1-й ставки НДС");
                    }
                    decimal result;
                    // Storno entries go to the device as item deletions, all others as additions.
                    if (ie.Disposition == EntryDisposition.Storno)
                    {
                        result = Commands.CmdDocDelItem(ie);
                    }
                    else
                    {
                        result = Commands.CmdDocAddItem(ie);
                    }
                    // Position is the entry's index in the list, taken before it is appended.
                    it._position = _model.Entries.Count;
                    it._finished = true;
                    _model.Entries.Add(ie);
                    return result;
                }
                else
                {
                    // In this branch there is no VAT check or bucket update; the item is sent and
                    // appended to Entries2.
                    ReceiptItemEntry2 ie = it.Model2;
                    decimal result = Commands.CmdDocAddItem(ie);
                    it._position = _model.Entries2.Count;
                    it._finished = true;
                    _model.Entries2.Add(ie);
                    return result;
                }
            });
        }

        // Adjustments
        public DiscountSurcharge AddAdjustment(string name, decimal value, Nullable<decimal> baseAmount = null)
        {
            return LoggedRun(() =>
            {
                // Adjustments require the _brifFfd mode, FFD version 1 or lower, and for version 1
                // an FwBuild of at least 146.
                if (this._ffdVersion > 1)
                {
                    throw EcrException.UnsupportedFfd(this._ffdVersion);
                }
                if (this._ffdVersion == 1 && this.Ecr.Draveren.FV.FwBuild < 146)
                {
                    throw EcrException.Unsupported();
                }
                if (!_brifFfd)
                {
                    throw new System.InvalidOperationException();
                }
                if (_finished)
                {
                    throw EcrException.ReceiptAlreadyFinished;
                }
                DiscountSurcharge ds = CreateAdjustment(name, value, baseAmount);
                // The adjustment is stored in the model before the device command, so it stays in
                // Adjustments even if the command throws.
                _model.Adjustments.Add(ds);
                Commands.CmdDocAddAdjustment(TLVSerializer.Serialize(ds), ds);
                return ds;
            });
        }
        public decimal SetAdjustment(decimal delta, string description)
        {
            return LoggedRun(() =>
            {
                // Sent straight to the device, with no _finished check and no change to _model.
                return Ecr.Commands.CmdDocSetAdjustment(delta, description);
            });
        }
        public void SetExtra(object container)
        {
            LoggedRun(() =>
            {
                if (_finished)
                {
                    throw EcrException.ReceiptAlreadyFinished;
                }
                ExtraInfo ei = new ExtraInfo(container, Ecr.LogPos);
                // CustomerAddress is assigned before SenderAddress is checked, so a throw on the
                // second check leaves the customer address already updated.
                if(_model.IsCustmerAddressAdded)
                {
                    throw EcrException.RequisitAlreadyAdded("CustomerAddress");
                }
                _model.CustomerAddress = ei.CustomerAddress;
                if (_model.IsSenderAddressAdded)
                {
                    throw EcrException.RequisitAlreadyAdded("SenderAddress");
                }
                _model.SenderAddress = ei.SenderAddress;
            });
        }

        // static helper
        internal static DiscountSurcharge CreateAdjustment(string name, decimal value, Nullable<decimal> baseAmount = null)
        {
            // The sign decides the kind: a negative value becomes a Discount and any other value a
            // Surcharge, both holding the absolute value.
            bool isDiscount = Math.Sign(value) < 0;
            DiscountSurcharge result = new DiscountSurcharge();
            RatedAmount ra = CreateRatedAmount(name, Math.Abs(value), baseAmount);
            if (isDiscount)
            {
                result.Discount = ra;
            }
            else
            {
                result.Surcharge = ra;
            }
            return result;
        }
        private static RatedAmount CreateRatedAmount(string name, decimal value, Nullable<decimal> baseAmount)
        {
            // With baseAmount the value is a percentage: Rate is the value and Amount is
            // base*value/100, rounded to 2 places. Example: value -10 with base 250 gives a
            // Discount with Rate 10 and Amount 25.00. Without baseAmount the value is the amount
            // and Rate stays null.
            bool bSet = baseAmount.HasValue;
            RatedAmount ra = new RatedAmount()
            {
                Name = name,
                Rate = bSet ? (Nullable<decimal>)value : null,
                Amount = bSet ? Math.Round(baseAmount.Value * value / 100, 2) : value,
            };
            return ra;
        }

        #region Tendering
        /// <summary>
        /// Negative amounts are rejected, and the remainder reported by the device is discarded.
        /// </summary>
        public decimal AddPayment(CmdExecutor.TenderCode code, decimal amount)
        {
            return LoggedRun(() =>
            {
                if (amount < 0)
                {
                    throw EcrException.ValueMustBePositive(amount);
                }
                decimal remainder;
                return ApplyPayment(code, amount, out remainder);
            });
        }
        public decimal AddPayment(CmdExecutor.TenderCode code, decimal amount, out decimal remainder)
        {
            // A lambda cannot capture an out parameter, so the remainder goes through the local
            // rmnd and is copied out after LoggedRun.
            decimal rmnd = default(decimal);
            decimal rtn =
            LoggedRun(() =>
            {
                if (amount < 0)
                {
                    throw EcrException.ValueMustBePositive(amount);
                }
                return ApplyPayment(code, amount, out rmnd);
            });
            remainder = rmnd;
            return rtn;
        }
        /// <summary>
        /// This overload casts TenderCode to CmdExecutor.TenderCode and does not reject negative
        /// amounts.
        /// </summary>
        public decimal AddPayment(TenderCode code, decimal amount)
        {
            decimal remainder;
            return AddPayment(code, amount, out remainder);
        }
        /// <summary>
        /// There is no sign check here, so a negative amount takes the deletion path in
        /// ApplyPayment.
        /// </summary>
        public decimal AddPayment(TenderCode code, decimal amount, out decimal remainder)
        {
            decimal rmnd = default(decimal);
            decimal rtn =
            LoggedRun(() => ApplyPayment((CmdExecutor.TenderCode)code, amount, out rmnd));
            remainder = rmnd;
            return rtn;
        }
        /// <summary>
        /// Allowed only for FFD versions up to 1. The positive amount is negated so ApplyPayment
        /// sends a tender deletion.
        /// </summary>
        public decimal StornoPayment(CmdExecutor.TenderCode code, decimal amount)
        {
            return LoggedRun(() =>
            {
                if (this._ffdVersion > 1)
                {
                    throw EcrException.UnsupportedFfd(this._ffdVersion);
                }
                if (amount < 0)
                {
                    throw EcrException.ValueMustBePositive(amount);
                }
                decimal remainder;
                return ApplyPayment(code, -amount, out remainder);
            });
        }
        /// <summary>
        /// The device always gets the absolute amount, and the sign picks add or delete; zero
        /// counts as an add. The remainder comes from the device. The signed tender is then
        /// recorded through the base AddTender, and its result is returned.
        /// </summary>
        internal decimal ApplyPayment(CmdExecutor.TenderCode code, decimal amount, out decimal remainder)
        {
            if (_finished)
            {
                throw EcrException.ReceiptAlreadyFinished;
            }
            Tender t = new Tender()
            {
                Code = code,
                Amount = Math.Abs(amount),
            };
            if (Math.Sign(amount) >= 0)
            {
                remainder = Commands.CmdDocAddTender(t);
            }
            else
            {
                remainder = Commands.CmdDocDelTender(t);
            }
            return AddTender(new Model.Tender()
            {
                Code = code,
                Amount = amount
            });
        }
        #endregion Tendering
        /// <summary>
        /// User info is accepted only outside the _brifFfd mode and only before the receipt is
        /// finished. _fillModel adds it to the model.
        /// </summary>
        public NamedValue UserInfo
        {
            get
            {
                return _userInfo;
            }
            set
            {
                LoggedRun(() =>
                {
                    if (this._brifFfd)
                    {
                        throw EcrException.UnsupportedFfd(this._ffdVersion);
                    }
                    if (_finished)
                    {
                        throw EcrException.ReceiptAlreadyFinished;
                    }
                    _userInfo = value;
                });
            }
        }

        /// <summary>
        /// Like UserInfo, this is rejected in the _brifFfd mode and after the receipt is finished.
        /// </summary>
        public void AddRequisite(string requisite)
        {
            LoggedRun(() =>
            {
                if(this._brifFfd)
                {
                    throw EcrException.UnsupportedFfd(this._ffdVersion);
                }
                if(_finished)
                {
                    throw EcrException.ReceiptAlreadyFinished;
                }
                _model.ReceiptRequisite.Add(requisite);
            });
        }

        private CmdExecutor.DocEndRetuns EndReceipt(CmdExecutor.DocEndMode mode)
        {
            (Ecr.Fdm as Native.FDExecutor).AddFD(_model);
            return Commands.CmdDocEnd(_model, mode);
        }

        /// <summary>
        /// If the registered value equals a defined TaxationType value, that value is used.
        /// Otherwise it is a combination, and DefaultReceiptTaxation must be non-zero and share at
        /// least one flag with it. Example: registered A|B with default A returns A. The default is
        /// returned as set, even if it has flags outside the registered ones.
        /// </summary>
        private TaxationType DetermineTaxation(TaxationType regTaxations)
        {
            foreach (object o in Enum.GetValues(typeof(TaxationType)))
            {
                if (o.Equals(regTaxations))
                {
                    return regTaxations;
                }
            }
            if (this.Ecr.CommonSettings == null)
            {
                throw new EcrException(string.Format("При регистрации ККТ указано несколько СНО [{0}]. При создании чека не была указана конкретная СНО и нет настройки по умолчанию (DefaultReceiptTaxation)", regTaxations));
            }
            if ((this.Ecr.CommonSettings.DefaultReceiptTaxation == 0) ||
                (this.Ecr.CommonSettings.DefaultReceiptTaxation & regTaxations) == 0)
            {
                throw new EcrException(string.Format("При регистрации ККТ указано несколько СНО [{0}]. DefaultReceiptTaxation == {1}", regTaxations, this.Ecr.CommonSettings.DefaultReceiptTaxation));
            }
            return this.Ecr.CommonSettings.DefaultReceiptTaxation;
        }


        /// <summary>
        /// In the _brifFfd mode, Added and Storned entries add their cost and Storno entries
        /// subtract theirs, and any other disposition throws. In the other mode the costs of all
        /// Entries2 items are summed.
        /// </summary>
        internal decimal TotalByEntryCost
        {
            get
            {
                decimal t = 0;
                if (_brifFfd)
                {
                    foreach (ReceiptItemEntry ien in _model.Entries)
                    {
                        switch (ien.Disposition)
                        {
                            case EntryDisposition.Added:
                                t += ien.Cost;
                                break;
                            case EntryDisposition.Storned:
                                t += ien.Cost;
                                break;
                            case EntryDisposition.Storno:
                                t -= ien.Cost;
                                break;
                            default:
                                throw new System.ComponentModel.InvalidEnumArgumentException("it.Disposition", (int)ien.Disposition, ien.Disposition.GetType());
                        }
                    }
                }
                else
                {
                    foreach (ReceiptItemEntry2 ien in _model.Entries2)
                    {
                        t += ien.Cost;
                    }
                }
                return t;
            }
        }

        /// <summary>
        /// Reads null in the _brifFfd mode, where setting it throws. Setting null also clears the
        /// model's transfer.
        /// </summary>
        public TransferInfo Transfer
        {
            get
            {
                return _brifFfd ? null : _transfer;
            }
            set
            {
                LoggedRun(
                    () =>
                    {
                        if (_brifFfd)
                        {
                            throw EcrException.UnsupportedFfd(this._ffdVersion);
                        }
                        _transfer = value;
                        _model.Transfer = value?.CreateModel();
                    });
            }
        }

        /// <summary>
        /// Like Transfer, this reads null in the _brifFfd mode and throws when set there.
        /// </summary>
        public RecipientData Recipient
        {
            get
            {
                return _brifFfd ? null : _model.Recipient;
            }
            set
            {
                LoggedRun(
                    () =>
                    {
                        if (_brifFfd)
                        {
                            throw EcrException.UnsupportedFfd(this._ffdVersion);
                        }
                        _model.Recipient = value;
                    });
            }

        }


        // nested types
        internal class BeginInfo : AutoContainerBase
        {
            public TaxationType Taxation;
            public ReceiptDocument.CorrectionReason CorrectionReason;
            public string CustomerAddress;
            public string SenderAddress;
            public CmdExecutor.DocBeginMode Mode;
            public bool Print = true;
            /// <summary>
            /// Print is checked after the base constructor runs. When it is false, NoPrint is added
            /// to Mode alongside any flags already set.
            /// </summary>
            public BeginInfo(object dynamicSource, ILogWriter logWriter) : base(dynamicSource, logWriter)
            {
                if (!Print)
                {
                    Mode |= CmdExecutor.DocBeginMode.NoPrint;
                }
            }
        }
        internal class ExtraInfo : AutoContainerBase
        {
            public string CustomerAddress;
            public string SenderAddress;

            public ExtraInfo(object dynamicSource, ILogWriter logWriter) : base(dynamicSource, logWriter) { }
        }
        public sealed class RunInfo
        {
            public ReceiptKind Operation;
            public ushort PositionsCount;
            public decimal Total;
            public decimal ToPay;
        }
        /// <summary>
        /// Holds the fiscal data of a finished receipt, read back from fiscal storage. Complete
        /// uses it in place of the requisite returned by the device.
        /// </summary>
        public sealed class QRCodeInfo : EcrContext, IFiscalRequisite
        {
            private DateTime _fdt;
            private uint _fn;
            private uint _fsign;
            private decimal _total;
            private ReceiptKind _operation;
            private ushort _n;
            private string _fsId;

            internal QRCodeInfo(EcrCtrl factory, uint totalFdNumbers, ushort shiftFdNumber) : base(factory) 
            {
                ArchiveDoc adoc;
                // Reads the archived document by its overall fiscal document number. Any answer
                // other than Success, or data that is not an ArcReceipt, throws, and Complete
                // catches it.
                FsAnswer fsa = this.Ecr.Draveren.FsDirect.GetDocument(totalFdNumbers, out adoc);
                if (fsa == FsAnswer.Success)
                {
                    if (adoc.Data == null)
                    {
                        throw new Exception(String.Format("Unexpected data  {0}", adoc.Data));
                    }
                    if (!(adoc.Data is ArcReceipt))
                    {
                        throw new Exception(String.Format("Unexpected data  {0}", adoc.Data));
                    }
                    ArcReceipt arec = adoc.Data as ArcReceipt;
                    _fn = arec.Freq.FiscalNumber;
                    _fsign = arec.Freq.FiscalSignature;
                    _fdt = arec.Freq.DT;
                    // The archived total is in hundredths, so 12345 becomes 123.45.
                    _total = ((decimal)arec.Total) / 100;
                    _operation = arec.Operation;
                    // FsId comes from the device's current info, and Number is the shift counter
                    // passed in by the caller.
                    _fsId = this.Ecr.Info.FsId;
                    _n = shiftFdNumber;
                }
                else
                {
                    throw new Exception(String.Format("Unexpected FS answer {0}", fsa));
                }
            }

            public string FsId
            {
                get { return _fsId; }
            }
            public uint FiscalNumber
            {
                get { return _fn; }
            }
            public uint FiscalSignature
            {
                get { return _fsign; }
            }
            public DateTime DT
            {
                get { return _fdt; }
            }
            public Model.ReceiptKind Operation
            {
                get { return _operation; }
            }
            public decimal Total
            {
                get { return _total; }
            }
            public ushort Number
            {
                get { return _n; }
            }
        }
    }
}
