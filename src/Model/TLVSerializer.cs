/*
 * Turns objects into TLV byte sequences by reflection over public fields marked with one
 * TLVAttribute. TLVTypeInfo resolves each field's tag and encodes its value. A class-typed field
 * with no matching tag is flattened into the same stream, with its field name added to the prefix
 * list used for tag lookup. The Target value separates plain fields (Summary), collection fields
 * (Details) or both (All). The public overloads differ only in prefixes, filter and whether an
 * outer tag-and-length header wraps the result.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Draveren.Model {
    public class TLVSerializer {
        public delegate bool TlvFilterDelegate<TTag>(TTag checkedTag);
        /// <summary>
        /// Summary keeps only non-collection fields, Details keeps only collection fields and
        /// returns one entry per item, and All keeps both.
        /// </summary>
        public enum Target { All, Summary, Details }
        const TLVTag _cTlvNotFound = (TLVTag)0;

        public static byte[] Serialize(FiscalDocument doc,Target target) {
            MemoryStream buffer = new MemoryStream();
            SerializeTo(buffer, doc, target, null);
            buffer.Flush();
            return buffer.ToArray();
        }

        /// <summary>
        /// The output is a two-byte tag, then a two-byte length, both little-endian, followed by
        /// every field of the document.
        /// </summary>
        public static byte[] Serialize(FiscalDocument doc, TLVTag tag) {
            MemoryStream result = new MemoryStream();
            byte[] value = Serialize(doc, Target.All);
            BinaryWriter bWr = new BinaryWriter(result);
            bWr.Write((UInt16)tag);
            bWr.Write((UInt16)value.Length);
            bWr.Write(value);
            bWr.Flush();
            return result.ToArray();
        }

        /// <summary>
        /// A filter returning true for a tag causes that field to be skipped.
        /// </summary>
        internal static byte[] Serialize(FiscalDocument doc, TlvFilterDelegate<TLVTag> filter, String[] prefixes = null) {
            return Serialize(doc, TLVTag._Unknown, prefixes ?? new String[] { }, filter);
        }

        /// <summary>
        /// The "Item" prefix makes tag lookup try names such as Item_&lt;field&gt; before the bare
        /// field name.
        /// </summary>
        public static byte[] Serialize(ReceiptItemEntry it, TlvFilterDelegate<TLVTag> filter) {
            return Serialize(it, TLVTag._Unknown, new String[] { "Item" }, filter);
        }

        public static byte[] Serialize(ReceiptItemEntry2 it, TlvFilterDelegate<TLVTag> filter)
        {
            return Serialize(it, TLVTag._Unknown, new String[] { "Item" }, filter);
        }

        internal static byte[] Serialize(DiscountSurcharge ds) {
            return Serialize(ds, TLVTag.Adjustments, new string[] { }, null);
        }

        internal static byte[] Serialize(NamedValue nv) {
            return Serialize(nv, TLVTag.Infos, new string[] { "Info" }, null);
        }

        private static byte[] Serialize(Object ob, TLVTag tag, IEnumerable<String> namePrefixes, TlvFilterDelegate<TLVTag> filter) {
            MemoryStream buffer = new MemoryStream();
            SerializeTo(buffer, ob,Target.All, filter, namePrefixes);
            BinaryWriter bWriter = new BinaryWriter(new MemoryStream(0));
            // With _Unknown there is no header, so the result is the bare concatenation of the
            // field TLVs.
            if (tag != TLVTag._Unknown) {
                bWriter.Write((UInt16)tag);
                bWriter.Write((UInt16)buffer.Length);
            }
            buffer.WriteTo(bWriter.BaseStream);
            bWriter.Flush();
            return (bWriter.BaseStream as MemoryStream).ToArray();
        }

        public static byte[] Serialize(object ob, TLVTag tag = TLVTag._Unknown) {
            return Serialize(ob, tag, null, null);
        }

#pragma warning disable 693
        /// <summary>
        /// Returns true, meaning skip, when the tag is in the list. Find returns the default value
        /// when nothing matches, so a listed tag equal to the zero/default value is treated as
        /// absent.
        /// </summary>
        public static bool ExcludeFilter<TTag>(List<TTag> excludeList,TTag checkedTag) where TTag:new() {
            return !excludeList.Find(excl=>excl.Equals(checkedTag)).Equals(new TTag());
        }

        /// <summary>
        /// Returns true, meaning skip, when the tag is not in the list, so only listed tags are
        /// written.
        /// </summary>
        public static bool IncludeFilter<TTag>(List<TTag> includeList,TTag checkedTag) where TTag:new() {
            return includeList.Find(excl=>excl.Equals(checkedTag)).Equals(new TTag());
        }
#pragma warning restore 693

        internal static List<TlvAndSource> SerializeTo(MemoryStream stream, Object ob, Target target, TlvFilterDelegate<TLVTag> filter, IEnumerable<String> namePrefixes = null) {
            // Fields are appended to the given stream, which may already contain data from a
            // caller that shares it.
            if (ob == null) {
                throw new NullReferenceException();
            }
            var resObj = new List<TlvAndSource>();
            foreach (var fInfo in ob.GetType().GetFields()) {
                var annotations = fInfo.GetCustomAttributes(typeof(TLVAttribute), true);
                // Fields without exactly one TLVAttribute are ignored.
                if (annotations.Length == 1) {
                    TLVAttribute tlva = annotations[0] as TLVAttribute;
                    object val = fInfo.GetValue(ob);
                    TLVTypeInfo tlvi;
                    if (TLVTypeInfo.Create(fInfo, tlva, namePrefixes ?? new String[] { }, out tlvi)) {
                        bool skip = false;
                        // A null decimal? is left out silently, while other null values reach
                        // TLVTypeInfo, which throws only for required fields.
                        if (fInfo.FieldType.Equals(typeof(decimal?)) && val == null) {
                            /*
                             * Пропуск не указязанных десятичеких(денег) 
                             * (учтумают только TLV-атрибуты имеющие тип Decimal,остальное будет обработано как и прочие атрибуты класса FiscalDocument)
                             */
                            skip = true;
                        }
                        if (target == Target.Details && !tlvi.IsEnumerable) {
                            /*
                             * Учитываются только перечисляемые реквзвиты*/
                            skip = true;
                        }
                        if (target == Target.Summary && tlvi.IsEnumerable) {
                            skip = true;
                        }
                        // The filter is checked last and can only remove fields; it is not passed
                        // down into untagged nested objects.
                        if (filter!=null && filter(tlvi.Tag)) {
                            skip = true;
                        }
                        if (!skip) {
                            var itemTlvs=tlvi.SerializeTo(stream, fInfo.DeclaringType, val);
                            // Only in Details mode are the per-item TLVs of a collection collected
                            // for the caller.
                            if(tlvi.IsEnumerable && target==Target.Details && itemTlvs != null){
                                resObj.AddRange(itemTlvs);
                            }		
                        }
                    } else if (fInfo.FieldType.IsClass) {
                        /*
                         * Не удалось определить TLV-тег
                         */
                        if (target != Target.Details && val != null) {
                            // The nested object is written with Target.All and no enclosing tag,
                            // so its fields appear directly in this stream. This is skipped in
                            // Details mode.
                            List<String> xnamePrefixes = new List<string>(namePrefixes ?? new String[] { });
                            xnamePrefixes.Add(fInfo.Name);
                            SerializeTo(stream, val, Target.All, filter, xnamePrefixes);
                        }
                    } else {
                        // A tagless field that is not a class type cannot be serialized and stops
                        // the whole serialization.
                        throw new Exception("Не ожидаемое для TLV-сериализации поле '"+fInfo.Name+"' (Тег не может быть определен)");
                    }
                }
            }
            // Outside Details mode the single returned entry holds everything in the stream so
            // far, with the object as its source.
            if (target != Target.Details) {
                resObj.Add(new TlvAndSource {
                    Bytes = stream.ToArray(),
                    Source = ob
                });
            }
            return resObj;
        }

        /// <summary>
        /// Используется для сериализации, как условной равноценной последовательности-списка TLV, 
        /// для старых моделей
        /// </summary>
        internal static List<TlvAndSource> SerializeAsList(FiscalDocument doc, TlvFilterDelegate<TLVTag> filter) {
            // The result is one summary entry holding all non-collection fields (filter applied),
            // followed by one entry per collection item with no filter; the details stream itself
            // is discarded.
            var resObj = new List<TlvAndSource>();
            var summarySerialisation= SerializeTo(new MemoryStream(1024), doc, Target.Summary, filter, null);
            var detailedSerialization = SerializeTo(new MemoryStream(), doc, Target.Details, null, null);
            resObj.AddRange(summarySerialisation);
            resObj.AddRange(detailedSerialization);
            return resObj;
        }
    }
}
