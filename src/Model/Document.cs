/*
 * Defines the data objects for fiscal and non-fiscal documents, their item, payment and tax parts,
 * and the TLV attributes that describe how each field is encoded. FiscalDocument implements
 * ITlvDocument by passing itself to TLVSerializer. It produces either one blob under the tag from
 * DocTag or a list filtered by the subclass's Excludes, and it exposes DocEssential as a separate
 * summary object. Each concrete document picks its tag, its essential data and the tags it leaves
 * out of the list. Registration documents make those choices from the registration type, the
 * change reason and _ecrFfdVersion. A receipt item keeps its VAT rate as whichever Vats slot is
 * non-null, and Apply fills that slot from a device result.
 */
using System;
using System.Collections.Generic;
using Fs.Native; using Draveren.Native;

namespace Draveren.Model
{
    /// <summary>
    /// Plain holder for a non-fiscal document's type, title and payments; none of its fields carry
    /// TLV attributes.
    /// </summary>
    public class NonFiscalDoc
    {
        public CmdExecutor.NFDocType DocType;
        public string Title;
        public List<Tender> Tenders = new List<Tender>();
    }

    /// <summary>
    /// Agent and operator details; OperatorTaxId is the only member here whose length is declared
    /// Fixed (12), and both phone lists start empty rather than null.
    /// </summary>
    public class BankAgent
    {
        [TLV(Length = 24)]
        public string AgentOperation;
        [TLV(Length = 256)]
        public string OperatorAddress;
        [TLV(Length = 12, LengthType = TLVLength.Fixed)]
        public string OperatorTaxId; //nullable
        [TLV(Length = 64)]
        public string OperatorName;
        [TLV(Length = 19)]
        public List<string> AgentPhone = new List<string>();
        [TLV(Length = 19)]
        public List<string> OperatorPhone = new List<string>();
    }
    /// <summary>
    /// Reduced agent record: AgentOperation is explicitly marked IsRequired = false, while both
    /// phone lists start empty rather than null.
    /// </summary>
    public class Agent
    {
        [TLV(Length = 24, IsRequired = false)]
        public string AgentOperation; //nullable

        [TLV(Length = 19)]
        public List<string> AgentPhone = new List<string>();
        [TLV(Length = 19)]
        public List<string> AcceptorPhone = new List<string>();
    }

    /// <summary>
    /// Both members are marked IsRequired = false, so either may be left null; CustomerProxy in the
    /// OA layer creates this object on the first write of a customer name or tax id.
    /// </summary>
    public class RecipientData
    {
        [TLV(Length = 128, IsRequired = false)]
        public string Name; //nullable in ctor to simplify usage

        [TLV(Length = 12, LengthType = TLVLength.Fixed, IsRequired = false)]
        public string TaxId; //nullable in ctor to simplify usage
    }

    public class Supplier
    {
        [TLV(Length = 256)]
        public string Name;
        [TLV(Length = 19)]
        public List<string> Phone = new List<string>();
    }
    /// <summary>
    /// BankAgent and SimpleAgent are the only members explicitly marked IsRequired = false, so
    /// either of them may be left null.
    /// </summary>
    public class TransferData
    {
        [TLV]
        public AgentType Kind;
        [TLV(IsRequired = false)]
        public BankAgent BankAgent; // EmptyTag if null
        [TLV(IsRequired = false)]
        public Agent SimpleAgent;   // EmptyTag if null
        [TLV]
        public Supplier Supplier;
        [TLV(Length = 12, LengthType = TLVLength.Fixed)]
        public string SupplierTaxId;
        [TLV]
        public RecipientData Recipient;
    }

    /// <summary>
    /// Common base for every fiscal document: it holds the requisites shared by all of them and
    /// implements ITlvDocument, leaving the per-type choices to DocTag, DocEssential and Excludes.
    /// </summary>
    public abstract class FiscalDocument : Fs.Native.IFiscalRequisite, ITlvDocument
    {
        /// <summary>
        /// Version number read by RegDocument.DocEssential; values below 3 select the older shapes
        /// of the essential data.
        /// </summary>
        internal UInt32 _ecrFfdVersion;
        internal CmdExecutor.DocBeginMode _beginFdMode;

