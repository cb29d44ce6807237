/*
 * Declares the records exchanged with the fiscal storage and a reflection-driven binary codec that
 * converts them to and from bytes. DataWriter.WriteClass and DataReader.ReadTo walk an object's
 * public fields in the order GetFields returns them and map each CLR type to a fixed layout: one
 * byte for bytes, enums and booleans, little-endian integers, amounts cut to a RawSize width, 3-
 * or 5-byte dates, and fixed-width padded text taken from the ASCII attribute. Class-typed fields
 * recurse, and ReadTo chooses the concrete class of an archive payload from fields it has already
 * read in the same object. After every field the raw bytes are read back from the stream and
 * passed to FsSessionData, so the stream must be both seekable and readable.
 */
using System;
using System.IO;
using System.Reflection;
using Draveren.Model;

namespace Fs.Native
{
	/// <summary>
	/// Marks a string field as fixed-width text: the writer pads it to Length and the reader
	/// consumes exactly Length chars, so both directions agree on the field's size.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
	class ASCIIAttribute : Attribute
	{
		int _padRightLength;
		public ASCIIAttribute(int Length)
		{
			_padRightLength = Length;
		}

		public int Length { get { return _padRightLength; } }

		/// <summary>
		/// Pads the value's text with trailing spaces to the declared width; text longer than the
		/// width throws instead of being cut. With width 12, "123" becomes "123" followed by nine
		/// spaces.
		/// </summary>
		public char[] Format(object source)
		{
			if (source.ToString().Length > _padRightLength)
				throw new Exception("ASCIIAttribute.Length < actual Length");
			return source.ToString().PadRight(_padRightLength).ToCharArray();
		}
	}

	/// <summary>
	/// Makes the codec store a DateTime as three bytes (year minus 2000, month, day) with no hour
	/// or minute; without it five bytes are used.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
	class DateOnlyAttribute : Attribute
	{
		public DateOnlyAttribute()
		{
		}
	}

	/// <summary>
	/// Width in bytes of a UInt64 amount on the wire; only the low-order little-endian bytes are
	/// kept, so Size 5 holds values up to 2^40 - 1 and Size 6 up to 2^48 - 1. UInt64 fields without
	/// it take all eight bytes.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	class RawSizeAttribute : Attribute
	{
		byte _size;
		public RawSizeAttribute(byte size)
		{
			_size = size;
		}
		public byte Size { get { return _size; } }
	}

	/// <summary>
	/// Fiscal number and signature pair; the interface's Number does not exist at this level and
	/// throws, so callers that need a document number must use FdRequisite.
	/// </summary>
	public class FdRequisiteBase : IFiscalRequisite
	{
		public uint FiscalNumber;
		public uint FiscalSignature;
		uint IFiscalRequisite.FiscalNumber { get { return FiscalNumber; } }
		uint IFiscalRequisite.FiscalSignature { get { return FiscalSignature; } }
		ushort IFiscalRequisite.Number { get { throw new InvalidOperationException(); } }

		public override string ToString()
		{
			return String.Format("FiscalNumber={0}; FiscalSignature={1}", FiscalNumber, FiscalSignature);
		}
	}

	/// <summary>
	/// Adds a document number to a nested FdRequisiteBase, and forwards the interface's fiscal
	/// number and signature to Fd.
	/// </summary>
	public class FdRequisite : IFiscalRequisite
	{
		public FdRequisiteBase Fd = new FdRequisiteBase();
		public ushort Number;
		ushort IFiscalRequisite.Number { get { return Number; } }
		uint IFiscalRequisite.FiscalNumber { get { return ((IFiscalRequisite)Fd).FiscalNumber; } }
		uint IFiscalRequisite.FiscalSignature { get { return ((IFiscalRequisite)Fd).FiscalSignature; } }
	}

	/// <summary>
	/// Field order is the wire order: a five-byte date and time, 12- and 20-char padded ids, then
	/// taxation and mode as one byte each.
	/// </summary>
	public class RegistrationData
	{
		public DateTime DT;
		[ASCII(12)]
		public string TaxId;
		[ASCII(20)]
		public string RegId;
		public TaxationType Taxations;
		public RegModeType Mode;

