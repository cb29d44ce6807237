/*
 * Describes how one field, or one collection element, is turned into a TLV. It resolves the tag
 * from the field name combined with its prefixes, or from the DateTime type. It checks the
 * attribute settings against the CLR type and fills in the encoding and length. SerializeTo then
 * writes a two-byte tag, a two-byte length and the value, calling back into TLVSerializer for
 * nested objects and producing one TLV per collection item.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

namespace Draveren.Model {
    internal class TLVTypeInfo {
        string _clrName;
        Type _clrType;
        FieldInfo _fi;
        TLVTag _tag;
        int _length;
        TLVLength _lengthType;
        TLVType _tlvType;
        bool _tlvRequired;
        IEnumerable<string> _prefixes;
        bool _isEnumerable;
        string _itemArrayName;
        TLVType _itemArrayTlvType;

        /// <summary>
        /// Used for simple collection items. There is no field and no prefix list, the tag comes
        /// from the owning collection, and type checks are deferred to SerializeTo while the TLV
        /// type is still Auto.
        /// </summary>
        private TLVTypeInfo(TLVTag tag, Type clrType, TLVAttribute tlvAttr) {
            _fi = null;
            _clrName = tag.ToString();
            _clrType = clrType;
            _length = tlvAttr.Length;
            _lengthType = tlvAttr.LengthType;
            _tlvType = tlvAttr.Type;
            _tlvRequired = tlvAttr.IsRequired;
            _tag = tag;
        }

        private TLVTypeInfo(FieldInfo fi, TLVAttribute tlvAttr, IEnumerable<string> prefixes) {
            _fi = fi;
            _clrName = fi.Name;
            _clrType = fi.FieldType;
            _length = tlvAttr.Length;
            _lengthType = tlvAttr.LengthType;
            _tlvType = tlvAttr.Type;
            _tlvRequired = tlvAttr.IsRequired;
            _prefixes = prefixes;
            _tag = TLVTag._Unknown;
            // The type checks run only when a tag was found; otherwise the object stays
            // unvalidated and Create reports failure.
            if (DetectTagByName() || DetectTagByType()) {
                CheckAndSet();
            }
        }
        internal TLVTag Tag {
            get {
                return _tag;
            }
        }
        internal bool IsEnumerable {
            get {
                return _isEnumerable;
            }
        }

        /// <summary>
        /// Returns false when no tag matched, which TLVSerializer treats as a cue to flatten a
        /// class field or reject it.
        /// </summary>
        internal static bool Create(FieldInfo fi, TLVAttribute tlva, IEnumerable<string> prefixes, out TLVTypeInfo tlvi) {
            tlvi = new TLVTypeInfo(fi, tlva, prefixes);
            return tlvi._tag != TLVTag._Unknown;
        }

        internal static TLVTypeInfo Create(TLVTag tag, Type clrType, TLVAttribute tlva) {

            return new TLVTypeInfo(tag, clrType, tlva);
        }

        /// <summary>
        /// The most qualified name is tried first, case-insensitively. With prefixes [A,B] and
        /// field N the order is A_B_N, then B_N, then N; with prefix "Item" and field Price it is
        /// Item_Price, then Price.
        /// </summary>
        private bool DetectTagByName() {
            List<string> namesList = new List<string>();
            List<string> prefixList = new List<string>(_prefixes);
            prefixList.Reverse();
            string name = _clrName;
            namesList.Add(name);
            foreach (var prefix in prefixList) {
                string s = prefix + "_" + name;
                namesList.Add(s);
                name = s;
            }
            var allTags = new List<string>(Enum.GetNames(typeof(TLVTag)));
            namesList.Reverse();
            foreach (var nm in namesList) {
                if (allTags.Exists(tagName => nm.Equals(tagName, StringComparison.OrdinalIgnoreCase))) {
                    this._tag = (TLVTag)Enum.Parse(typeof(TLVTag), nm, true);
                    return true;
                }
            }
            return false;
        }

        private bool DetectTagByType() {
            bool success = true;
            if (_clrType.Equals(typeof(DateTime))) {
                _tag = TLVTag.DateTime;
            } else {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Validates the attribute against the field type and fills in the encoding and byte
        /// length. Throws for combinations that cannot be serialized.
        /// </summary>
        private void CheckAndSet() {
            if (_clrType.Equals(typeof(string))) {
                // A string field must declare a length between 3 and 256.
                if (_length < 3 || _length > 256) { throw new Exception("Не задано или задано неверное значение длинны для типа String. Поле '" + _clrName + "'"); }
            }
            if (!_clrType.IsClass && !_clrType.Equals(typeof(string)) && !_clrType.Equals(typeof(decimal)) && !_clrType.Equals(typeof(decimal?)) && _length != 0) { throw new Exception("Значение длины не может быть задано для типов отличных от String, Decimal"); }
            // An explicit TLV type is allowed only on decimals, or as Byte on strings; everything
            // else must use Auto.
            if (_tlvType != TLVType.Auto) {
                if (!(_clrType == typeof(decimal) || _clrType == typeof(decimal?) || (_clrType == typeof(string) && _tlvType == TLVType.Byte))) {
                    throw new Exception("Не допускается явное указание tlv-типа, кроме полей типа Decimal и String(tlv-тип Byte). Поле '" + _fi.DeclaringType.Name + "." + _clrName + "'");
                }
            }
            if (_clrType.Equals(typeof(decimal)) || _clrType.Equals(typeof(decimal?))) {
                // An unset decimal length becomes 8 bytes. When the type is Auto it is read from
                // the TLVTagInfoAttribute on the tag's enum member.
                if (_length == 0) { _length = 8; }
                if (_tlvType == TLVType.Auto) {
                    object[] ann = Tag.GetType().GetField(Tag.ToString()).GetCustomAttributes(typeof(TLVTagInfoAttribute), false);
                    if (ann.Length == 1) {
                        var a = ann[0] as TLVTagInfoAttribute;
                        _tlvType = a.TlvType;
                    } else {
                        throw new Exception(string.Format("Для  {0}.{1} ({2}) не указан {3}. Ожидается {4} или {5}", "TLVTag", Tag, _clrType, "TlvType", "VLN", "FVLN"));
                    }
                }
                if (_lengthType == TLVLength.Auto) {
                    _lengthType = TLVLength.Variable;
                }
                if (_tlvType != TLVType.VLN && _tlvType != TLVType.FVLN) {
                    throw new Exception("Недопустимое згначение tlv-типа для Decimal");
                }
                if (_lengthType == TLVLength.Fixed) {
                    throw new Exception("Недопустимое згначение TLVLength для Decimal");
                }
            }
            else if (_clrType.Equals(typeof(DateTime))) {
                _tlvType = TLVType.UnixTime;
                _length = 4;
            }
            else if (_clrType.Equals(typeof(int))) {
                _tlvType = TLVType.Int32LE;
                _length = 4;
            }
            else if (_clrType.Equals(typeof(short))) {
                _tlvType = TLVType.Int16LE;
                _length = 2;
            }
            else if (_clrType.Equals(typeof(byte))) {
                _tlvType = TLVType.Byte;
                _length = 1;
            }
            else if (_clrType.Equals(typeof(byte[]))) {
                _tlvType = TLVType.Byte;
                _length = -1;
            }
            else if (_clrType.Equals(typeof(bool))) {
                _tlvType = TLVType.Byte;
                _length = 1;
            }
            else if (_clrType.BaseType.Equals(typeof(Enum))) {
                Type utype = Enum.GetUnderlyingType(_clrType);
                if (utype.Equals(typeof(byte))) {
                    _tlvType = TLVType.Byte;
                    _length = 1;
                }
                else {
                    throw new Exception("Не ожидаемый низлежащий clr-тип '" + utype.FullName + "' поля '" + _clrName + "'  для сериализации TLV");
                }
            }
            else if (_clrType.Equals(typeof(string))) {
                if (_tlvType == TLVType.Auto) {
                    _tlvType = TLVType.ASCII;
                }
            }
            else if (_clrType.IsClass) {
                _tlvType = TLVType.STLV;
                // A collection is any IEnumerable that is not an array. Its element type is taken
                // from the first generic argument, so a non-generic collection would fail here.
                _isEnumerable = (_clrType.GetInterface("IEnumerable") != null) && !_clrType.IsArray;
                if (_isEnumerable) {
                    _itemArrayTlvType = TLVTypeFromClr(_clrType.GetGenericArguments()[0]);
                    var ann = _fi.GetCustomAttributes(typeof(TLVArrayItemAttribute), true);
                    if (ann.Length == 1) {
                        var a = ann[0] as TLVArrayItemAttribute;
                        _itemArrayName = a.Name;
                    } else {
                        _itemArrayName = _clrName;
                    }
                }
            }
            else {
                throw new Exception("Не ожидаемый clr-тип '" + _clrType.FullName + "' поля '" + _clrName + "'  для сериализации TLV");
            }
            // When not set, the length type is Variable for strings, decimals and classes and
            // Fixed for the other types.
            if (_lengthType == TLVLength.Auto) {
                _lengthType = (_clrType.Equals(typeof(string)) || _clrType.Equals(typeof(decimal)) || _clrType.IsClass) ? TLVLength.Variable : TLVLength.Fixed;
            }
        }

        private TLVType TLVTypeFromClr(Type t) {
            if (t.Equals(typeof(string))) {
                return TLVType.ASCII;
            }
            if (t.IsClass) {
                return TLVType.STLV;
            }
            throw new Exception("На другие типа повторяемых реквизитов пока не рассчитано");
        }

        /// <summary>
        /// Returns the TLVs written, an empty list when the value produced no bytes, or null when
        /// the value was null or the value-only path was taken.
        /// </summary>
        public List<TlvAndSource> SerializeTo(MemoryStream stream, Type declaringType, object value, bool valueOnly = false) {
            List<TlvAndSource> result = new List<TlvAndSource>();
            // A null value writes nothing; it throws only when the attribute marks the field as
            // required.
            if (value == null) {
                if (_tlvRequired) {
                    throw new Exception("Значение [" + (declaringType?.Name ?? "<???>") + "." + _clrName + "=null] недопустимо для обязательного реквизита ");
                }
                return null;
            }
            if (_tlvType == TLVType.Auto) {
                CheckAndSet();
            }
            MemoryStream buffer = new MemoryStream(1024);
            // An empty OperatorTaxId is left out entirely rather than written as an empty TLV.
            if (Tag == TLVTag.OperatorTaxId) {
                if (string.IsNullOrEmpty(value?.ToString())){
                    return null;
                }
            }
            BinaryWriter binWr = new BinaryWriter(buffer);
            switch (this._tlvType) {
                case TLVType.Byte:
                    if (_clrType == typeof(byte[])) {
                        byte[] bt = (byte[])value;
                        binWr.Write(bt);
                    }
                    else if (_clrType == typeof(string)) {
                        // A string typed as Byte is first read as Base64 ("AQI=" gives 01 02).
                        // When that fails it falls back to encoding the text, so "abc" is written
                        // as its characters. An empty string gives zero bytes and therefore no
                        // TLV.
                        byte[] buf;
                        try {
                            string baseVal = Convert.ToString(value);
                            if (string.IsNullOrEmpty(baseVal)) {
                                buf = new byte[0];
                            } else {
                                buf = Convert.FromBase64String(baseVal);
                            }
                        }
                        catch (FormatException) {
                            buf = TLV<TLVTag>.Encoding.GetBytes(Convert.ToString(value));
                        }
                        binWr.Write(buf);
                    } else {
                        buffer.WriteByte(Convert.ToByte(value));
                    }
                    break;
                case TLVType.Int32LE:
                    // Written as four little-endian bytes; a negative int makes Convert.ToUInt32
                    // throw OverflowException.
                    uint ui = Convert.ToUInt32(value);
                    binWr.Write(ui);
                    break;
                case TLVType.Int16LE:
                    ushort us = Convert.ToUInt16(value);
                    binWr.Write(us);
                    break;
                case TLVType.STLV:
                    var prefxs = new List<string>(_prefixes);
                    // A collection gets no enclosing TLV of its own: each item becomes a separate
                    // TLV under the collection's tag, and an empty collection writes nothing.
                    if (this._isEnumerable) {
                        prefxs.Add(_itemArrayName);
                        System.Collections.IEnumerable enm = value as System.Collections.IEnumerable;
                        foreach (var it in enm) {
                            buffer.SetLength(0);
                            byte[] bytes;
                            Type itmType = it.GetType();
                            TLVTag itmTag = _tag;
                            // Simple items, meaning value types or strings, are serialized through
                            // a temporary descriptor that reuses this tag and the item TLV type.
                            if (!itmType.IsClass || itmType.Equals(typeof(string))) {
                                /*
                                 * Если тип коллекции простой,то структура ведет себя как один TLV
                                 */
                                TLVTypeInfo ftlvi = new TLVTypeInfo(_tag, itmType, new TLVAttribute() {
                                    IsRequired = _tlvRequired,
                                    Length = _length,
                                    LengthType = _lengthType,
                                    Type = _itemArrayTlvType
                                });
                                ftlvi.SerializeTo(buffer, _clrType.DeclaringType ?? declaringType, it);
                                bytes = buffer.ToArray();
                                buffer.WriteTo(stream);
                            } else {
                                /*
                                 * Если тип элемента массива - реквзвит, то вложенные тлв-реквизиты
                                 * обрамляются общим для массива тегом, который обычно (но не обязательно) 
                                 * так же имеется в подчиненных тлв-реквизитах 
                                 */
                                if (_itemArrayTlvType != TLVType.STLV) {
                                    throw new Exception(string.Format("Неожидаемыей TLVType {0} перечисляемого реквизита", _itemArrayTlvType));
                                }
                                // Object items write their fields into the cleared buffer, with
                                // the item name added to the prefixes, and are then wrapped under
                                // the collection tag.
                                TLVSerializer.SerializeTo(buffer, it, TLVSerializer.Target.All, null, prefxs);
                                /*Для реквизитов отмены используется отдельный тег*/
                                if (itmTag == TLVTag.Entries) {
                                    // Under the Entries tag, a ReceiptItemEntry whose disposition
                                    // is Storno is written with the Storno tag instead.
                                    var receiptEntry = it as ReceiptItemEntry;
                                    if (receiptEntry != null) {
                                        if (receiptEntry.Disposition == EntryDisposition.Storno) {
                                            itmTag = TLVTag.Storno;
                                        } else {
                                            itmTag = TLVTag.Entries;
                                        }
                                    }
                                }
                                bytes = WriteTLV((short)itmTag, stream, buffer);
                            }
                            result.Add(new TlvAndSource() { Bytes = bytes, Source = it });
                        }
                        return result;
                    }
                    // A non-collection nested object has its fields written with the field name as
                    // an extra prefix, then falls through to be wrapped under this field's tag.
                    prefxs.Add(_clrName);
                    TLVSerializer.SerializeTo(buffer, value, TLVSerializer.Target.All, null, prefxs);
                    break;
                case TLVType.UnixTime:
                    UnixTime ut = new UnixTime(Convert.ToDateTime(value));
                    binWr.Write(ut.Value);
                    break;
                case TLVType.VLN:
                    WriteTo(buffer, Convert.ToDecimal(value), _tlvType);
                    break;
                case TLVType.FVLN:
                    WriteTo(buffer, Convert.ToDecimal(value), _tlvType);
                    break;
                case TLVType.ASCII:
                    WriteTo(buffer, value.ToString());
                    break;
                default:
                    throw new Exception("Тут нас быть не должно");
            }
            // An empty value, such as an empty string or a nested object with no written fields,
            // produces no TLV at all.
            if (buffer.Position > 0) {
                if (valueOnly) {
                    buffer.WriteTo(stream);
                    return null;
                } else {
                    byte[] bytes = WriteTLV((short)_tag, stream, buffer);
                    result.Add(new TlvAndSource() { Bytes = bytes, Source = value });
                }
            }
            return result;
        }

        /// <summary>
        /// Writes a two-byte tag and a two-byte length, little-endian, then the value into the
        /// target stream, and returns a copy of the same bytes. A tag of 1000 with a three-byte
        /// value starts E8 03 03 00.
        /// </summary>
        private static byte[] WriteTLV(short tag, MemoryStream to, MemoryStream from) {
            MemoryStream tmpBuffer = new MemoryStream();
            BinaryWriter bWr = new BinaryWriter(tmpBuffer);
            bWr.Write(tag);
            bWr.Write((short)from.Length);
            from.WriteTo(tmpBuffer);
            bWr.Flush();
            tmpBuffer.WriteTo(to);
            return tmpBuffer.ToArray();
        }
        /// <summary>
        /// Text longer than the declared length is cut to that many characters; with Fixed length,
        /// shorter text is padded with spaces.
        /// </summary>
        private void WriteTo(MemoryStream buffer, string value) {
            if (value.Length > _length) {
                value = value.Substring(0, _length);
            } else {
                if (_lengthType == TLVLength.Fixed) {
                    if (value.Length < _length) {
                        value = value.PadRight(_length);
                    }
                }
            }
            byte[] bytes = TLV<TLVTag>.Encoding.GetBytes(value);
            buffer.Write(bytes, 0, bytes.Length);
        }

        private void WriteTo(MemoryStream buffer, decimal value, TLVType tlvType) {
            // ToOACurrency scales the value by 10000. VLN divides by 100, leaving hundredths,
            // while FVLN keeps the four decimals behind a leading byte 4. VLN 12.34 gives 1234,
            // written D2 04; FVLN 1.5 gives 04 98 3A.
            long cy = decimal.ToOACurrency(value);
            if (cy < 0) {
                throw new EcrException("Отрицательные суммы не допускаются");
            }
            if (tlvType == TLVType.FVLN) {
                buffer.WriteByte((byte)4);
            } else {
                cy = cy / 100;
            }
            // Bytes are written least significant first, stopping once the rest is zero or after
            // _length bytes. At least one byte is always written, so zero becomes 00.
            for (int i = _length; ; --i) {
                buffer.WriteByte((byte)(cy & 0xFF));
                cy >>= 8;
                if (cy == 0) {
                    break;
                }
                if (i <= 1) {
                    break;
                }
            }
            // Whatever is left after _length bytes means the value did not fit the declared
            // length.
            if (cy != 0) {
                throw new Exception("Переполенние десятичного TLV ");
            }
        }
    }
}