        [TLV(Length = 16, LengthType = TLVLength.Fixed)]
        public string FsId;
        [TLV]
        public Int32 FiscalNumber;
        [TLV(Length = 6, LengthType = TLVLength.Fixed)]
        public byte[] FsSignature;
        [TLV(Length = 20)]
        public string RegId;
        [TLV]
        public DateTime DT;
        [TLV(Length = 64)]
        public string Operator;
        [TLV(Length = 12, LengthType = TLVLength.Fixed, IsRequired = false)]
        public string OperatorTaxId; // для чековой ленты
        [TLV(Length = 64)]
        public string Title; //afaik not used
        [TLV(Length = 256)]
        public string OwnerName;
        [TLV(Length = 12, LengthType = TLVLength.Fixed)]
        public string OwnerTaxId;
        [TLV(Length = 256, IsRequired = false)]
        public string Location; //afaik not used
        [TLV(Length = 256)]
        public string LocationAddress;

        /// <summary>
        /// Starts as an empty list, not null, so callers can add entries without creating it first.
        /// </summary>
        [TLV(Length = 328)]
        [TLVArrayItem("Info")]
        public List<NamedValue> Infos = new List<NamedValue>(); // ffd3

        [TLV(Length = 6, LengthType = TLVLength.Fixed)]
        public byte[] MsgSignature; // FS will supply itself
        [TLV(Length = 12, LengthType = TLVLength.Fixed, IsRequired = false)]
        public string EcrId; //Обязателен для автоматов (32)
        [TLV(Length = 20, IsRequired = false)]
        public string AutomatId; //Обязателен для автоматов (32)
        [TLV]
        public bool AutomatRemotePrinter; //Обязателен для автоматов (106)

        #region Abstract memebers
        /// <summary>
        /// Tag under which ITlvDocument.Tlv serializes the whole document, and which
        /// ITlvDocument.Type reports as a ushort.
        /// </summary>
        public abstract TLVTag DocTag { get; }
        /// <summary>
        /// Summary object returned through ITlvDocument.Essential; its type differs per subclass: a
        /// DateTime, a ReceiptData, a CloseData, or registration data.
        /// </summary>
        public abstract object DocEssential { get; }
        /// <summary>
        /// Tags left out when the document is produced as a list through ITlvDocument.TlvList; the
        /// full Tlv blob does not consult this list.
        /// </summary>
        protected abstract IEnumerable<TLVTag> Excludes { get; }
        #endregion

        #region Implementing interfaces

        ushort Fs.Native.IFiscalRequisite.Number
        {
            get { return 0; }
        }
        UInt32 Fs.Native.IFiscalRequisite.FiscalNumber
        {
            get { return 0; }
        }
        UInt32 Fs.Native.IFiscalRequisite.FiscalSignature
        {
            get { return 0; }
        }

        byte[] ITlvDocument.Tlv
        {
            get {
                // Serializes the whole object again on every read, so changes made after an
                // earlier read appear in the result.
                return TLVSerializer.Serialize(this, DocTag);
            }
        }
        UInt16 ITlvDocument.Type { get { return (ushort)DocTag; } }

        IEnumerable<TlvAndSource> ITlvDocument.TlvList
        {
            get { return AsTlvList(Excludes); }
        }

        object ITlvDocument.Essential
        {
            get { return DocEssential; }
        }
        /// <summary>
        /// Builds the filtered list: the lambda copies excludes into a new List on each call and
        /// hands it, together with tag t, to ExcludeFilter.
        /// </summary>
        private IEnumerable<TlvAndSource> AsTlvList(IEnumerable<TLVTag> excludes)
        {
            return TLVSerializer.SerializeAsList(this, t => TLVSerializer.ExcludeFilter(new List<TLVTag>(excludes), t));
        }

        #endregion
    }

    /// <summary>
    /// Name and Rate may be left null, while Amount is a plain decimal; DiscountSurcharge reads
    /// Amount to compute a signed adjustment.
    /// </summary>
    public class RatedAmount
    {
        [TLV(Length = 64, IsRequired = false)]
        public string Name;
        [TLV(Type = TLVType.FVLN, IsRequired = false)]
        public decimal? Rate;
        [TLV(Type = TLVType.VLN)]
        public decimal Amount;
    }

