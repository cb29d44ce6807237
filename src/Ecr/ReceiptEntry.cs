/*
 * Holds one item line of a receipt in one of two model shapes, chosen in the constructor by the
 * inherited _brifFfd flag: ReceiptItemEntry when it is set, ReceiptItemEntry2 otherwise. Every
 * public property reads from whichever model exists. Each setter that calls into _model2 first
 * throws UnsupportedFfd in the _brifFfd shape. Most setters also throw once Finish has been
 * called. Item codes are kept on _model2 as Base64 text; they come either from raw bytes, from
 * SetCode's binary layout, or from a barcode the constructor recognises as a merchandise code.
 */
using Draveren.Model;
using Draveren.Native;
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Draveren.Ecr
{
    public sealed class ReceiptEntry : FfdDependency
    {
        /// <summary>
        /// Marks the entry as closed. After this, the setters that test _finished, and
        /// AddAdjustment and AddInfo, throw EntryAlreadyFinished. Code, CodeBytes, Requisite and
        /// SetCode do not test the flag.
        /// </summary>
        internal void Finish()
        {
            this._finished = true;
        }

        /// <summary>
        /// Any sign of quantity is accepted. In the _brifFfd shape the sign only sets Disposition
        /// and the stored quantity is its absolute value. In the other shape the quantity is stored
        /// signed.
        /// </summary>
        internal ReceiptEntry(EcrCtrl ecr, string id, string name, CmdExecutor.VatCodeType vatCode, decimal? finalPrice, decimal quantity, decimal? finalCost)
            : base(ecr)
        {
            if (this._brifFfd)
            {
                decimal cost;
                decimal price;
                // For a positive quantity, cost is price times quantity rounded to two places with
                // banker's rounding, or finalCost when no price is given. For example, 1.005 × 1
                // gives 1.00, and 19.99 × 3 gives 59.97. A null finalPrice here needs a non-null
                // finalCost, or .Value throws InvalidOperationException.
                if (quantity > 0)
                {
                    cost = finalPrice.HasValue ? Math.Round(finalPrice.GetValueOrDefault() * Math.Abs(quantity), 2, MidpointRounding.ToEven) : finalCost.Value;
                    price = finalPrice ?? 0m;
                }
                else
                {
                    // Zero and negative quantities take this branch. Both finalPrice and finalCost
                    // must then be non-null.
                    price = finalPrice.Value;
                    cost = finalCost.Value;
                }
                this._model = new ReceiptItemEntry
                {
                    Barcode = id,
                    Name = this.TruncateName(name ?? "<без наименования>"),
                    Price = price,
                    Quantity = Math.Abs(quantity),
                    Cost = cost,
                    Disposition = (Math.Sign(quantity) > 0 ? EntryDisposition.Added : EntryDisposition.Storno)
                };
                // Only the one VAT bucket that matches vatCode is filled. NoVat and Vat0 store the
                // cost itself. The other codes store the tax amount rounded to two places: "on
                // top" rates use cost × rate / 100, so cost 100 with Vat10 gives 10.00; "included"
                // rates use cost × rate / (100 + rate), so cost 118 with Vat18Included gives
                // 18.00. Unknown codes throw.
                switch (vatCode)
                {
                    case CmdExecutor.VatCodeType.NoVat:
                        this._model.Vats.VATNo = cost;
                        break;
                    case CmdExecutor.VatCodeType.Vat0:
                        this._model.Vats.VAT0 = cost;
                        break;
                    case CmdExecutor.VatCodeType.Vat10:
                        this._model.Vats.VAT10 = Math.Round(cost * 10 / 100, 2);
                        break;
                    case CmdExecutor.VatCodeType.Vat18:
                        this._model.Vats.VAT18 = Math.Round(cost * 18 / 100, 2);
                        break;
                    case CmdExecutor.VatCodeType.Vat10Included:
                        this._model.Vats.VAT10Included = Math.Round(cost * 10 / 110, 2);
                        break;
                    case CmdExecutor.VatCodeType.Vat18Included:
                        this._model.Vats.VAT18Included = Math.Round(cost * 18 / 118, 2);
                        break;
                    default:
                        throw new InvalidEnumArgumentException("vatCode", (int)vatCode, typeof(CmdExecutor.VatCodeType));
                }
            }
            else
            {
                this._model2 = new ReceiptItemEntry2
                {
                    Barcode = id,
                    Code = null,
                    Name = this.TruncateName(name ?? "<без наименования>"),
                    Price = (finalPrice ?? 0m),
                    Quantity = quantity,
                    Cost = (finalCost ?? 0m),
                    Flags = ((this._ffdVersion > 2u) ? ItemFlags.Regular : default(ItemFlags)),
                    PaymentKind = ItemPaymentKind.Payoff,
                    VatCodeCmdExecutor = vatCode,
                    Transfer = null
                };
                string bsi;
                string data;
                // When the barcode is recognised and parsed as a merchandise code whose symbology
                // is enabled in config, the plain barcode is dropped and the parsed type, GTIN and
                // serial go into Code through SetCode. MerchCode is readonly, so it can only be
                // filled here, through the out argument; otherwise it keeps its default.
                if (MerchCode.TryDetectSymbology(this._model2.Barcode, out bsi, out data))
                {
                    if (EcrCtrlConfig.Utils.BsiEnabled(bsi) && MerchCode.TryParse(bsi, data, out this.MerchCode))
                    {
                        this._model2.Barcode = null;
                        this.SetCode((ushort)this.MerchCode.MarkingType, this.MerchCode.GTIN, this.MerchCode.Serial);
                    }
                }
            }
        }

        internal ReceiptItemEntry Model
        {
            get
            {
                return this._model;
            }
        }

        internal ReceiptItemEntry2 Model2
        {
            get
            {
                return this._model2;
            }
        }

        private string TruncateName(string source)
        {
            string text = source ?? string.Empty;
            // The name limit is 64 characters when FwType is 11 and FwBuild is below 188, and 128
            // characters in every other case. Longer names are cut, not rejected.
            int maxLength = ((this._ecr.Draveren.FV.FwType == 11 && this._ecr.Draveren.FV.FwBuild < 188) ? 64 : 128);
            if (text.Length > maxLength)
            {
                text = text.Substring(0, maxLength);
            }
            return text;
        }

        public string Id
        {
            get
            {
                // Returns null in the non-_brifFfd shape when the constructor moved a recognised
                // merchandise code out of Barcode.
                return this._brifFfd ? this._model.Barcode : this._model2.Barcode;
            }
        }

        public string Code
        {
            get
            {
                return this._brifFfd ? string.Empty : this._model2.Code;
            }
            set
            {
                this._ecr.Context.LoggedRun(delegate
                {
                    if (this._brifFfd)
                    {
                        throw EcrException.UnsupportedFfd(this._ffdVersion);
                    }
                    // An empty string is ignored and leaves the old code in place. Null, by
                    // contrast, is stored.
                    if (value?.Length == 0)
                    {
                        return;
                    }
                    this._model2.Code = value;
                });
            }
        }

        public byte[] CodeBytes
        {
            get
            {
                // Decodes the stored Base64 code and returns null when no code is set. Text
                // written through the Code setter that is not valid Base64 makes this getter throw
                // FormatException.
                return (this._brifFfd || string.IsNullOrEmpty(this._model2.Code)) ? null : Convert.FromBase64String(this._model2.Code);
            }
            set
            {
                this._ecr.Context.LoggedRun(delegate
                {
                    if (this._brifFfd)
                    {
                        throw EcrException.UnsupportedFfd(this._ffdVersion);
                    }
                    // A null array clears the code to an empty string. The 32-byte cap matches the
                    // largest output SetCode can produce.
                    if (value == null)
                    {
                        this._model2.Code = string.Empty;
                    }
                    else
                    {
                        if (value.Length > 32)
                        {
                            throw EcrException.InvalidArgumentLength("CodeBytes", value.Length);
                        }
                        this._model2.Code = Convert.ToBase64String(value);
                    }
                });
            }
        }

        /// <summary>
        /// Builds the code bytes as mType in two bytes (BinaryWriter writes them little-endian),
        /// then, only when mId is nonzero, the bytes that Utils.ToBigEndian returns for mId with
        /// width 6, then the serial's ASCII bytes. The result is stored as Base64. For example,
        /// mType 5, mId 0 and serial "AB" give the bytes 05 00 41 42, stored as "BQBBQg==".
        /// </summary>
        public void SetCode(ushort mType, ulong mId, string mSerial)
        {
            this._ecr.Context.LoggedRun(delegate
            {
                if (this._brifFfd)
                {
                    throw EcrException.UnsupportedFfd(this._ffdVersion);
                }
                if (mSerial == null)
                {
                    mSerial = string.Empty;
                }
                // The serial limits keep the total at 32 bytes: 2 + 6 + 24 with an id, and 2 + 30
                // without one. Characters outside ASCII become '?' and still count one byte each.
                if ((mId > 0uL && mSerial.Length > 24) || (mId == 0uL && mSerial.Length > 30))
                {
                    throw EcrException.InvalidArgumentLength("mSerial", mSerial.Length);
                }
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
                    {
                        binaryWriter.Write(mType);
                        if (mId > 0uL)
                        {
                            binaryWriter.Write(Utils.ToBigEndian(mId, 6));
                        }
                        binaryWriter.Write(Encoding.ASCII.GetBytes(mSerial));
                    }
                    this._model2.Code = Convert.ToBase64String(memoryStream.ToArray());
                }
            });
        }

        public EntryDisposition Disposition
        {
            get
            {
                // The non-_brifFfd shape has no storno marking, so it always reports Added; the
                // quantity sign carries that meaning there.
                return this._brifFfd ? this._model.Disposition : EntryDisposition.Added;
            }
        }

        public string Name
        {
            get
            {
                return this._brifFfd ? this._model.Name : this._model2.Name;
            }
        }

        public decimal Price
        {
            get
            {
                return this._brifFfd ? this._model.Price : this._model2.Price;
            }
        }

        public decimal Quantity
        {
            get
            {
                return this._brifFfd ? this._model.Quantity : this._model2.Quantity;
            }
        }

        public decimal Cost
        {
            get
            {
                return this._brifFfd ? this._model.Cost : this._model2.Cost;
            }
        }

        public decimal ExciseAmount
        {
            get
            {
                // Setting the amount also rewrites Kind, going through the Kind setter and its
                // guards: zero sets Regular, any positive value sets Excise. A Kind chosen earlier
                // is therefore overwritten, so set Kind after this property if another flag is
                // needed.
                return this._brifFfd ? 0m : this._model2.ExciseAmount;
            }
            set
            {
                this._ecr.Context.LoggedRun(delegate
                {
                    if (this._brifFfd)
                    {
                        throw EcrException.UnsupportedFfd(this._ffdVersion);
                    }
                    if (this._finished)
                    {
                        throw EcrException.EntryAlreadyFinished;
                    }
                    if (value < 0m)
                    {
                        throw new EcrException("Значение Акциза не может быть отрицательным");
                    }
                    if (value == 0m)
                    {
                        this.Kind = ItemFlags.Regular;
                    }
                    else
                    {
                        this.Kind = ItemFlags.Excise;
                    }
                    this._model2.ExciseAmount = value;
                });
            }
        }

        public string OriginalOf
        {
            get
            {
                // Reads _model2 directly, without the _brifFfd switch the other getters use.
                return this._model2.OriginalOf;
            }
            set
            {
                this._ecr.Context.LoggedRun(delegate
                {
                    if (this._brifFfd)
                    {
                        throw EcrException.UnsupportedFfd(this._ffdVersion);
                    }
                    if (this._finished)
                    {
                        throw EcrException.EntryAlreadyFinished;
                    }
                    // Accepts one to three digits and pads them on the right to three characters;
                    // for example, "7" is stored as "7" followed by two spaces. A null value makes
                    // Regex.IsMatch throw ArgumentNullException.
                    Regex regex = new Regex(this._originalOfExpression);
                    if (!regex.IsMatch(value))
                    {
                        throw new EcrException("OriginalOf не соотвествует ограничению '" + this._originalOfExpression + "'");
                    }
                    this._model2.OriginalOf = value.PadRight(3, ' ');
                });
            }
        }

        public string CustomsId
        {
            get
            {
                // Reads _model2 directly, like OriginalOf.
                return this._model2.CustomsId;
            }
            set
            {
                this._ecr.Context.LoggedRun(delegate
                {
                    if (this._brifFfd)
                    {
                        throw EcrException.UnsupportedFfd(this._ffdVersion);
                    }
                    if (this._finished)
                    {
                        throw EcrException.EntryAlreadyFinished;
                    }
                    this._model2.CustomsId = value;
                });
            }
        }

        public CmdExecutor.VatCodeType VatCode
        {
            get
            {
                return this._brifFfd ? this._model.VatCode : this._model2.VatCodeCmdExecutor;
            }
        }

        public decimal VatAmount
        {
            get
            {
                return this._brifFfd ? this._model.VatAmount : this._model2.VatAmount;
            }
        }

        public int Position
        {
            get
            {
                return this._position;
            }
        }

        public DiscountSurcharge AddAdjustment(string name, decimal value, decimal? baseAmount = null)
        {
            return this._ecr.Context.LoggedRun<DiscountSurcharge>(delegate
            {
                // The guard here is _ffdVersion above 1, not _brifFfd, and the adjustment goes
                // into _model's list. The same object that was added is returned to the caller.
                if (this._ffdVersion > 1u)
                {
                    throw EcrException.UnsupportedFfd(this._ffdVersion);
                }
                if (this._finished)
                {
                    throw EcrException.EntryAlreadyFinished;
                }
                DiscountSurcharge discountSurcharge = Receipt.CreateAdjustment(name, value, baseAmount);
                this._model.Adjustments.Add(discountSurcharge);
                return discountSurcharge;
            });
        }

        public void AddInfo(string name, string value)
        {
            this._ecr.Context.LoggedRun(delegate
            {
                // Same version guard as AddAdjustment; each call appends a name/value pair to
                // _model.Infos, duplicates included.
                if (this._ffdVersion > 1u)
                {
                    throw EcrException.UnsupportedFfd(this._ffdVersion);
                }
                if (this._finished)
                {
                    throw EcrException.EntryAlreadyFinished;
                }
                this._model.Infos.Add(new NamedValue
                {
                    Name = name,
                    Value = value
                });
            });
        }

        public string Measure
        {
            get
            {
                return this._brifFfd ? null : this._model2.Measure;
            }
            set
            {
                this._ecr.Context.LoggedRun(delegate
                {
                    if (this._brifFfd)
                    {
                        throw EcrException.UnsupportedFfd(this._ffdVersion);
                    }
                    if (this._finished)
                    {
                        throw EcrException.EntryAlreadyFinished;
                    }
                    this._model2.Measure = value;
                });
            }
        }

        public TransferInfo Transfer
        {
            get
            {
                return this._brifFfd ? null : this._transfer;
            }
            set
            {
                this._ecr.Context.LoggedRun(delegate
                {
                    if (this._brifFfd)
                    {
                        throw EcrException.UnsupportedFfd(this._ffdVersion);
                    }
                    if (this._finished)
                    {
                        throw EcrException.EntryAlreadyFinished;
                    }
                    // Keeps the caller's object for the getter, and puts the model built by
                    // CreateModel at this moment into _model2. Null clears both.
                    this._transfer = value;
                    this._model2.Transfer = value?.CreateModel();
                });
            }
        }

        public ItemPaymentKind PaymentKind
        {
            get
            {
                // Payoff is both the constructor default and the fixed value in the _brifFfd
                // shape.
                return this._brifFfd ? ItemPaymentKind.Payoff : this._model2.PaymentKind;
            }
            set
            {
                this._ecr.Context.LoggedRun(delegate
                {
                    if (this._brifFfd)
                    {
                        throw EcrException.UnsupportedFfd(this._ffdVersion);
                    }
                    if (this._finished)
                    {
                        throw EcrException.EntryAlreadyFinished;
                    }
                    this._model2.PaymentKind = value;
                });
            }
        }

        public ItemFlags Kind
        {
            get
            {
                return this._brifFfd ? ItemFlags.Regular : this._model2.Flags;
            }
            set
            {
                this._ecr.Context.LoggedRun(delegate
                {
                    if (this._brifFfd)
                    {
                        throw EcrException.UnsupportedFfd(this._ffdVersion);
                    }
                    if (this._finished)
                    {
                        throw EcrException.EntryAlreadyFinished;
                    }
                    this._model2.Flags = value;
                });
            }
        }

        public string Requisite
        {
            get
            {
                return this._brifFfd ? null : this._model2.Requisite;
            }
            set
            {
                this._ecr.Context.LoggedRun(delegate
                {
                    if (this._brifFfd)
                    {
                        throw EcrException.UnsupportedFfd(this._ffdVersion);
                    }
                    // Unlike most setters, this one has no _finished check.
                    this._model2.Requisite = value;
                });
            }
        }

        /// <summary>
        /// Set only by Finish; internal so other code in the assembly can read it.
        /// </summary>
        internal bool _finished;

        /// <summary>
        /// Filled only in the _brifFfd shape; _model2 is filled only in the other shape. Exactly
        /// one of the two is non-null after construction.
        /// </summary>
        private ReceiptItemEntry _model;

        private ReceiptItemEntry2 _model2;

        public readonly MerchCode MerchCode;

        /// <summary>
        /// Reported by Position; this class never writes it, and it is internal so other code in
        /// the assembly can assign it.
        /// </summary>
        internal int _position;

        /// <summary>
        /// The object last given to the Transfer setter, kept apart from the model built from it.
        /// </summary>
        private TransferInfo _transfer;

        /// <summary>
        /// Pattern OriginalOf must match before it is padded: one to three digits.
        /// </summary>
        private string _originalOfExpression = "^\\d{1,3}$";
    }
}