		public override string ToString()
		{
			return String.Format("DT={0}; TaxId={1}; RegId={2}; Taxations={3}; Mode={4}", DT, TaxId, RegId, Taxations, Mode);
		}
	}

	public class RegistrationDataEx
	{
		public RegistrationData Base = new RegistrationData();
		public RegModeExType ModeEx;
		[ASCII(12)]
		public string OfdTaxId;

		public override string ToString()
		{
			return String.Format("{0}; ModeEx={1}; OfdTaxId={2}", Base.ToString(), ModeEx, OfdTaxId);
		}
	}

	public class RegChangeData
	{
		public RegistrationData Base = new RegistrationData();
		public RegChangeReason Reason;

		public override string ToString()
		{
			return String.Format("{0}; Reason={1}", Base.ToString(), Reason);
		}
	}

	public class RegChangeDataEx
	{
		public RegistrationDataEx Base = new RegistrationDataEx();
		/// <summary>
		/// ReasonValue is the field that is serialized, as four bytes; Reason is a property, which
		/// GetFields does not return, so it only shows the stored number as the enum.
		/// </summary>
		public uint ReasonValue = 0;
		public RegChangeReasonEx Reason
		{
			get { return (RegChangeReasonEx)ReasonValue; }
			set { ReasonValue = (uint)value; }
		}

		public override string ToString()
		{
			return String.Format("Reason={0}; [{1}]", Reason, Base.ToString());
		}
	}

	public class CloseData
	{
		public DateTime DT;
		[ASCII(20)]
		public string RegId;
	}

	public class ShiftData
	{
		public byte Open;
		public ushort Number;
		public ushort DocCounter;
	}

	public class ReceiptData
	{
		public DateTime DT;
		public ReceiptKind Operation;
		[RawSize(5)]
		public UInt64 Total;
	}

	public class ReportRequisite
	{
		public FdRequisiteBase Base;
		public uint NoAckCounter;
		/// <summary>
		/// Stored as three bytes, with no time part.
		/// </summary>
		[DateOnlyAttribute]
		public DateTime FirstNoAckDate;
		internal ReportRequisite()
		{
			Base = new FdRequisiteBase();
		}
	}

	public class StatusData: MarshalByRefObject
	{
		public LifecyclePhaseType Phase;
		public DocumentType CurrentDocType;
		public Boolean CurrentDocReceived;
		public Boolean ShiftOpened;
		public AlertType Alerts;
		public DateTime LastDocTime;
		[ASCII(16)]
		public string FsId;
		public uint LastDocNum;
	}

	public class VersionData : MarshalByRefObject
	{
		[ASCII(16)]
		public string Version;
		public Boolean IsProduction;
	}

	/// <summary>
	/// DateEnd starts at MinValue, which is also what ReadDateTime returns when the month or day
	/// byte is zero.
	/// </summary>
	class DateEndData
	{
		[DateOnly]
		public DateTime DateEnd = DateTime.MinValue;
	}

	public class RegStat: MarshalByRefObject
	{
		public Byte RegCountRemains;
		public Byte RegCount;
		[DateOnly]
		public DateTime Expired = DateTime.MinValue;
	}

	public class FsFormat : MarshalByRefObject
	{
		public Byte Current;
		public Byte FfdMax;
	}

	public class SpaceRemainder : MarshalByRefObject
	{
		public uint Free5YearsCount;
		public uint Free30DaysKb;
	}

	/// <summary>
	/// Every nested object is created up front, so ReadTo fills it in place instead of having to
	/// construct it.
	/// </summary>
	public class Totals
	{
		public ushort ShiftN = 0;
		public uint AllCount = 0;
		public ReceiptTotalsByKind RcptIncome = new ReceiptTotalsByKind();
		public ReceiptTotalsByKind RcptIncomeBack = new ReceiptTotalsByKind();
		public ReceiptTotalsByKind RcptOutcome = new ReceiptTotalsByKind();
		public ReceiptTotalsByKind RcptOutcomeBack = new ReceiptTotalsByKind();
		public CountAmountsByKind Corrections = new CountAmountsByKind();
	}