    public class NamedValue
    {
        [TLV(Length = 64)]
        public string Name;
        [TLV(Length = 256)]
        public string Value;
    }

    /// <summary>
    /// Registration or re-registration document. Its three constructors fix the registration type
    /// and the change reason, and these then decide the tag, the essential data and the exclusions.
    /// </summary>
    public class RegDocument: FiscalDocument
    {
        /// <summary>
        /// Assigned only by the constructors and never changed afterwards in this class, so the
        /// kind of registration is fixed once the object is built.
        /// </summary>
        RegistrationType _registrationType;
        RegChangeReason _regChangeReason;
        RegChangeReasonEx _regChangeReasonEx;
        RegistrationData _regData;

        [TLV]
        public AgentType Agent_Kind;
        [TLV] //bitmask
        public TaxationType Taxations;
        [TLV]
        public bool RegModeStandalone;
        [TLV]
        public bool RegModeForm;
        [TLV]
        public bool RegModeService;
        [TLV]
        public bool RegModeCrypto;
        [TLV]
        public bool RegModeAutomatic;
        [TLV]
        public bool RegModeInternet;
        // for services
        [TLV(Length = 12, LengthType = TLVLength.Fixed)]
        public string OfdTaxId;
        [TLV(Length = 256, IsRequired = false)]
        public string OfdName;
        // for administration
        [TLV]
        public bool RegModeExcise;
        [TLV]
        public bool RegModeGambling;
        [TLV]
        public bool RegModeLotery;

        [TLV(Length = 64, IsRequired = false)]
        public string SenderAddress;
        [TLV(Length = 256, IsRequired = false)]
        public string TaxAuthorityUrl;

        public RegChangeReason RegChangeReason
        {
            get { return _regChangeReason; }
        }
        public RegChangeReasonEx RegChangeReasonEx
        {
            get { return _regChangeReasonEx; }
        }
        /// <summary>
        /// Accepts Create or ChangeFs and rejects Change with ArgumentException. For ChangeFs both
        /// reason fields take their FS values; for Create they keep their enum defaults.
        /// </summary>
        public RegDocument(RegistrationType regType, RegistrationData rd)
        {
            if (regType == RegistrationType.Change)
                throw new ArgumentException("Для перерегистрации без замены ФН используй другой constructor класса");
            _registrationType = regType;
            if (_registrationType == RegistrationType.ChangeFs)
            {
                _regChangeReason = RegChangeReason.FS;
                _regChangeReasonEx = RegChangeReasonEx.Fs;
            }
            _regData = rd;
        }
        /// <summary>
        /// Re-registration that keeps the current FS. Any reason except FS is accepted, the type
        /// becomes Change, and _regChangeReasonEx keeps its default.
        /// </summary>
        public RegDocument(RegChangeReason regChangeReason, RegistrationData rd)
        {
            if (regChangeReason == Fs.Native.RegChangeReason.FS)
                throw new ArgumentException("Для перерегистрации с заменой ФН используй другой constructor класса");
            _registrationType = Fs.Native.RegistrationType.Change;
            _regChangeReason = regChangeReason;
            _regData = rd;
        }
        public RegDocument(RegChangeReasonEx regChangeReasonEx, RegistrationData rd)
        {
            // The type follows the Fs flag: if the Fs bit is present the type is ChangeFs,
            // otherwise Change. For example, Fs combined with another flag still gives ChangeFs.
            // This constructor stores only the extended reason.
            if ((regChangeReasonEx & RegChangeReasonEx.Fs) != 0)
                this._registrationType = Fs.Native.RegistrationType.ChangeFs;
            else
                this._registrationType = Fs.Native.RegistrationType.Change;
            this._regChangeReasonEx = regChangeReasonEx;
            this._regData = rd;
        }

        public RegistrationType RegistrationType
        {
            get { return _registrationType; }
        }

        #region FiscalDocument Impl

