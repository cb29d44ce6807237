/*
 * Encodes and decodes tag-length-value records for fiscal documents. TLV<TTag> reads and writes a
 * record as a 16-bit tag, then a 1- or 2-byte length whose size comes from the TLVInfoAttribute on
 * the tag enum, then the value bytes. Filter uses those calls to copy a buffer while dropping
 * tags. FsTlv builds a record from a CLR value through TLVTypeInfo. TLVWrapper decodes a record's
 * bytes into a CLR value, chosen by the TLVTagInfoAttribute on the tag's enum member, and recurses
 * into nested STLV containers. It also offers tag search and display formatting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Draveren.Model
{
    /// <summary>
    /// Goes on the tag enum itself. The constructor's type argument sets the width of the length
    /// field: UInt16 gives 2 bytes, byte gives 1, and any other type throws ArgumentException.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum, AllowMultiple = false)]
    public class TLVInfoAttribute : Attribute
    {
        public TLVInfoAttribute(Type lenghType)
        {
            if (lenghType.Equals(typeof (UInt16)))
            {
                LengthSize = 2;
            }
            else if (lenghType.Equals(typeof (byte)))
            {
                LengthSize = 1;
            }
            else
            {
                throw new ArgumentException();
            }
        }

        public int LengthSize { get; private set; }
    }

    /// <summary>
    /// Placed on individual tag enum members to tell TLVWrapper.Parse how to decode the value.
    /// TlvType picks the wire format and ClrType picks the result type within it.
    /// </summary>
    public class TLVTagInfoAttribute : Attribute
    {
        public TLVType TlvType = TLVType.ASCII;

        public Type ClrType = typeof (void);

        private static TLVTagInfoAttribute _default;

        private static TLVTagInfoAttribute _unknown;

        /// <summary>
        /// Lazily created and cached on first use. Parse uses it for tags defined in the enum that
        /// carry no TLVTagInfoAttribute, so those tags decode as text.
        /// </summary>
        public static TLVTagInfoAttribute Default
        {
            get
            {
                TLVTagInfoAttribute t = _default;
                if (t == null)
                {
                    t = new TLVTagInfoAttribute();
                    t.TlvType = TLVType.ASCII;
                    t.ClrType = typeof (void);
                    _default = t;
                }
                return t;
            }
        }

        /// <summary>
        /// Used by Parse for tag numbers the enum does not define, so their values are kept as raw
        /// byte arrays.
        /// </summary>
        public static TLVTagInfoAttribute Unknown
        {
            get
            {
                TLVTagInfoAttribute t = _unknown;
                if (t == null)
                {
                    t = new TLVTagInfoAttribute();
                    t.TlvType = TLVType.Byte;
                    t.ClrType = typeof (byte[]);
                    _unknown = t;
                }
                return t;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class TLVAttribute : Attribute
    {
        public TLVLength LengthType;

        public int Length;

        /// <remarks>
        ///     Для строковых полей без указания длины TLV.Length вычисляется из
        /// длины строки.
        ///     Для числовых полей без указания базового типа данных ClrType.Name
        /// используется автоматическое приведение типа в соответствии со схемой:
        ///     int->VLN, uint->VLN, bool->Byte, byte->Byte, DateTime->UnixTime,
        /// decimal->VLN, Enum->Byte, Enum->Int32LE
        /// </remarks>
        public TLVType Type = TLVType.Auto;

        /// <summary>
        /// Fields are treated as required unless the attribute sets IsRequired to false.
        /// </summary>
        public bool IsRequired = true;
    }


    /// <summary>
    /// TTag must be an enum with exactly one TLVInfoAttribute. Otherwise LengthSize throws
    /// InvalidProgramException on first use.
    /// </summary>
    public class TLV<TTag>
    {
        public TTag Tag;
        public int Length;
        public byte[] Value;

        /// <summary>
        /// Converts TLVTag._Unknown into TTag and leaves Length at 0 with an empty value.
        /// </summary>
        internal TLV()
        {
            Tag = (TTag) Enum.ToObject(typeof (TTag), TLVTag._Unknown);
            Value = new byte[0];
        }

        /// <summary>
        /// Values longer than 32767 bytes throw. Length is always taken from the array, so this
        /// constructor keeps Length and Value.Length equal.
        /// </summary>
        internal TLV(ushort tag, byte[] value)
        {
            if (value.Length > Int16.MaxValue)
                throw new Exception("Не допустимая длина TLV значения ");

            Tag = (TTag) Enum.ToObject(typeof (TTag), tag);
            Value = value;
            Length = value.Length;
        }

        internal static int LengthSize
        {
            // Reads the attribute by reflection on every access, and ReadFrom and WriteTo each
            // access it up to twice per record.
            get
            {
                var attrs = typeof (TTag).GetCustomAttributes(typeof (TLVInfoAttribute), false);
                if (attrs.Length != 1)
                    throw new InvalidProgramException();
                var attr = attrs[0] as TLVInfoAttribute;
                return attr.LengthSize;
            }
        }

        public static Encoding Encoding
        {
            get
            {
                return Draveren.Native.CmdExecutor.Encoding;
            }
        }

        /// <summary>
        /// Decode string
        /// </summary>
        public string AsString()
        {
            // NUL bytes become a degree sign before leading and trailing whitespace is trimmed.
            return Encoding.GetString(Value).Replace('\0', '°').Trim();
        }

        /// <summary>
        /// Returns false only when the position is exactly at the end. BinaryReader reads
        /// little-endian, so the bytes 23 04 03 00 61 62 63 with 2-byte lengths give tag 0x0423,
        /// length 3 and a 3-byte value. The reader is not disposed, so the caller's stream stays
        /// open for the next record.
        /// </summary>
        internal static bool ReadFrom(MemoryStream msIn, out TLV<TTag> tlv)
        {
            if (msIn.Position == msIn.Length)
            {
                tlv = null;
                return false;
            }
            var br = new BinaryReader(msIn);
            var tag = br.ReadUInt16();
            int len;
            if (LengthSize == 2)
            {
                len = br.ReadUInt16();
            }
            else if (LengthSize == 1)
            {
                len = br.ReadByte();
            }
            else
            {
                throw new ArgumentException(String.Format("Unsupported TLV LengthSize {0}", LengthSize));
            }
            // At the end of the stream ReadBytes returns fewer bytes than len. Length then takes
            // the shorter count.
            var value = br.ReadBytes(len);
            tlv = new TLV<TTag>(tag, value);
            return true;
        }

        /// <summary>
        /// Public form that returns null at the end of the stream instead of a flag.
        /// </summary>
        public static TLV<TTag> ReadFrom(MemoryStream inStream)
        {
            if (inStream.Position == inStream.Length)
            {
                return null;
            }
            TLV<TTag> tlv;
            ReadFrom(inStream, out tlv);
            return tlv;
        }

        /// <summary>
        /// Writes the stored Length rather than Value.Length. Records built through the ushort
        /// constructor keep the two equal.
        /// </summary>
        public void WriteTo(MemoryStream msOut)
        {
            var w = new BinaryWriter(msOut);
            w.Write(Convert.ToUInt16(Tag));
            if (LengthSize == 2)
            {
                w.Write((UInt16) Length);
            }
            else if (LengthSize == 1)
            {
                w.Write((Byte) Length);
            }
            else
            {
                throw new ArgumentException(String.Format("Unsupported TLV LengthSize {0}", LengthSize));
            }
            w.Write(Value);
        }

        /// <summary>
        /// The filter returns true for tags to drop, and kept records stay in their original order.
        /// Only top-level records are tested; an STLV record's nested content is copied unchanged.
        /// </summary>
        public static byte[] Filter(byte[] src, TLVSerializer.TlvFilterDelegate<TTag> filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException();
            }
            var msIn = new MemoryStream(src);
            var msOut = new MemoryStream();
            TLV<TTag> tlv;
            while (ReadFrom(msIn, out tlv))
            {
                if (!filter(tlv.Tag))
                {
                    tlv.WriteTo(msOut);
                }
            }
            return msOut.ToArray();
        }
    }

    public class FsTlv : TLV<TLVTag>
    {
        private static byte[] Empty = new byte[0];

        public FsTlv(TLVTag tag, Object clrValue)
            : base((ushort) tag, SerializeValue(tag, clrValue))
        {
        }

        /// <summary>
        /// A null value gives an empty value. A string shorter than 3 characters also gives an
        /// empty value, so "ab" serializes to nothing while "abc" gets Length 3. Every other type
        /// uses a default TLVAttribute, whose Type is Auto.
        /// </summary>
        private static byte[] SerializeValue(TLVTag tag, Object clrValue)
        {
            if (clrValue == null)
                return Empty;

            Type type = clrValue.GetType();
            var attr = new TLVAttribute();
            if (type.Equals(typeof (String)))
            {
                int length = clrValue.ToString().Length;
                if (length < 3)
                    return Empty;
                attr.Length = length;
            }
            var ms = new MemoryStream();
            TLVTypeInfo fi = TLVTypeInfo.Create(tag, type, attr);
            fi.SerializeTo(ms, typeof (FsTlv), clrValue, true);
            return ms.ToArray();
        }
    }

    /// <summary>
    /// Holds one record with its decoded value. Nested wrappers point back to their container
    /// through Parent.
    /// </summary>
    public class TLVWrapper<TTag>
    {
        private TLV<TTag> _tlv;

        private string _description;

        private object _value;

        private TLVType _tlvType = TLVType.Auto;



        public TLVWrapper()
        {}

        /// <summary>
        /// Rejects records whose declared Length differs from the byte count. The value is then
        /// decoded immediately, so any decoding error surfaces from the constructor.
        /// </summary>
        public TLVWrapper(TLV<TTag> tlv)
        {
            if (tlv.Length != tlv.Value.Length)
                throw new Exception(string.Format("Несоответствие заявленной длины TLV [{0}] фактической [{1}]",
                    tlv.Length, tlv.Value.Length));
            _tlv = tlv;
            _description = Utils.EnumDescription(_tlv.Tag);
            Parse();
        }

        /// <summary>
        /// Wraps a raw buffer under tag 0xFFFF as a synthetic root. ToStringArray prints no header
        /// line for that tag. Unless the enum defines 0xFFFF, Parse treats the buffer as unknown
        /// raw bytes.
        /// </summary>
        public TLVWrapper(byte[] bytes)
            : this(new TLV<TTag>(0xFFFF, bytes))
        {}

        public override string ToString()
        {
            // Lists show their element count and enums their description. A null value prints as
            // empty, because the string fallback is not an enum and ?. yields null.
            string v = _value is List<TLVWrapper<TTag>>
                ? string.Format("Элементов: {0}", (_value as List<TLVWrapper<TTag>>).Count)
                : (_value ?? string.Empty).GetType().IsEnum ? Utils.EnumDescription(_value.GetType(), _value, true) : _value
                      ?.ToString();

            return string.Format("[{0}] {1}:[{2}]", Convert.ToUInt16(_tlv.Tag), _description, v);
        }

        public string[] ToStringArray()
        {
            return ToStringArray(0);
        }

        /// <summary>
        /// For a container with a real tag, a header is printed and the children are indented 8
        /// spaces deeper than it. Under a 0xFFFF root, the children are indented only 4. For
        /// example, a root holding container C prints C's header at 4 spaces and C's children at
        /// 12.
        /// </summary>
        private string[] ToStringArray(int ident)
        {
            string sp = new string(' ', ident);
            var result = new List<string>(40);

            if (_tlvType == TLVType.STLV)
            {
                if (Convert.ToUInt16(_tlv.Tag) != 0xFFFF)
                {
                    result.Add(string.Format("{0}[{1}] {2}:", sp, Convert.ToUInt16(_tlv.Tag), _description));
                    ident += 4;
                }
                foreach (var tlv in _value as List<TLVWrapper<TTag>>)
                {
                    result.AddRange(tlv.ToStringArray(ident + 4));
                }
                return result.ToArray();
            }
            return new String[]
                {
                    string.Format("{0}{1}", sp, this)
                };
        }

        private void Parse()
        {
            Type tagType = typeof (TTag);
            Type tlvTagInfoType = typeof (TLVTagInfoAttribute);
            TLVTagInfoAttribute tagInfoAttribute;
            // Enum.IsDefined decides between the member's own attribute, or Default when it has
            // none, and Unknown for undefined numbers.
            if (Enum.IsDefined(tagType, _tlv.Tag))
            {
                Object[] attr = tagType.GetMember(Enum.GetName(tagType, _tlv.Tag))[0].GetCustomAttributes(tlvTagInfoType,
                    false);
                tagInfoAttribute = attr.Length == 0
                    ? TLVTagInfoAttribute.Default
                    : attr[0] as TLVTagInfoAttribute;
            }
            else
            {
                tagInfoAttribute = TLVTagInfoAttribute.Unknown;
            }
            _tlvType = tagInfoAttribute.TlvType;
            var ms = new MemoryStream(_tlv.Value);
            var br = new BinaryReader(ms);
            switch (_tlvType)
            {
                case TLVType.Byte:
                    // A byte[] ClrType keeps all bytes and a string ClrType stores them as Base64
                    // text. Every other ClrType reads only the first byte, as a bool, an enum or a
                    // plain byte.
                    if (tagInfoAttribute.ClrType.Equals(typeof (byte[])))
                    {
                        _value = br.ReadBytes(_tlv.Length);
                    }
                    else if (tagInfoAttribute.ClrType.Equals(typeof (string)))
                    {
                        byte[] bytes = br.ReadBytes(_tlv.Length);
                        _value = Convert.ToBase64String(bytes);
                    }
                    else
                    {
                        byte val8 = br.ReadByte();

                        if (tagInfoAttribute.ClrType.Equals(typeof (bool)))
                        {
                            _value = Convert.ToBoolean(val8);
                        }
                        else if (tagInfoAttribute.ClrType.IsEnum)
                        {
                            _value = Enum.ToObject(tagInfoAttribute.ClrType, val8);
                        }
                        else
                        {
                            _value = val8;
                        }
                    }
                    break;
                // Reads four little-endian bytes, so 01 00 00 00 gives 1.
                case TLVType.Int32LE:
                    uint val32 = br.ReadUInt32();
                    if (tagInfoAttribute.ClrType.IsEnum)
                    {
                        _value = Enum.ToObject(tagInfoAttribute.ClrType, val32);
                    }
                    else
                    {
                        _value = val32;
                    }
                    break;
                case TLVType.Int16LE:
                    _value = br.ReadUInt16();
                    break;
                case TLVType.STLV:
                    // Children are read from the same stream until it is exhausted. Each child's
                    // constructor parses it in turn, so nesting decodes recursively.
                    var list = new List<TLVWrapper<TTag>>();
                    TLV<TTag> tlv;
                    while (TLV<TTag>.ReadFrom(ms, out tlv))
                    {
                        var subTlv = new TLVWrapper<TTag>(tlv);

                        list.Add(subTlv);
                        subTlv.Parent = this;
                    }
                    _value = list;
                    break;
                case TLVType.UnixTime:
                    // Seconds since 1970-01-01 with an unspecified DateTimeKind, so 86400 gives 2
                    // January 1970 00:00.
                    _value = new DateTime(1970, 1, 1).AddSeconds(br.ReadUInt32());
                    break;
                case TLVType.VLN:
                    // A little-endian integer in hundredths: E8 03 is 1000, which gives 10.00. An
                    // empty value gives zero.
                    _value = _tlv.Length == 0
                        ? decimal.Zero
                        : decimal.Divide(ParseDecimal(new MemoryStream(_tlv.Value), 0), new decimal(100));
                    break;
                case TLVType.FVLN:
                    if (_tlv.Length == 0)
                    {
                        _value = decimal.Zero;
                    }
                    else
                    {
                        
                        // The first byte is the scale and the rest is the integer. The bytes 03 E8
                        // 03 give 1000 with scale 3, which is 1.000.
                        var tagData = new MemoryStream(_tlv.Value, 1, _tlv.Length - 1);
                        byte decimals = _tlv.Value[0];
                        _value = ParseDecimal(tagData, decimals);
                    }
                    break;
                case TLVType.ASCII:
                    _value = _tlv.AsString();
                    break;
                case TLVType.FDS:
                    // Skips two bytes, then reads four bytes big-endian, so 00 00 00 00 01 02
                    // gives 258.
                    br.ReadUInt16();
                    _value = (((uint) br.ReadByte() << 24) + ((uint) br.ReadByte() << 16) + ((uint) br.ReadByte() << 8) + br.ReadByte());
                    break;

            }
        }

        /// <summary>
        /// Builds the 16-byte binary layout that BinaryReader.ReadDecimal expects: a 96-bit
        /// little-endian integer in bytes 0–11, then flags, with the scale in byte 14.
        /// MemoryStream.WriteTo copies the source's whole range regardless of its position. At most
        /// 12 integer bytes fit cleanly. The fixed buffer cannot grow, so a source longer than 16
        /// bytes cannot be written.
        /// </summary>
        private decimal ParseDecimal(MemoryStream msIn, byte decimals)
        {
            var tagData = new MemoryStream(new byte[16]);
            msIn.WriteTo(tagData);
            tagData.Seek(-2, SeekOrigin.End);
            tagData.WriteByte(decimals);
            tagData.Seek(0, SeekOrigin.Begin);
            return new BinaryReader(tagData).ReadDecimal();
        }

        /// <summary>
        /// Valid only on STLV wrappers, otherwise it throws InvalidOperationException. Direct
        /// children are searched first. Only if none match does it search nested containers
        /// depth-first, where misses are never fatal. For T as an array of wrappers it returns
        /// every direct match; otherwise it casts the first match's value, which throws if the
        /// types differ.
        /// </summary>
        public bool TryFind<T>(TTag tag, ref T output, bool isRequired = false)
        {
            if (_tlvType != TLVType.STLV)
                throw new InvalidOperationException();
            var list = _value as List<TLVWrapper<TTag>>;
            List<TLVWrapper<TTag>> found = list.FindAll(it => it._tlv.Tag.Equals(tag));
            if (found.Count == 0)
            {
                foreach (TLVWrapper<TTag> tlvContaner in list.FindAll(it => it._tlvType == TLVType.STLV))
                {
                    if (tlvContaner.TryFind(tag, ref output, false))
                    {
                        return true;
                    }
                }
                if (isRequired)
                    throw new Exception(string.Format("Обязательный тег [{0}] не найден", tag));
                return false;
            }
            else
            {
                Type outputType = typeof (T);
                if (outputType.IsArray && outputType.GetElementType().Equals(typeof (TLVWrapper<TTag>)))
                {
                    output = (T) (Object) found.ToArray();
                }
                else
                {
                    output = (T) found[0]._value;
                }
            }
            return true;
        }

        /// <summary>
        /// output is reset to default first, and a tag that cannot be found throws instead of
        /// returning false.
        /// </summary>
        public void Find<T>(TTag tag, out T output)
        {
            output = default(T);
            TryFind(tag, ref output, true);
        }

        /// <summary>
        /// Set only on wrappers created as children during STLV parsing, so it stays null for
        /// records wrapped directly.
        /// </summary>
        public TLVWrapper<TTag> Parent { get; internal set; }

        public TLV<TTag> Source
        {
            get { return _tlv; }
        }

        public TLVType TlvType
        {
            get { return _tlvType; }
        }

        public string Description
        {
            get { return _description; }
        }

        public Object Value
        {
            get { return _value; }
        }

        public virtual string DisplayValue
        {
            get { return _toDisplayValue(_value); }
        }

        /// <summary>
        /// Форматирование значения в зависимости от TLV.Tag
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        private string _toDisplayValue(Object val)
        {
            // Checks run in order: null, bool shown as Russian yes/no words, enum description,
            // date in the current culture's month names, then arrays as each element in angle
            // brackets, for example a byte array 1, 2 as "<1><2>".
            if (val == null)
            {
                return "<null>";
            }
            if (val is bool)
            {
                var b = (bool) val;
                return b ? "Да" : "Нет";
            }
            if (val.GetType().IsEnum)
            {
                return Utils.EnumDescription(val.GetType(), val as Enum, true);
            }
            if (val is DateTime)
            {
                var d = (DateTime) val;
                return d.ToString("d MMMM yyyy г. HH:mm:ss");
            }
            var arr = val as Array;
            if (arr != null)
            {
                var sb = new StringBuilder();
                using (var text = new StringWriter(sb))
                {
                    foreach (var v in arr)
                    {
                        text.Write('<');
                        text.Write(v.ToString());
                        text.Write('>');
                    }
                }
                return sb.ToString();
            }
            // Tag-specific formatting applies only when TTag is TLVTag. Decimals show two places
            // except Item_Quantity, and Item_Code's Base64 text is shown as hex. Text that is not
            // valid Base64 falls back to the plain string.
            if (typeof (TTag) == typeof (TLVTag))
            {
                var tlv2 = (TLV<TLVTag>) (object) _tlv;
                if (val is decimal)
                {
                    var decimalValue = (decimal) val;
                    if (tlv2.Tag != TLVTag.Item_Quantity)
                    {
                        return decimalValue.ToString("N2");
                    }
                }

                if (tlv2.Tag == TLVTag.Item_Code)
                {
                    try
                    {
                        string base64 = val.ToString();
                        byte[] codeBytes = Convert.FromBase64String(base64);
                        return ToHex(codeBytes);
                    }
                    catch
                    {
                        return val.ToString();
                    }
                }
            }
            return val.ToString();
        }

        /// <summary>
        /// Each byte becomes two uppercase hex digits and a space, so 0A FF gives "0A FF ". The
        /// inner loop consumes every byte on the first pass, so the outer loop runs once and the
        /// output is a single line.
        /// </summary>
        private string ToHex(byte[] data)
        {
            int length = data.Length;
            var block = 0;
            var lineBytesCounter = 0;
            var dataByteCounter = 0;
            var wl = new StringWriter();
            while (block < length && dataByteCounter < data.Length)
            {
                while (lineBytesCounter < length && dataByteCounter < data.Length)
                {
                    wl.Write("{0:X2} ", data[dataByteCounter]);
                    lineBytesCounter++;
                    dataByteCounter++;
                }
                block++;
            }
            wl.Flush();
            return wl.ToString();
        }
    }
}
