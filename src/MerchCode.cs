/*
 * Recognises a scanned marking code by its symbology prefix or, when there is none, by its length
 * and characters, then extracts a GTIN, serial, class and price into a result whose properties
 * only this class sets. CheckKnownBsi and TryDetectSymbology each produce a prefix and payload
 * pair, and the internal TryParse branches on that pair. It handles the tobacco, EAN/ITF, Egais
 * and RFID layouts directly and tries anything else as a GS1 element string through GS1Data.
 * Tobacco prices are packed in a base-80 alphabet and decoded through a static lookup table built
 * when the type is initialized.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Draveren
{
    /// <summary>
    /// Даннные о товарной маркировке
    /// </summary>
    public class MerchCode
    {
        /// <summary>
        /// Built from the constant below; because _rexTabaco is a const, the textual order of these
        /// two declarations does not matter.
        /// </summary>
        private static Regex _regTabaco = new Regex(_rexTabaco, RegexOptions.Compiled);
        /// <summary>
        /// Anchored pattern of exactly 29 characters: a 14-character GTIN made of 0 and then 13
        /// digits, any 7 characters as serial, any 4 as packed price, and 4 more characters that
        /// are matched but discarded.
        /// </summary>
        private const string _rexTabaco = @"^(?'gtin'0\d{13})(?'serial'.{7})(?'prc'.{4}).{4}$";


        /// <summary>
        /// Поддерживаемые типы товарной маркировки.
        /// Конкретные значения перечисления не должны использоваться, поскольку могут быть дополнены или изменены в следующих версиях либы. Должны подходить в качестве ключа и в словаре.
        /// </summary>
        public enum LabelKind : ushort
        {
            /// <summary>
            /// Не определены спецификацией
            /// </summary>
            Unspecified = 0,
            /// <summary>
            /// EAN-8
            /// </summary>
            EAN8 = 2117,
            /// <summary>
            /// EAN-13
            /// </summary>
            EAN13 = 3397,
            /// <summary>
            /// EAN-128
            /// </summary>
            EAN128 = 32837,
            /// <summary>
            /// Код ITF-14
            /// </summary>
            ITF14 = 3661,
            /// <summary>
            /// Табачная продукция
            /// </summary>
            TabacoBox = 19780,
            /// <summary>
            /// Набор данных GS1
            /// </summary>
            GS1 = 19780,
            /// <summary>
            /// Маркировка RFID
            /// </summary>
            RFID = 18002,
            /// <summary>
            /// Маркировка ЕГАИС версии 2.0
            /// </summary>
            AM20 = 5317,
            /// <summary>
            /// Маркировка ЕГАИС версии 3.0
            /// </summary>
            AM30 = 7877
        }

        /// <summary>
        /// Извлечение кода маркировки
        /// </summary>
        /// <param name="source">Исходные данные</param>
        /// <param name="encoding">Кодировка исходных данных</param>
        /// <param name="result">Выход</param>
        /// <returns>Результат</returns>
        public static bool TryParse(byte[] source, out MerchCode result, Encoding encoding = null)
        {
            // A null encoding falls back to Encoding.Default, so the same bytes can decode
            // differently on different platforms.
            if (encoding == null)
            {
                encoding = Encoding.Default;
            }

            result = null;
            var barcodeMedia = encoding.GetString(source);
            string bsi, data;
            // This path accepts only input that starts with a prefix from _knownBsi; the
            // length-based detection in TryDetectSymbology is not applied here.
            if (!CheckKnownBsi(barcodeMedia, out bsi, out data))
            {
                return false;
            }

            return TryParse(bsi, data, out result);
        }

        internal static bool TryParse(string bsi, string data, out MerchCode result)
        {
            // Both arguments are required; callers pass the pair produced by CheckKnownBsi or
            // TryDetectSymbology, with the prefix already removed from data.
            if (bsi == null)
            {
                throw new ArgumentNullException("bsi");
            }
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            result = null;
            // Payloads are re-encoded as ASCII for EAN and GS1 parsing, so every non-ASCII
            // character becomes '?'.
            Encoding enc = Encoding.ASCII;
            MerchCode tabaco;
            // A failed tobacco parse does not end the chain. No other branch matches "]dt", so
            // control reaches the GS1 branch, where "]dt" is not a GS1 prefix, and the result
            // becomes Unspecified with up to 24 characters of data as serial.
            if (bsi == BsiTabacoBox && TryParseTabacoBox(data, out tabaco))
            {
                result = tabaco;
            }
            else if (bsi == BsiEAN13 || bsi == BsiEAN8 || bsi == BsiITF14)
            {
                ulong gtin;
                // A failed length or checksum test leaves result null, so the method returns
                // false.
                if (TryParseEan(enc.GetBytes(data), out gtin))
                {
                    result = new MerchCode
                    {
                        MarkingType = (bsi == BsiEAN8) ? LabelKind.EAN8 : (bsi == BsiEAN13) ? LabelKind.EAN13 : LabelKind.ITF14,
                        GTIN = gtin
                    };
                }
            }
            else if (bsi == BsiEgais20 && data.Length == 68)
            {
                // Serial is the 23 characters starting at offset 8; a payload of any length other
                // than 68 falls through to the last branch and comes out Unspecified.
                result = new MerchCode
                {
                    MarkingType = LabelKind.AM20,
                    GTIN = 0uL,
                    Serial = data.Substring(8, 23)
                };
            }
            else if (bsi == BsiEgais30 && data.Length == 150)
            {
                // Serial is the first 14 characters of the 150-character payload.
                result = new MerchCode
                {
                    MarkingType = LabelKind.AM30,
                    GTIN = 0uL,
                    Serial = data.Substring(0, 14)
                };
            }
            else if (bsi == BsiRFIDFurs && data.Length == 21)
            {
                // The whole 21-character payload becomes the serial.
                result = new MerchCode
                {
                    MarkingType = LabelKind.RFID,
                    GTIN = 0L,
                    Serial = data
                };
            }
            else
            {
                GS1Data gs;
                // The prefix goes back in front of the data because GS1Data strips and checks it
                // itself, and only the four GS1 prefixes pass that check.
                if (GS1Data.TryParse(enc.GetBytes(bsi + data), out gs, enc))
                {
                    ulong gtin;
                    // Once this branch is reached, a valid GS1 string without element 01 is the
                    // only case in which the method returns false.
                    if (!gs.GetGTIN(out gtin))
                    {
                        return false;
                    }
                    string serial;
                    gs.GetSerial(out serial);
                    string eacClass;
                    gs.GetManufactureCode(out eacClass);
                    decimal? maxRetailPrice;
                    gs.GetPrice(out maxRetailPrice);
                    // A 7-character serial with a readable price gets the raw 8005 text appended:
                    // serial "ABCDEFG" with 8005 "012345" gives "ABCDEFG012345", and Price becomes
                    // 123.45.
                    if (serial != null && serial.Length == 7 && maxRetailPrice.HasValue)
                    {
                        serial += gs["8005"];
                    }
                    // GS1 results are tagged TabacoBox, which shares its numeric value with
                    // LabelKind.GS1, so the two names compare equal.
                    result = new MerchCode
                    {
                        MarkingType = LabelKind.TabacoBox,
                        GTIN = gtin,
                        Serial = serial,
                        EacClass = eacClass,
                        Price = maxRetailPrice
                    };
                }
                else
                {
                    // Any input not handled above, including the prefix "]C0", still succeeds as
                    // Unspecified, with at most the first 24 characters of data as serial.
                    result = new MerchCode
                    {
                        MarkingType = LabelKind.Unspecified,
                        GTIN = 0L,
                        Serial = (data.Length <= 24) ? data : data.Substring(0, 24)
                    };
                }
            }
            return result != null;
        }

        private static bool TryParseTabacoBox(string source, out MerchCode tabaco)
        {
            tabaco = null;
            // The length check skips the regex for input that cannot fit its fixed 29-character
            // shape.
            if (source.Length == 29)
            {
                Match match;
                if ((match = _regTabaco.Match(source)).Success)
                {
                    string gtinText =
                        match.Groups["gtin"].Value;
                    string serial =
                        match.Groups["serial"].Value;
                    ulong gtin = ulong.Parse(gtinText);
                    string priceText =
                        match.Groups["prc"].Value;
                    // Serial ends up 13 characters long: the 7 serial characters, the 4 packed
                    // price characters and two spaces.
                    serial += priceText +
                             "  ";
                    tabaco = new MerchCode
                    {
                        MarkingType = LabelKind.TabacoBox,
                        GTIN = gtin,
                        Serial = serial,
                        Price = PriceFromBase80(Encoding.ASCII.GetBytes(priceText))
                    };
                }
            }
            return tabaco != null;
        }

        /// <summary>
        /// Builds a 128-entry table that maps each ASCII code of the alphabet to its position. The
        /// stack pops the last character first, and after each pop the remaining count equals that
        /// character's index, so 'A' maps to 0, 'B' to 1 and '?' to 79. Codes outside the alphabet
        /// map to 0.
        /// </summary>
        static byte[] PrepBase80Map(string base80Source)
        {
            byte[] map = new byte[128];
            Stack<byte> stack = new Stack<byte>(Encoding.ASCII.GetBytes(base80Source));
            while (stack.Count > 0)
            {
                byte b = stack.Pop();
                map[b] = (byte) stack.Count;
            }
            return map;
        }

        /// <summary>
        /// Reads the bytes as base-80 digits, most significant first, and divides by 100: "AAbA" is
        /// ((0*80+0)*80+27)*80+0 = 2160, which gives 21.60.
        /// </summary>
        static decimal PriceFromBase80(byte[] source)
        {
            // Only one to six bytes are accepted; anything else throws ArgumentException. Each
            // byte indexes the 128-entry map, so a byte of 128 or more throws
            // IndexOutOfRangeException.
            if (source == null || source.Length <= 0 || source.Length > 6)
            {
                throw new ArgumentException();
            }
            Queue<byte> queue = new Queue<byte>(source);
            int value =
                0;
            while (queue.Count > 0)
            {
                value *= 80;
                value +=
                    base80Map[
                        queue.Dequeue()];
            }
            return Convert.ToDecimal(value) / 100m;
        }

        /// <summary>
        /// Тип кода маркировки
        /// </summary>
        public LabelKind MarkingType
        {
            get;
            private set;
        }

        /// <summary>
        /// Глобальный номер торговой единицы
        /// </summary>
        public ulong GTIN
        {
            get;
            private set;
        }

        /// <summary>
        /// Серийный номер
        /// </summary>
        public string Serial
        {
            get;
            private set;
        }

        /// <summary>
        /// ЕАС класс изделия
        /// </summary>
        public string EacClass
        {
            get;
            private set;
        }

        /// <summary>
        /// Цена, указанная на упаковке
        /// </summary>
        public decimal? Price
        {
            get;
            private set;
        }

        public GS1Data Gs1Data { get; private set; }

        /// <summary>
        /// A character's position in this 80-character string is its digit value in
        /// PriceFromBase80.
        /// </summary>
        static string base80Source = 
            "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789!\"%&'*+-./_,:;=<>?";
        /// <summary>
        /// Static initializers run in textual order, so base80Source must stay declared above this
        /// line; otherwise PrepBase80Map would receive null and type initialization would fail.
        /// </summary>
        static byte[] base80Map = PrepBase80Map(
            base80Source);

        static bool TryParseEan(byte[] source, out ulong outId)
        {
            if (source == null)
            {
                throw new ArgumentNullException();
            }
            outId = 0uL;
            // Only payloads of 7 to 18 characters are considered; 18 digits always fit in a ulong.
            if (source.Length < 7 || source.Length > 18)
            {
                return false;
            }
            ulong val;
            if (ulong.TryParse(Encoding.ASCII.GetString(source), out val))
            {
                // A value that fails the checksum, and an all-zero payload, both yield 0, which
                // marks failure.
                outId = CheckEanCrc(val) ? val : 0uL;
            }
            return outId != 0L;
        }

        /// <summary>
        /// Проверка crc кода EAN
        /// </summary>
        /// <param name="val">Код EAN</param>
        /// <returns>Результат</returns>
        static bool CheckEanCrc(ulong val)
        {
            // Walks the digits from the least significant, with weights 1, 3, 1, 3 starting at the
            // check digit; weight starts at -1 so that the first toggle gives 1. For 96385074 the
            // sum is 4 + 7*3 + 0 + 5*3 + 8 + 3*3 + 6 + 9*3 = 90, a multiple of 10, so the code is
            // valid. Leading zeros lost in the numeric value add nothing to the sum.
            int weight = -1;
            int sum =
                0;
            while (val > 0L)
            {
                int digit = (int)(val % 10uL);
                val /= 10uL;
                weight = ((weight == 1) ? 3 : 1);
                sum +=
                    digit * weight;
            }
            return sum % 10 == 0;
        }

        /// <summary>
        /// A recognised prefix wins; otherwise the input is classified by length and characters in
        /// a fixed order, and data is the whole input because there is no prefix to strip.
        /// </summary>
        internal static bool TryDetectSymbology(string source, out string bsi, out string data)
        {
            bsi = null;
            data = null;
            if (string.IsNullOrEmpty(source))
            {
                return false;
            }
            if (CheckKnownBsi(source, out bsi, out data))
            {
                return true;
            }
            // Input without a prefix and outside 7 to 256 characters is rejected.
            if (source.Length < 7 || source.Length > 256)
            {
                return false;
            }
            List<char> chars =
                new List<char>(source.ToCharArray());
            bool allDigits = chars.TrueForAll(char.IsDigit);
            // Characters with codes up to 128 count as ASCII here.
            bool allAscii =
                chars.TrueForAll(ch => ch <= 128);
            // The order of checks settles overlaps. All-digit input of 7 or 8 characters is EAN8
            // and of 12 or 13 is EAN13. ASCII containing GS is GS1 DataMatrix next. Only after the
            // 29, 68, 150 and 21 length tests does an all-digit 14-character string become ITF14,
            // so a 21-digit string is classed as RFID.
            if (!allDigits || (source.Length != 7 &&
                               source.Length != 8))
            {
                if (!allDigits || (source.Length != 12 &&
                                   source.Length != 13))
                {
                    if (allAscii &&
                        chars.Contains(GS1Data.GS))
                    {
                        bsi = BsiGS1DataMatrix;
                        data = source;
                    }
                    else
                    {
                        // 29 characters with 14 leading digits fit the tobacco layout, which
                        // TryParseTabacoBox then checks fully by regex.
                        if (allAscii && source.Length == 29 &&
                            chars.GetRange(0, 14).TrueForAll(char.IsDigit))
                        {
                            bsi = BsiTabacoBox;
                            data = source;
                        }
                        else
                        {
                            if (allAscii && source.Length == 68)
                            {
                                bsi = BsiEgais20;
                                data = source;
                            }
                            else
                            {
                                if (allAscii && source.Length == 150)
                                {
                                    bsi = BsiEgais30;
                                    data = source;
                                }
                                else
                                {
                                    if (allAscii && source.Length == 21)
                                    {
                                        bsi = BsiRFIDFurs;
                                        data = source;
                                    }
                                    else
                                    {
                                        if (allDigits && source.Length == 14)
                                        {
                                            bsi = BsiITF14;
                                            data = source;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    bsi = BsiEAN13;
                    data = source;
                }
            }
            else
            {
                bsi = BsiEAN8;
                data = source;
            }
            // When no rule matched, both outputs stay null and the method returns false.
            return bsi != null && data != null;
        }

        /// <summary>
        /// Returns the first prefix in _knownBsi that the input starts with, plus the rest as data;
        /// a leading GS is reported as "]d2", so GS1Data later receives a prefix it accepts.
        /// </summary>
        static bool CheckKnownBsi(string source, out string bsi, out string data)
        {
            bsi = null;
            data = null;
            foreach (string item in _knownBsi)
            {
                if (source.StartsWith(item))
                {
                    bsi = ((item == BsiCustomGS1DataMatrix) ? BsiGS1DataMatrix : item);
                    data = source.Substring(item.Length);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Prefixes recognised by CheckKnownBsi; "]C0" has no constant below, so it always ends up
        /// in the last branch of the internal TryParse.
        /// </summary>
        static readonly IEnumerable<string> _knownBsi = new List<string>
        {
            "\u001d",
            "]d2",
            "]C1",
            "]Q3",
            "]e0",
            "]dt",
            "]dx",
            "]Lx",
            "]E0",
            "]E4",
            "]I1",
            "]C0",
            "]Xr"
        };
        /// <summary>
        /// A bare GS at the start of the input; CheckKnownBsi replaces it with BsiGS1DataMatrix.
        /// </summary>
        internal const string BsiCustomGS1DataMatrix = "\u001d";
        /// <summary>
        /// These four GS1 prefixes are also the list GS1Data accepts, so changing one changes both
        /// prefix recognition and GS1 parsing.
        /// </summary>
        internal const string BsiGS1DataMatrix = "]d2";
        internal const string BsiGS1Ucc128 = "]C1";
        internal const string BsiGS1Qr = "]Q3";
        internal const string BsiGS1Databar = "]e0";
        internal const string BsiITF14 = "]I1";
        internal const string BsiTabacoBox = "]dt";
        internal const string BsiEgais30 = "]dx";
        internal const string BsiEAN13 = "]E0";
        internal const string BsiEAN8 = "]E4";
        internal const string BsiEgais20 = "]Lx";
        internal const string BsiRFIDFurs = "]Xr";
    }
}