        public override TLVTag DocTag
        {
            // Only Create maps to DocReg; every other registration type uses DocRegChange.
            get { return _registrationType == RegistrationType.Create ? TLVTag.DocReg : TLVTag.DocRegChange; }
        }

        public override object DocEssential
        {
            get
            {
                // Four cases. For any type other than Change, a version below 3 returns the raw
                // RegistrationData, and a later version returns an extended wrapper carrying
                // _regChangeReasonEx. For Change, a version below 3 pairs the data with
                // _regChangeReason, and a later version returns the same extended wrapper. For
                // example, Create at version 2 yields _regData itself.
                if (_registrationType != RegistrationType.Change)
                    if (_ecrFfdVersion < 3)
                        return _regData;
                    else
                        return new RegChangeDataEx() { Base = new RegistrationDataEx { Base = _regData }, Reason = _regChangeReasonEx };
                else
                    if (_ecrFfdVersion < 3)
                        return new RegChangeData() { Base = _regData, Reason = _regChangeReason };
                    else
                        return new RegChangeDataEx() { Base = new RegistrationDataEx { Base = _regData }, Reason = _regChangeReasonEx };
            }
        }
        protected override IEnumerable<TLVTag> Excludes
        {
            get
            {
                // Requisites left out of the list for every registration, whatever its type.
                TLVTag[] excl = new TLVTag[]
                    {
                        TLVTag.FsId, TLVTag.FiscalNumber, TLVTag.FsSignature, 
                        TLVTag.DateTime, TLVTag.RegId, 
                        TLVTag.OwnerTaxId, TLVTag.Taxations, 
                        TLVTag.RegModeStandalone, TLVTag.RegModeForm, TLVTag.RegModeService, 
                        TLVTag.RegModeCrypto, TLVTag.RegModeAutomatic, TLVTag.RegModeInternet
                    };
                // Only Change adds more, chosen by _regChangeReason: Ofd also drops OwnerName and
                // LocationAddress, Owner also drops OfdTaxId, and any other reason adds nothing.
                // ChangeFs and Create return the base array unchanged.
                if (_registrationType == RegistrationType.Change)
                {
                    var nv = new List<TLVTag>(excl);
                    if (_regChangeReason == Fs.Native.RegChangeReason.Ofd)
                        nv.AddRange(new TLVTag[] { TLVTag.OwnerName, TLVTag.LocationAddress });
                    if (_regChangeReason == Fs.Native.RegChangeReason.Owner)
                        nv.AddRange(new TLVTag[] { TLVTag.OfdTaxId });
                    return nv;
                }
                else
                    return excl;
            }
        }
        #endregion
    }
    /// <summary>
    /// Closing document with tag DocRegClose; its essential data is built from the document's DT
    /// and RegId.
    /// </summary>
    public class CloseFsDocument: FiscalDocument
    {
        [TLV] // will be generated inside KKM
        public Int32 ShiftNumber;

        public override object DocEssential
        {
            get 
            {
                return new CloseData() { DT = this.DT, RegId = this.RegId };
            }
        }
        public override TLVTag DocTag
        {
            get { return TLVTag.DocRegClose; }
        }
        protected override IEnumerable<TLVTag> Excludes
        {
            get
            {
                return new TLVTag[]
                    {
                        TLVTag.FsId, TLVTag.FiscalNumber, TLVTag.FsSignature,
                        TLVTag.DateTime, TLVTag.RegId,
                        TLVTag.OwnerTaxId, TLVTag.Taxations
                    };
            }
        }
    }
    /// <summary>
    /// Shift-opening document; as in ShiftCloseDocument and ReportDocument, its essential data is
    /// just the document time DT.
    /// </summary>
    public class ShiftOpenDocument: FiscalDocument
    {
        [TLV(Length = 328, IsRequired = false)]
        public NamedValue MessageToOfd; // только для открытия смены

        public override TLVTag DocTag
        {
            get { return TLVTag.DocOpenShift; }
        }

        public override object DocEssential
        {
            get { return DT; }
        }