	public class AllCounters
	{
		public ushort ShiftN = 0;
		public Counters Receipts = new Counters();
		public Counters Corrections = new Counters();
	}

	public class Counters
	{
		public uint Total = 0;
		public uint Income = 0;
		public uint IncomeBack = 0;
		public uint Outcome = 0;
		public uint OutcomeBack = 0;
	}

	public class TotalsByKind
	{
		public ReceiptTotalsByKind Receipts = new ReceiptTotalsByKind();
		public CountAmount Corrections = new CountAmount();
	}

	public class CountAmountsByKind
	{
		public UInt32 Count = 0;
		public CountAmount Income = new CountAmount();
		public CountAmount IncomeBack = new CountAmount();
		public CountAmount Outcome = new CountAmount();
		public CountAmount OutcomeBack = new CountAmount();
	}

	/// <summary>
	/// Each record is a 4-byte count followed by twelve 6-byte amounts, 76 bytes in all.
	/// </summary>
	public class ReceiptTotalsByKind
	{
		public UInt32 Count = 0;
		[RawSize(6)]
		public UInt64 Total = 0;
		[RawSize(6)]
		public UInt64 Cash = 0;
		[RawSize(6)]
		public UInt64 Electron = 0;
		[RawSize(6)]
		public UInt64 Advance = 0;
		[RawSize(6)]
		public UInt64 Credit = 0;
		[RawSize(6)]
		public UInt64 Barter = 0;
		[RawSize(6)]
		public UInt64 Vat18 = 0;
		[RawSize(6)]
		public UInt64 Vat10 = 0;
		[RawSize(6)]
		public UInt64 Vat0 = 0;
		[RawSize(6)]
		public UInt64 VatNo = 0;
		[RawSize(6)]
		public UInt64 Vat18Included = 0;
		[RawSize(6)]
		public UInt64 Vat10Included = 0;
	}

	/// <summary>
	/// Takes 10 bytes on the wire: a 4-byte count and a 6-byte amount.
	/// </summary>
	public class CountAmount
	{
		public UInt32 Count = 0;
		[RawSize(6)]
		public UInt64 Amount = 0;
	}

	public class OfdStatus
	{
		public ExchangeStatusType ExchageStatus;
		/// <summary>
		/// Connected and HasPending are properties, so they add no bytes; they are derived from the
		/// status flags and MessageCount.
		/// </summary>
		public Boolean Connected { get { return (this.ExchageStatus & ExchangeStatusType.Connected) == ExchangeStatusType.Connected; } }
		public MessageReadStatusType MessageReadStatus;
		public Boolean HasPending { get { return MessageCount > 0; } }
		public ushort MessageCount;
		public uint DocumentNumber;
		[DateOnly]
		public DateTime DocumentDT;
	}

	public class AcknowledgeResult
	{
		public byte OfdCode;
		public AckRejectType RejectReason;
		public byte[] Message;
	}

	/// <summary>
	/// ReadTo reads TlvTag and Acknowledged first and then creates Data from the tag. FsMode is
	/// internal static, so GetFields (public members only) leaves it out of the layout; when it is
	/// anything other than Fs1, registration records are read into the Ex classes.
	/// </summary>
	public class ArchiveDoc
	{
		public FiscalDocumentTag TlvTag;
		public Boolean Acknowledged;
		public Object Data;	//ArcReg, ArcRegChange, ...
		internal static FsFormatKind FsMode = FsFormatKind.Fs1;
	}

	public class ArcAck
	{
		public DateTime DT;
		public uint FiscalNumber;
		/// <summary>
		/// Preallocated so that ReadTo reads exactly 18 bytes; a null or empty array would take the
		/// rest of the stream.
		/// </summary>
		public byte[] Signature = new byte[18];
	}

