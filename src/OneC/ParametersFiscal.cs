/*
 * Declares the XML shapes of the fiscal-register exchange as plain public fields that
 * XmlSerializer maps to and from text. XmlRoot fixes each root element name, and XmlAttribute or
 * XmlElement names map short C# field names onto the XML names. Fields without an XML attribute
 * become child elements. Check and document packages hold mixed position lists, where the element
 * name (TextString, Barcode, FiscalString) picks the subclass that is built. Several classes
 * extend others, so a derived type writes the inherited fields under the same root name.
 */
using System;
using System.Xml.Serialization;


namespace Draveren.OneC
{

/// <summary>
/// Serialized as a single Parameters element whose settings are all attributes; the comment form
/// marks fields that stand apart from the register's own data.
/// </summary>
[XmlRoot("Parameters")]
public class ParametersFiscal
{
   [XmlAttribute] public string CashierName;
   [XmlAttribute] public string CashierVATIN;
   [XmlAttribute] public string KKTNumber;
   [XmlAttribute] public string OrganizationName;
   [XmlAttribute] public string VATIN;
   [XmlAttribute] public string AddressSettle;
   [XmlAttribute] public string PlaceSettle;
   [XmlAttribute] public string TaxVariant;
   [XmlAttribute] public bool   OfflineMode;
   [XmlAttribute] public bool   DataEncryption;
   [XmlAttribute] public bool   ServiceSign;
   [XmlAttribute] public bool   SaleExcisableGoods;
   [XmlAttribute] public bool   SignOfGambling;
   [XmlAttribute] public bool   SignOfLottery;
   [XmlAttribute] public string SignOfAgent;
   [XmlAttribute] public bool   BSOSing;
   [XmlAttribute] public bool   CalcOnlineSign;
   [XmlAttribute] public bool   PrinterAutomatic;  // form
   [XmlAttribute] public bool   AutomaticMode;  // form
   [XmlAttribute] public string AutomaticNumber; // form
   [XmlAttribute] public int    ReasonCode; // form
   [XmlAttribute] public string InfoChangesReasonsCodes; // form
   [XmlAttribute] public string OFDOrganizationName;
   [XmlAttribute] public string OFDVATIN;
   [XmlAttribute] public string FNSWebSite; // form
   [XmlAttribute] public string SenderEmail;
} // class ParametersFiscal

/// <summary>
/// Shares the Parameters root with its base and adds attributes to it.
/// </summary>
[XmlRoot("Parameters")]
public class TableParametersEcr : ParametersFiscal
{
   [XmlAttribute] public string KKTSerialNumber;
   [XmlAttribute] public bool Fiscal;
   [XmlAttribute] public string FFDVersionFN;
   [XmlAttribute] public string FFDVersionKKT;
   [XmlAttribute] public string FNSerialNumber;
   [XmlAttribute] public string DocumentNumber;
   /// <summary>
   /// Kept as a string, so the DateTime attribute text is written and read exactly as given, with
   /// no date conversion.
   /// </summary>
   [XmlAttribute("DateTime")]
   public string xmlstrDT;
} // class TableParametersEcr


/// <summary>
/// Has no XmlRoot or XmlAttribute, so XmlSerializer writes a root named after the class, with each
/// field as a child element.
/// </summary>
public class StatusParameters
{
   public UInt32 BacklogDocumentsCounter;
   public UInt32 BacklogDocumentFirstNumber;
   public DateTime BacklogDocumentFirstDateTime;
} // class StatusParameters


[XmlRoot("InputParameters")]
public class DocIn
{
  [XmlAttribute] public string CashierName;
  /// <summary>
  /// The field name differs from the XML name; the XML uses CashierVATIN.
  /// </summary>
  [XmlAttribute("CashierVATIN")] public string CashierTaxId;
}

[XmlRoot("OutputParameters")]
public class OpenShiftOut
{
   [XmlAttribute] public bool UrgentReplacementFN;
   [XmlAttribute] public bool MemoryOverflowFN;
   [XmlAttribute] public bool ResourcesExhaustionFN;
   [XmlAttribute] public bool OFDtimeout;
}


/// <summary>
/// Adds shift totals and backlog data to the flags of the open-shift output under the same
/// OutputParameters root.
/// </summary>
[XmlRoot("OutputParameters")]
public class CloseShiftOut : OpenShiftOut
{
   [XmlAttribute] public Int32 NumberOfChecks;
   [XmlAttribute] public Int32 NumberOfDocuments;
   [XmlAttribute] public Int32 BacklogDocumentsCounter;
   [XmlAttribute] public UInt32 BacklogDocumentFirstNumber;
   /// <summary>
   /// As an attribute, a DateTime is written in the xs:dateTime form.
   /// </summary>
   [XmlAttribute] public DateTime BacklogDocumentFirstDateTime;
}

[XmlRoot("CheckPackage")]
public class CheckPackage
{
   public CheckParameters Parameters;
   /// <summary>
   /// Each XmlArrayItem pairs an element name with a subclass, so a FiscalString child becomes an
   /// ItemPostion and a Barcode child becomes a BarcodePostion.
   /// </summary>
   [XmlArrayItem("TextString", typeof(TextPostion))]
   [XmlArrayItem("Barcode", typeof(BarcodePostion))]
   [XmlArrayItem("FiscalString", typeof(ItemPostion))]
   public PackagePosition[] Positions;
   public CheckPayments Payments;
}

/// <summary>
/// CheckCorrectionPackage parameters
/// </summary>
public class CorrectionParameters : CheckParametersBase
{
   // PaymentType / TaxVariant
}

/// <summary>
/// CheckCorrectionPackage root
/// </summary>
[XmlRoot("CheckCorrectionPackage")]
public class CorrectionPackage
{
   public CorrectionParameters Parameters;
   // without positions but with Payments
   public CheckPayments Payments;
}

/// <summary>
/// Document root
/// </summary>
[XmlRoot("Document")]
public class DocumentPackage
{
   /// <summary>
   /// Only TextString and Barcode are accepted here, because FiscalString is not among this array's
   /// item names.
   /// </summary>
   [XmlArrayItem("TextString", typeof(TextPostion))]
   [XmlArrayItem("Barcode", typeof(BarcodePostion))]
   // without payments, arbitrary document type as attribute (use [Document] section as it is)
   public PackagePosition[] Positions;
}

public class CheckParametersBase : DocIn
{
   [XmlAttribute] public int PaymentType; // PaymentTypeEnum.Value;
   /// <summary>
   /// An int here, unlike the string TaxVariant of ParametersFiscal, so the attribute text must
   /// parse as a number.
   /// </summary>
   [XmlAttribute] public int TaxVariant; // FNTaxVariantsEnum.Values;
}

public class CheckParameters : CheckParametersBase
{
   [XmlAttribute] public string CustomerEmail;
   [XmlAttribute] public string CustomerPhone;
   [XmlAttribute] public string SenderEmail;
   [XmlAttribute] public string AddressSettle; // Адрес расчетов
   [XmlAttribute] public string PlaceSettle; // Место расчетов
   [XmlAttribute] public int AgentSign;
   public Agent AgentData;
   /// <summary>
   /// Written as a PurveyorData child element, not an attribute.
   /// </summary>
   [XmlElement("PurveyorData")]
   public Supplier SupplierData;
   public string AdditionalAttribute;
   public Draveren.Model.NamedValue UserAttribute;
   public string CustomerInfo; // ДатаОрганизации - inn or name of the organization
   public string CustomerINN;
}

/// <summary>
/// agent service manifestation
/// </summary>
public class Agent
{
   [XmlAttribute] public string PayingAgentOperation;
   [XmlAttribute] public string PayingAgentPhone;
   [XmlAttribute] public string ReceivePaymentsOperatorPhone;
   [XmlAttribute("MoneyTransferOperatorPhone")] public string MtoPhone;
   [XmlAttribute("MoneyTransferOperatorName")] public string MtoName;
   [XmlAttribute("MoneyTransferOperatorAddress")] public string MtoAddress;
   [XmlAttribute("MoneyTransferOperatorVATIN")] public string MtoTaxId;
}

/// <summary>
/// supplier service details
/// </summary>
public class Supplier
{
   [XmlAttribute("PurveyorPhone")] public string Phone;
   [XmlAttribute("PurveyorName")] public string Name;
   [XmlAttribute("PurveyorVATIN")] public string TaxId;
}

/// <summary>
/// product code
/// </summary>
public class ItemCode
{
   [XmlAttribute] public string StampType;
   [XmlAttribute] public string Stamp;
   [XmlAttribute] public string GTIN;
   /// <summary>
   /// Parses StampType and falls back to 0 when it is null, not numeric, or over 65535. For
   /// example, "5" gives 5 and "70000" gives 0.
   /// </summary>
   [XmlIgnore]
   internal UInt16 Type { get { UInt16 v; return UInt16.TryParse(StampType, out v) ? v : (UInt16)0; } }
   /// <summary>
   /// Parses GTIN as a number and gives 0 when it cannot be read. For example, "04600000000000"
   /// gives 4600000000000.
   /// </summary>
   [XmlIgnore]
   internal UInt64 Id { get { UInt64 v; return UInt64.TryParse(GTIN, out v) ? v : 0; } }
   [XmlIgnore]
   internal string Serial { get { return Stamp; } }
}

/// <summary>
/// payments details
/// </summary>
public class CheckPayments
{
   /// <summary>
   /// Each payment kind is a decimal attribute, and an attribute missing on input leaves its field
   /// at 0.
   /// </summary>
   [XmlAttribute] public decimal Cash;
   [XmlAttribute("ElectronicPayment")] public decimal NonCash;
   [XmlAttribute("AdvancePayment")] public decimal Advance;
   [XmlAttribute] public decimal Credit;
   [XmlAttribute("CashProvision")] public decimal Other;
}

/// <summary>
/// positions: text/barcode/fiscal/item
/// </summary>
public abstract class PackagePosition
{
   /// <summary>
   /// The base class is abstract, so positions are always built as one of the subclasses named in
   /// the containing array's item list.
   /// </summary>
   protected PackagePosition() {}
}

/// <summary>
/// fiscal item
/// </summary>
public class ItemPostion : PackagePosition
{
   [XmlAttribute] public string Name;
   [XmlAttribute] public decimal Quantity;
   /// <summary>
   /// Price and Amount carry the discounted values under the XML names PriceWithDiscount and
   /// SumWithDiscount.
   /// </summary>
   [XmlAttribute("PriceWithDiscount")] public decimal Price;
   [XmlAttribute("SumWithDiscount")] public decimal Amount;
   [XmlAttribute("Tax")] public string Vat;
   [XmlAttribute("SignMethodCalculation")] public int ItemPayment;
   [XmlAttribute("SignCalculationObject")] public int ItemFlag;
   [XmlAttribute("SignSubjectCalculationAgent")] public int AgentSign;
   public Agent AgentData;
   [XmlElement("PurveyorData")]
   public Supplier SupplierData;
   [XmlAttribute("MeasurementUnit")] public string Measure;
   [XmlElement("GoodCodeData")]
   public ItemCode Code;
   public string AdditionalAttribute;
   [XmlElement("CountryOfOrigin")] public string OriginalOf;
   [XmlElement("CustomsDeclaration")] public string CustomsId;
   public decimal ExciseAmount;
}

/// <summary>
/// documents and reports supplement
/// </summary>
public class TextPostion : PackagePosition
{
   [XmlAttribute] public string Text;
}

/// <summary>
/// documents barcode
/// </summary>
public class BarcodePostion : PackagePosition
{
   /// <summary>
   /// Enum values are written by member name, so the attribute text must match a BarcodeKind
   /// member.
   /// </summary>
   [XmlAttribute] public BarcodeKind BarcodeType;
   [XmlAttribute] public string Barcode;
}

/// <summary>
/// possible field of send common command
/// </summary>
public class Parameter
{
   [XmlAttribute] public string Caption;
   [XmlAttribute] public string Name;
   [XmlAttribute] public string Description;
   [XmlAttribute] public string TypeValue;
   [XmlAttribute] public string FieldFormat;
   [XmlAttribute] public string DefaultValue;
   [XmlAttribute] public bool   ReadOnly;
   /// <summary>
   /// Written as a ChoiceList element that holds one Item child per entry.
   /// </summary>
   [XmlArray]
   [XmlArrayItem("Item")]
   public ChoiceListItem[] ChoiceList;
}

/// <summary>
/// type of choice value and description
/// </summary>
public class ChoiceListItem
{
   [XmlAttribute] public string Value;
   /// <summary>
   /// Taken from the text content of the Item element, while Value comes from its attribute.
   /// </summary>
   [XmlText] public string Description;
}
}