        protected override IEnumerable<TLVTag> Excludes
        {
            get
            {
                // The same six tags that ShiftCloseDocument excludes.
                return new TLVTag[]
                    {
                        TLVTag.FsId, TLVTag.FiscalNumber, TLVTag.FsSignature, 
                        TLVTag.DateTime, TLVTag.OwnerTaxId, TLVTag.RegId
                    };
            }
        }
    }
    public class ShiftCloseDocument : FiscalDocument
    {
        public override TLVTag DocTag
        {
            get { return TLVTag.DocCloseShift; }
        }
        public override object DocEssential
        {
            get { return DT; }
        }
        protected override IEnumerable<TLVTag> Excludes
        {
            get
            {
                return new TLVTag[]
                    {
                        TLVTag.FsId, TLVTag.FiscalNumber, TLVTag.FsSignature, 
                        TLVTag.DateTime, TLVTag.OwnerTaxId,  TLVTag.RegId
                    };
            }
        }
    }
    /// <summary>
    /// Report document whose exclusions, besides the FS, time and registration tags, also name
    /// RegModeStandalone, FirstNoAckNumber, NoAckCounter and FirstNoAckDate.
    /// </summary>
    public class ReportDocument : FiscalDocument
    {
        public override TLVTag DocTag
        {
            get { return TLVTag.DocReport; }
        }
        public override object DocEssential
        {
            get { return DT; }
        }
        protected override IEnumerable<TLVTag> Excludes
        {
            get
            {
                return new TLVTag[]
                    {
                        TLVTag.OwnerTaxId, TLVTag.DateTime, TLVTag.RegModeStandalone, TLVTag.FirstNoAckNumber,
                        TLVTag.NoAckCounter, TLVTag.FirstNoAckDate,
                        TLVTag.FsId, TLVTag.FiscalNumber, TLVTag.FsSignature, TLVTag.RegId
                    };
            }
        }
    }

    /// <summary>
    /// Payment line holding a payment code and its amount, with no TLV attributes; used by
    /// NonFiscalDoc and FiscalDocumentWithTotal.
    /// </summary>
    public class Tender
    {
        public CmdExecutor.TenderCode Code;
        public decimal Amount;
    }

    /// <summary>
    /// One nullable amount per VAT rate. For an item, the slot that is non-null selects its rate
    /// (see ReceiptItemEntry.VatCode), and Apply stores the tax amount there.
    /// </summary>
    public class Vats
    {
        [TLV(Type = TLVType.VLN)]
        public decimal? VATNo;
        [TLV(Type = TLVType.VLN)]
        public decimal? VAT0;
        [TLV(Type = TLVType.VLN)]
        public decimal? VAT18;
        [TLV(Type = TLVType.VLN)]
        public decimal? VAT10;
        [TLV(Type = TLVType.VLN)]
        public decimal? VAT18Included;
        [TLV(Type = TLVType.VLN)]
        public decimal? VAT10Included;
    }

    /// <summary>
    /// Totals per payment category; each is nullable, so an unused category can stay unset.
    /// </summary>
    public class DocTotals
    {
        [TLV(Type = TLVType.VLN)]
        public decimal? TotalCash;
        [TLV(Type = TLVType.VLN)]
        public decimal? TotalNonCash;
        [TLV(Type = TLVType.VLN)]
        public decimal? TotalAdvance;
        [TLV(Type = TLVType.VLN)]
        public decimal? TotalCredit;
        [TLV(Type = TLVType.VLN)]
        public decimal? TotalBarter;
    }

    /// <summary>
    /// Base for documents that carry a number, shift, operation, taxation and total. It builds
    /// ReceiptData as the essential data and supplies a shared exclusion list, while subclasses
    /// assign _docTag.
    /// </summary>
    public abstract class FiscalDocumentWithTotal: FiscalDocument
    {
        [TLV]
        public int DocNumber;
        [TLV]
        public int ShiftNumber;

        [TLV(Length = 256, IsRequired = false)]
        public string Url;

        [TLV]
        public ReceiptKind Operation;
        [TLV]
        public TaxationType Taxation;
        /// <summary>
        /// Created up front so callers can fill a rate slot without a null check; the same holds
        /// for Totals.
        /// </summary>
        [TLV]
        public Vats Vats = new Vats();
        [TLV(Type = TLVType.VLN)]
        public decimal Total;
        [TLV]
        public DocTotals Totals = new DocTotals();