	public class RegInfo
	{
		public RegistrationData Data = new RegistrationData();
		public FdRequisiteBase Requisites = new FdRequisiteBase();
	}

	public class RegChangeInfo
	{
		public RegChangeData Data = new RegChangeData();
		public FdRequisiteBase Requisites = new FdRequisiteBase();
	}

	/// <summary>
	/// Adds the document date to the inherited fiscal number and signature; GetFields also returns
	/// the inherited public fields, so they are part of this record's layout.
	/// </summary>
	public class ArchiveCommon : FdRequisiteBase
	{
		public DateTime DT;
	}

	public class ArcReg
	{
		public ArchiveCommon Freq = new ArchiveCommon();
		[ASCII(12)]
		public String TaxId;
		[ASCII(20)]
		public String RegId;
		public TaxationType Taxations;
		public RegModeType Mode;
	}

	public class ArcRegEx
	{
		public ArcReg Base = new ArcReg();
		public RegModeExType ModeEx;
		[ASCII(12)]
		public String OfdTaxId;
	}

	public class ArcRegChange
	{
		public ArcReg Base = new ArcReg();
		public RegChangeReason Reason;
	}

	public class ArcRegChangeEx
	{
		public ArcRegEx Base = new ArcRegEx();
		public uint Reason;
	}

	public class ArcReceipt
	{
		public ArchiveCommon Freq = new ArchiveCommon();
		public ReceiptKind Operation;
		[RawSize(5)]
		public UInt64 Total;
	}

	/// <summary>
	/// Format has to be read before DataEx: zero makes ReadTo create an ArchiveDoc, and any other
	/// value makes it create an ArcReceiptEx.
	/// </summary>
	public class ArchiveDocEx
	{
		public byte Format;
		public object DataEx;
	}

	public class ArcReceiptEx
	{
		/// <summary>
		/// Read before Tag1192; when it is false, ReadTo leaves Tag1192 null and consumes no bytes
		/// for it.
		/// </summary>
		public Boolean Tag1192Exists;
		public FiscalDocumentTag TlvTag;
		public ReceiptKind Operation;
		[RawSize(5)]
		public UInt64 Total;
		[RawSize(5)]
		public UInt64 Cash;
		[RawSize(5)]
		public UInt64 Electron;
		[RawSize(5)]
		public UInt64 Advance;
		[RawSize(5)]
		public UInt64 Credit;
		[RawSize(5)]
		public UInt64 Barter;
		[RawSize(5)]
		public UInt64 Vat18;
		[RawSize(5)]
		public UInt64 Vat10;
		[RawSize(5)]
		public UInt64 Vat0;
		[RawSize(5)]
		public UInt64 VatNo;
		[RawSize(5)]
		public UInt64 Vat18Included;
		[RawSize(5)]
		public UInt64 Vat10Included;
		[ASCII(16)]
		public string Tag1192;
		/// <summary>
		/// Starts null, so ReadTo gives it every remaining byte of the stream; the loop then stops
		/// at the end of the stream and the fields after it keep their initial values.
		/// </summary>
		public byte[] Tag1059List;
		public ArchiveCommon Freq = new ArchiveCommon();
		public byte[] ArchiveSign = new byte[12];
	}
	public class ArcShift
	{
		public ArchiveCommon Freq = new ArchiveCommon();
		public ushort Number;
	}

	public class ArcReport
	{
		public ArchiveCommon Freq = new ArchiveCommon();
		public uint NoAckCounter;
		[DateOnly]
		public DateTime FirstNoAckDate;
	}

	public class ArcCloseFs
	{
		public ArchiveCommon Freq = new ArchiveCommon();
		[ASCII(12)]
		public String TaxId;
		[ASCII(20)]
		public string RegId;
	}

	public class RegInfoEx
	{
		public RegistrationDataEx Data = new RegistrationDataEx();
		public FdRequisiteBase Requisites = new FdRequisiteBase();
	}