        internal List<Tender> Tenders = new List<Tender>();

        public override object DocEssential
        {
            get
            {
                // Total is turned into hundredths and truncated by the ulong cast: 123.45 becomes
                // 12345, and 1.239 becomes 123.
                return
                    new ReceiptData()
                        {
                            DT = this.DT, Operation = this.Operation,
                            Total = (ulong)(Total * 100)
                        };
            }
        }
        protected override IEnumerable<TLVTag> Excludes
        {
            get
            {
                // Besides the FS and time tags, DocNumber, ShiftNumber, Operation and Total are
                // also left out of the list.
                return new TLVTag[] { 
                    TLVTag.FsId, TLVTag.RegId, TLVTag.FiscalNumber, TLVTag.FsSignature, TLVTag.DateTime,
                    TLVTag.OwnerTaxId, TLVTag.DocNumber, TLVTag.ShiftNumber,
                    TLVTag.Operation, TLVTag.Total};
            }
        }
        /// <summary>
        /// Stays _Unknown until a subclass constructor assigns it; ReceiptDocument returns it as
        /// DocTag.
        /// </summary>
        protected TLVTag _docTag = TLVTag._Unknown;
    }

    /// <summary>
    /// Receipt or form document with items, adjustments and optional transfer, recipient and
    /// correction details.
    /// </summary>
    public class ReceiptDocument: FiscalDocumentWithTotal
    {
        [TLV(Length = 64, IsRequired = false)]
        public string CustomerAddress;
        [TLV(Length = 64, IsRequired = false)]
        public string SenderAddress;
        [TLV(IsRequired = false)]
        public TransferData Transfer;
        [TLV(IsRequired = false)]
        public RecipientData Recipient;

        [TLV(Length = 16)]
        [TLVArrayItem("ReceiptRequisite")]
        public List<string> ReceiptRequisite = new List<string>();

        /// <summary>
        /// Correction details; DT is marked required and defaults to the local date at midnight,
        /// taken when the object is created.
        /// </summary>
        public class CorrectionReason
        {
            [TLV]
            public CorrectionKind Kind;
            [TLV(IsRequired = false, Length = 256)]
            public string Name;
            [TLV(IsRequired = false, Length = 32)]
            public string Number;
            [TLV(IsRequired = true)]
            public DateTime DT = DateTime.Now.Date;
        }
        [TLV(IsRequired = false)]
        public CorrectionReason CorrectionCause;

        [TLV(Length = 328)]
        [TLVArrayItem("Item")]
        public List<ReceiptItemEntry> Entries = new List<ReceiptItemEntry>();
        [TLV(Length = 328)]
        [TLVArrayItem("Item")]
        public List<ReceiptItemEntry2> Entries2 = new List<ReceiptItemEntry2>();
        [TLV(Length = 160)]
        [TLVArrayItem("Adjustment")]
        public List<DiscountSurcharge> Adjustments = new List<DiscountSurcharge>();

        /// <summary>
        /// The public constructor always makes a receipt; only the internal one can choose DocForm,
        /// by passing notForm = false.
        /// </summary>
        public ReceiptDocument() { _docTag = TLVTag.DocReceipt; }
        internal ReceiptDocument(bool notForm) { _docTag = notForm ? TLVTag.DocReceipt : TLVTag.DocForm; }
        public override TLVTag DocTag { get { return _docTag; }}

        internal bool IsCustmerAddressAdded { get; set; }
        internal bool IsSenderAddressAdded { get; set; }
    }

    public class DiscountSurcharge
    {
        [TLV]
        public RatedAmount Discount;
        [TLV]
        public RatedAmount Surcharge;
        /// <summary>
        /// Signed value: a surcharge gives its own amount, otherwise a discount gives its negated
        /// amount, otherwise 0. For example, Discount.Amount 5 with no Surcharge gives -5; when
        /// both are set, the surcharge wins.
        /// </summary>
        public decimal Amount
        {
            get { return Surcharge?.Amount ?? -Discount?.Amount ?? 0; }
        }
    }