	public class RegChangeInfoEx
	{
		public RegChangeDataEx Data = new RegChangeDataEx();
		public FdRequisiteBase Requisites = new FdRequisiteBase();
	}

	/// <summary>
	/// Writes only the types that field layouts use (byte, ushort, uint, ulong, raw byte and char
	/// arrays); the other overloads throw, so an unsupported write fails loudly. Chars are encoded
	/// with TLV&lt;TLVTag&gt;.Encoding.
	/// </summary>
	class DataWriter : BinaryWriter
	{
		public DataWriter(Stream stm) : base(stm, TLV<TLVTag>.Encoding)
		{
		}

		public override void Write(bool value)
		{
			throw new NotImplementedException();
		}

		public override void Write(char ch)
		{
			throw new NotImplementedException();
		}

		public override void Write(char[] chars, int index, int count)
		{
			throw new NotImplementedException();
		}

		public override void Write(decimal value)
		{
			throw new NotImplementedException();
		}

		public override void Write(double value)
		{
			throw new NotImplementedException();
		}

		public override void Write(int value)
		{
			throw new NotImplementedException();
		}

		public override void Write(float value)
		{
			throw new NotImplementedException();
		}

		public override void Write(sbyte value)
		{
			throw new NotImplementedException();
		}

		public override void Write(short value)
		{
			throw new NotImplementedException();
		}

		public override void Write(string value)
		{
			throw new NotImplementedException();
		}

		public override void Write(long value)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Serializes the full eight little-endian bytes into a scratch stream and copies only the
		/// first rawSize of them, so the high bytes are dropped without a check. For 1000 with size
		/// 5 the output is E8 03 00 00 00. A rawSize above 8 throws, because the scratch array has
		/// only eight bytes.
		/// </summary>
		public void WriteAmount(ulong value, byte rawSize)
		{
			var stm = new MemoryStream();
			new BinaryWriter(stm).Write(value);
			Write(stm.ToArray(), 0, rawSize);
		}

		/// <summary>
		/// The year is stored as year minus 2000 in a single byte, cast unchecked; seconds are
		/// never written.
		/// </summary>
		void Write(DateTime dt, bool bDateOnly)
		{
			Write((Byte)(dt.Year - 2000));
			Write((Byte)(dt.Month));
			Write((Byte)(dt.Day));
			if (!bDateOnly)
			{
				Write((Byte)(dt.Hour));
				Write((Byte)(dt.Minute));
			}
		}
		
		/// <summary>
		/// Writes fsIn field by field and reports each leaf field's bytes to sd, which must not be
		/// null here, unlike in ReadTo. Class-typed field values must also be non-null, because the
		/// recursive call asks for their type.
		/// </summary>
		public void WriteClass(Object fsIn, FsSessionData sd)
		{
			var tType = fsIn.GetType();
			foreach (FieldInfo fInfo in tType.GetFields())
			{
				Boolean deepOnes = false ;
				Int64 before = BaseStream.Position;
				Object fValue = fInfo.GetValue(fsIn);
				Type fType = fInfo.FieldType;
				// Enums are unboxed straight to Byte, which works only for byte-based enums;
				// booleans become 0 or 1, and byte and char arrays are written whole with no
				// length prefix, so the reader has to know their size in advance.
				if (fType.IsEnum)
					Write((Byte)fValue); 
				else if(fType.Equals(typeof(Byte)))
					Write((Byte)fValue); 
				else if (fType.Equals(typeof(Boolean)))
					Write(Convert.ToByte(fValue));
				else if (fType.Equals(typeof(UInt16)))
					Write((UInt16)fValue);
				else if (fType.Equals(typeof(UInt32)))
					Write((UInt32)fValue);
				else if (fType.Equals(typeof(UInt64)))
				{
					// When RawSize is present the amount is truncated to that width; otherwise all
					// eight bytes are written.
					var rawSizeAttr = fInfo.GetCustomAttributes(typeof(RawSizeAttribute), false);
					RawSizeAttribute rw = null;
					if (rawSizeAttr != null && rawSizeAttr.Length>0)
						rw = (rawSizeAttr[0] as RawSizeAttribute);
					if (rw != null)
						WriteAmount((UInt64)fValue, rw.Size);
					else
						Write((UInt64)fValue);
				}
				else if (fType.Equals(typeof(DateTime)))
				{
					var aDateAttr = fInfo.GetCustomAttributes(typeof(DateOnlyAttribute), false);
					Write((DateTime)fValue, aDateAttr.Length != 0);
				}
				else if (fType.Equals(typeof(Byte[])))
					Write((Byte[])fValue);
				else if (fType.Equals(typeof(Char[])))
					Write((Char[])fValue);
				else if (fType.Equals(typeof(string)))
				{
					var aAsciiAttr = fInfo.GetCustomAttributes(typeof(ASCIIAttribute), false);
					// Strings need an ASCII width and a non-null value; String.Empty is accepted
					// and is written as that many spaces.
					if (aAsciiAttr.Length == 0)
						throw new Exception(String.Format("clr-тип {0} для {1}:{2} должен иметь атрибут, указывающий размер данных для ФР", fInfo.FieldType, tType, fInfo.Name));
					if (fValue == null)
						throw new Exception(String.Format("clr-тип {0} для {1}:{2} не может принимать значение null. Можно указать String.Empty", fInfo.FieldType, tType, fInfo.Name));
					Write((aAsciiAttr[0] as ASCIIAttribute).Format(fValue));
				}
				else if (fType.IsClass)
				{
					// The nested object's own fields are reported inside the recursive call, so
					// the outer field is not reported a second time.
					WriteClass(fValue, sd);
					deepOnes = true;
				}
				else if (tType.Name == "TLV`1" && fType.Name == "Length")
					Write((UInt16)fValue);
				else
					throw new Exception(String.Format("Не поддерживаемый clr-тип {0} для {1}:{2}", fInfo.FieldType, tType, fInfo.Name));
				if (!deepOnes)
				{
					Int64 after = BaseStream.Position;
					Byte[] fieldData = new Byte[after - before];
					// Steps back by the number of bytes this field just wrote and reads them
					// again, which leaves the position where it was, so sd receives the exact wire
					// bytes. A UInt32 field moves the position by 4, so this seeks -4 and reads 4
					// bytes.
					BaseStream.Seek(before - after, SeekOrigin.Current);
					BaseStream.Read(fieldData, 0, (Int32)(after - before));
					sd.AddInParam(fInfo, fValue, fieldData);
				}
			}
		}

	}

	/// <summary>
	/// Mirror of DataWriter: reads that no field layout uses throw, and every supported type is
	/// decoded with the same width the writer uses.
	/// </summary>
	class DataReader : BinaryReader
	{
		public DataReader(Stream stm) : base(stm, TLV<TLVTag>.Encoding)
		{
		}

		public override int Read()
		{
			throw new NotImplementedException();
		}

		public override int Read(char[] buffer, int index, int count)
		{
			throw new NotImplementedException();
		}

		public override int Read(byte[] buffer, int index, int count)
		{
			throw new NotImplementedException();
		}

		public override char ReadChar()
		{
			throw new NotImplementedException();
		}

		public override decimal ReadDecimal()
		{
			throw new NotImplementedException();
		}

		public override double ReadDouble()
		{
			throw new NotImplementedException();
		}

		public override Int16 ReadInt16()
		{
			throw new NotImplementedException();
		}

		public override Int32 ReadInt32()
		{
			throw new NotImplementedException();
		}

		public override Int64 ReadInt64()
		{
			throw new NotImplementedException();
		}

		public override sbyte ReadSByte()
		{
			throw new NotImplementedException();
		}

		public override float ReadSingle()
		{
			throw new NotImplementedException();
		}