    /// <summary>
    /// One receipt line: name, barcode, price, quantity, VAT slot and cost, with its own
    /// adjustments and infos.
    /// </summary>
    public class ReceiptItemEntry
    {
        /// <summary>
        /// Has no TLV attribute; the constructor starts it at Added.
        /// </summary>
        internal EntryDisposition Disposition;
        [TLV(Length = 64)]
        public string Name;
        [TLV(Length = 16)]
        public string Barcode;
        [TLV(Type = TLVType.VLN)]
        public decimal Price; // must be non-negative
        [TLV(Type = TLVType.FVLN)]
        public decimal Quantity;
        [TLV]
        public Vats Vats = new Vats();
        [TLV(Type = TLVType.VLN)]
        public decimal Cost;

        [TLV(Length = 160)]
        [TLVArrayItem("Adjustment")]
        public List<DiscountSurcharge> Adjustments = new List<DiscountSurcharge>();

        [TLV(Length = 328)]
        [TLVArrayItem("Info")]
        public List<NamedValue> Infos = new List<NamedValue>(); // ffd3

        public ReceiptItemEntry()
        {
            Disposition = EntryDisposition.Added;
        }

        public CmdExecutor.VatCodeType VatCode
        {
            // Checks the Vats slots in a fixed order (No, 0, 18, 10, 18 included, 10 included) and
            // reports the first non-null one; if every slot is null it throws
            // InvalidOperationException. For example, VAT0 = 0 together with VAT18 = 5 gives Vat0.
            get
            {
                if (Vats.VATNo != null) return CmdExecutor.VatCodeType.NoVat;
                if (Vats.VAT0 != null) return CmdExecutor.VatCodeType.Vat0;
                if (Vats.VAT18 != null) return CmdExecutor.VatCodeType.Vat18;
                if (Vats.VAT10 != null) return CmdExecutor.VatCodeType.Vat10;
                if (Vats.VAT18Included != null) return CmdExecutor.VatCodeType.Vat18Included;
                if (Vats.VAT10Included != null) return CmdExecutor.VatCodeType.Vat10Included;
                throw new InvalidOperationException();
            }
        }

        public decimal VatAmount
        {
            // Reads the slot that VatCode would pick, in the same order, so the code and the
            // amount always refer to one slot; it also throws when every slot is null.
            get
            {
                if (Vats.VATNo != null) return (decimal)Vats.VATNo;
                if (Vats.VAT0 != null) return (decimal)Vats.VAT0;
                if (Vats.VAT18 != null) return (decimal)Vats.VAT18;
                if (Vats.VAT10 != null) return (decimal)Vats.VAT10;
                if (Vats.VAT18Included != null) return (decimal)Vats.VAT18Included;
                if (Vats.VAT10Included != null) return (decimal)Vats.VAT10Included;
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Stores the device-computed Cost, then writes result.Tax into the slot already selected.
        /// The rate must therefore be marked by a non-null Vats slot before the call, or VatCode
        /// throws.
        /// </summary>
        internal void Apply(CmdExecutor.DocAddItemResult result)
        {
            this.Cost = result.Cost;
            switch(this.VatCode) 
            {
                case CmdExecutor.VatCodeType.Vat18:
                    this.Vats.VAT18 = result.Tax;
                    break;
                case CmdExecutor.VatCodeType.Vat10:
                    this.Vats.VAT10 = result.Tax;
                    break;
                case CmdExecutor.VatCodeType.Vat0:
                    this.Vats.VAT0 = result.Tax;
                    break;
                case CmdExecutor.VatCodeType.NoVat:
                    this.Vats.VATNo = result.Tax;
                    break;
                case CmdExecutor.VatCodeType.Vat18Included:
                    this.Vats.VAT18Included = result.Tax;
                    break;
                case CmdExecutor.VatCodeType.Vat10Included:
                    this.Vats.VAT10Included = result.Tax;
                    break;
                default:
                    throw new System.ComponentModel.InvalidEnumArgumentException("ReceiptItemEntry.VatCode", (int)this.VatCode, typeof(VatCode));
            }
        }
    }
}