		public override string ReadString()
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Starts from eight zero bytes, overwrites the low rawSize bytes with stream data and
		/// reads the result back as a little-endian UInt64, so the value is zero-extended. E8 03 00
		/// 00 00 with size 5 gives 1000. If the stream is short, the missing bytes stay zero.
		/// </summary>
		public UInt64 ReadAmount(byte rawSize)
		{
			var stm = new MemoryStream();
			var wr = new BinaryWriter(stm);
			wr.Write((UInt64)0);
			wr.Seek(0, SeekOrigin.Begin);
			wr.Write(ReadBytes(rawSize));
			wr.Seek(0, SeekOrigin.Begin);
			var reader = new BinaryReader(stm);
			return reader.ReadUInt64();
		}

        public override Boolean ReadBoolean()
		{
			// Any nonzero byte counts as true.
			return ReadByte() != 0;
		}

		public DateTime ReadDateTime(bool bDateOnly)
		{
			Int32 y = ReadByte() + 2000;
			Int32 M = ReadByte();
			Int32 d = ReadByte();
			Int32 h = bDateOnly ? 0 : ReadByte();
			Int32 m = bDateOnly ? 0 : ReadByte();
			// Reads five bytes, or three if date-only, with seconds always 0. A zero month or day
			// gives MinValue; any other invalid combination makes the DateTime constructor throw.
			return (M == 0 || d == 0) ? DateTime.MinValue : new DateTime(y, M, d, h, m, 0);
		}

		/// <summary>
		/// Fills fsOut's fields in place, in the same order WriteClass writes them. Reading stops
		/// as soon as the stream is exhausted, which leaves the remaining fields unchanged. sd may
		/// be null; recursionCount is the nesting depth passed on with each reported field.
		/// </summary>
		public void ReadTo(Object fsOut, FsSessionData sd, Int32 recursionCount = 0)
		{
			var tType = fsOut.GetType();
			var bArcReceiptEx = fsOut is ArcReceiptEx;
			Boolean bTag1192Exists = false;

			foreach (FieldInfo fInfo in fsOut.GetType().GetFields())
			{
				// Short input is allowed: the trailing fields simply keep their defaults.
				if (BaseStream.Position == BaseStream.Length)
					break;
				Int64 before = BaseStream.Position;
				Type fType = fInfo.FieldType;
				Object oValue = fInfo.GetValue(fsOut);

				Int32 rawSize = 0;
				if (fType.IsArray)
				{
					var array = oValue as Array;
					// A preallocated non-empty array fixes how many bytes are read; a null or
					// empty one takes everything left in the stream.
					rawSize = array == null || array.Length == 0 ? (int)(BaseStream.Length - BaseStream.Position) : array.Length;
				}

				// Checked before the enum branch, so TLVTag fields take two bytes instead of one.
				if (fType.Equals(typeof(TLVTag)))
					oValue = ReadUInt16();
				else if (fType.Equals(typeof(Byte)) || fType.IsEnum)
					oValue = ReadByte();
				else if (fType.Equals(typeof(UInt16)))
					oValue = ReadUInt16();
				else if (fType.Equals(typeof(UInt32)))
					oValue = ReadUInt32();
				else if (fType.Equals(typeof(UInt64)))
				{
					var rawSizeAttr = fInfo.GetCustomAttributes(typeof(RawSizeAttribute), false);
					RawSizeAttribute rw = null;
					if (rawSizeAttr != null && rawSizeAttr.Length > 0)
						rw = (rawSizeAttr[0] as RawSizeAttribute);
					if (rw != null)
						oValue = ReadAmount(rw.Size);
					else
						oValue = ReadUInt64();
				}
				else if (fType.Equals(typeof(Boolean)))
				{
					Boolean bRes = ReadBoolean();
					// Stored so that the Tag1192 string later in the same ArcReceiptEx can be
					// skipped when the tag is absent.
					if (bArcReceiptEx && fInfo.Name == "Tag1192Exists") bTag1192Exists = bRes;
					oValue = bRes;
				}
				else if (fType.Equals(typeof(DateTime)))
				{
					var aDateAttr = fInfo.GetCustomAttributes(typeof(DateOnlyAttribute), false);
					oValue = ReadDateTime(aDateAttr.Length != 0);
				}
				else if (fType.Equals(typeof(Byte[])))
					oValue = ReadBytes(rawSize);
				else if (fType.Equals(typeof(Char[])))
					oValue = ReadChars(rawSize);
				else if (fType.Equals(typeof(String)))
				{
					if (bArcReceiptEx && !bTag1192Exists)
						oValue = null;
					else
					{
						var aAsciiAttr = fInfo.GetCustomAttributes(typeof(ASCIIAttribute), false);
						// Exactly one ASCII attribute is required, because its Length is the
						// number of chars to read.
						if (aAsciiAttr.Length != 1)
							throw new ArgumentException(String.Format("{0}.{1}. clr-тип {2} должен иметь атрибут, указывающий размер данных для ФН", tType, fInfo.Name, fType));
						oValue = new String(ReadChars((aAsciiAttr[0] as ASCIIAttribute).Length));
					}
				}
				else if (fType.IsClass)
				{
					//Во время связывания объекта с вложенными он может иметь неопределённое значение, пока не выполнится его метод ReadTo
					if (oValue == null)
					{
						// Existing instances are filled as they are; only a null payload is
						// created here, with its type chosen from Format or TlvTag, which were
						// read earlier in the loop.
						var archDocExObj = fsOut as ArchiveDocEx;
						if (archDocExObj != null)
						{
							if (archDocExObj.Format == 0)
								oValue = new ArchiveDoc();
							else
								oValue = new ArcReceiptEx();
						}
						else
						{
							var archDocObj = fsOut as ArchiveDoc;
							if (archDocObj != null)
							{
								// All receipt, correction and form tags share ArcReceipt and both
								// shift tags share ArcShift; registration tags depend on FsMode.
								// Any other tag leaves oValue unset.
								switch (archDocObj.TlvTag)
								{
									case FiscalDocumentTag.Registration:
										oValue = (ArchiveDoc.FsMode != FsFormatKind.Fs1) ? (object)new ArcRegEx() : new ArcReg();
										break;
									case FiscalDocumentTag.RegChange:
										oValue = (ArchiveDoc.FsMode != FsFormatKind.Fs1) ? (object)new ArcRegChangeEx() : new ArcRegChange();
										break;
									case FiscalDocumentTag.OpenShift:
										oValue = new ArcShift();
										break;
									case FiscalDocumentTag.FsReport:
										oValue = new ArcReport();
										break;
									case FiscalDocumentTag.Receipt:
										oValue = new ArcReceipt();
										break;
									case FiscalDocumentTag.ReceiptCorrection:
										oValue = new ArcReceipt();
										break;
									case FiscalDocumentTag.Form:
										oValue = new ArcReceipt();
										break;
									case FiscalDocumentTag.FormCorrection:
										oValue = new ArcReceipt();
										break;
									case FiscalDocumentTag.CloseShift:
										oValue = new ArcShift();
										break;
									case FiscalDocumentTag.CloseFs:
										oValue = new ArcCloseFs();
										break;
									case FiscalDocumentTag.Acknowledge:
										oValue = new ArcAck();
										break;
									default:
										break;
								}
							}
						}
					}
					// The nested object reads from the same stream, one level deeper for
					// reporting.
					ReadTo(oValue, sd, recursionCount + 1);
				}
				else if (tType.Name == "TLV`1" && fInfo.Name == "Length")
					oValue = ReadUInt16();
				else
					throw new ArgumentException(String.Format("Не поддерживаемый clr-тип {0} в {1}", fType, this));
				fInfo.SetValue(fsOut, oValue);

				// Same read-back as in WriteClass; for a class field the bytes include everything
				// the nested object consumed.
				Int64 after = BaseStream.Position;
				Byte[] fieldData = new Byte[after-before];
				BaseStream.Seek(before - after, SeekOrigin.Current);
				BaseStream.Read(fieldData, 0, (Int32)(after - before));
				if (sd!= null)
					sd.AddOutParam(fInfo, oValue, fieldData, recursionCount);
			}
		}
	}
}
