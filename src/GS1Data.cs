/*
 * Splits a GS1 element string, decoded from bytes and led by one of four symbology prefixes, into
 * its elements, and looks values up by element identifier. The constructor runs the parser at once
 * and stores either the element list or the exception that stopped it, so construction itself
 * never throws. The parser reads two digits and checks the fixed-length table. It then takes
 * either a counted run of characters or the characters up to the GS separator, and repeats. Typed
 * getters find an element by prefix through the indexer and convert the rest of its text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Draveren
{
    /// <summary>
    /// Разбор данных структуры GS1
    /// </summary>
    public class GS1Data
    {
        /// <summary>
        /// ASCII group separator; InternalParse ends a variable-length element at this character.
        /// </summary>
        internal const char GS = (char) 0x1D;
        /// <summary>
        /// InternalParse strips the first of these prefixes that the input starts with, and rejects
        /// input that matches none of them.
        /// </summary>
        static readonly IEnumerable<string> _knownGS1Bsi = new List<string>
        {
            MerchCode.BsiGS1DataMatrix,
            MerchCode.BsiGS1Ucc128,
            MerchCode.BsiGS1Qr,
            MerchCode.BsiGS1Databar
        };

        /// <summary>
        /// Maps a two-digit preamble to the total element length, preamble included; preambles
        /// missing from the table are read up to the next GS.
        /// </summary>
        static readonly IDictionary<int, int> _fixedLengthAIPreambles = InitFixedLengthPreambles();

        /// <summary>
        /// Parsed elements, each still starting with its identifier digits; null when parsing
        /// threw.
        /// </summary>
        public readonly IEnumerable<string> Elements;

        /// <summary>
        /// True only when parsing finished without an exception and produced at least one element.
        /// </summary>
        public readonly bool IsValid;

        /// <summary>
        /// The exception that stopped parsing, including the one raised for empty output; null on
        /// success.
        /// </summary>
        public readonly Exception ParseException;

        public static bool TryParse(byte[] source, out GS1Data gs1, Encoding encoding)
        {
            // Null arguments throw before any parsing starts; failures after that come back
            // through the return value and ParseException instead of being thrown.
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }
            gs1 = new GS1Data(encoding.GetString(source));
            return gs1.IsValid;
        }

        internal class
            NoElementException : Exception
        {
            public NoElementException(string Element)
                : base("Элемент маркировки '" + Element + "' не обнаружен в структуре данных GS1")
            {
            }
        }

        internal bool GetGTIN(out ulong gtin)
        {
            gtin = 0uL;
            string text = this["01"];
            if (text == null)
            {
                return false;
            }
            // ulong.Parse throws FormatException or OverflowException if element 01 is not a plain
            // number that fits 64 bits, and nothing here catches it.
            gtin = ulong.Parse(text);
            return true;
        }

        internal bool GetSerial(out string serial)
        {
            serial = this["21"];
            return serial != null;
        }

        internal bool GetManufactureCode(out string classEAC)
        {
            classEAC = this["240"];
            return classEAC != null;
        }

        internal bool GetSecurityCode(out byte[] securityCode)
        {
            securityCode = null;
            string text = this["91"];
            if (text == null)
            {
                return false;
            }
            // Element 91 is returned as its ASCII bytes, with no further decoding.
            securityCode = Encoding.ASCII.GetBytes(text);
            return true;
        }

        internal bool GetDigitalSignature(out byte[] digitalSignature)
        {
            digitalSignature = null;
            string text = this["92"];
            if (text == null)
            {
                return false;
            }
            // Element 92 is read as Base64; Convert.FromBase64String throws FormatException on any
            // other text.
            digitalSignature = Convert.FromBase64String(text);
            return true;
        }

        internal bool GetPrice(out decimal? price)
        {
            price = default(decimal?);
            string text = this["8005"];
            if (text == null)
            {
                return false;
            }
            decimal value;
            // Element 8005 holds an amount in hundredths: the text 123456 gives 1234.56. Text that
            // does not parse leaves price null, so the method returns false, just as when the
            // element is missing.
            if (decimal.TryParse(text, out value))
            {
                price = value / 100m;
            }
            return price.HasValue;
        }

        public string this[string ai]
        {
            get
            {
                // A linear scan returns the first element whose text starts with ai, so the lookup
                // works by prefix: this["8005"] on the element "8005123456" returns "123456", and
                // a short ai also matches any longer identifier that begins with it.
                foreach (string item in Elements)
                {
                    if (item.StartsWith(ai))
                    {
                        return item.Substring(ai.Length);
                    }
                }
                return null;
            }
        }

        GS1Data(string source)
        {
            try
            {
                // ToList forces the lazy iterator to run here, inside the try, so every parse
                // exception is caught here and not raised later during enumeration.
                Elements =
                    InternalParse(source).ToList();
                using (IEnumerator<string> enumerator = Elements.GetEnumerator())
                {
                    // IsValid is set to whether at least one element exists.
                    IsValid = enumerator.MoveNext();
                }
                if (!IsValid)
                {
                    // An empty result is turned into an exception so that the catch block records
                    // a reason in ParseException.
                    throw new Exception("No any data present");
                }
            }
            catch (Exception ex)
            {
                ParseException = ex;
                IsValid = false;
            }
        }

        /// <summary>
        /// Example: "]d2" + "0104600000000000" + "21ABC" + GS + "91XY" yields "0104600000000000"
        /// (preamble 01 has fixed length 16, so 14 more characters are taken), then "21ABC" read up
        /// to the separator, then "91XY".
        /// </summary>
        private IEnumerable<string> InternalParse(string source)
        {
            string bsi = null;
            foreach (string knownBsi in _knownGS1Bsi)
            {
                if (source.StartsWith(knownBsi))
                {
                    bsi = knownBsi;
                    break;
                }
            }
            if (bsi == null)
            {
                throw new Exception("No expected symbology prefixd");
            }
            Queue<char> queue =
                new Queue<char>(source.Substring(bsi.Length));
            // The loop ends when fewer than three characters remain, so a trailing remainder of
            // one or two characters is dropped.
            while (queue.Count > 2)
            {
                List<char> first = new List<char>(NextTwoDigits(queue));
                int fixedLength;
                // The two characters go through int.Parse, which throws on text it cannot read,
                // and the constructor catches that exception; fixed lengths include the preamble,
                // hence the subtraction of two.
                IEnumerable<char> second = IsFixedLength(int.Parse(new string(first.ToArray())), out fixedLength)
                    ? Utils.Dequeue(queue, fixedLength - 2)
                    : Utils.DequeueUntil(queue, GS);
                List<char> element = new List<char>(first);
                element.AddRange(second);
                yield return new string(element.ToArray());
            }
        }

        private bool IsFixedLength(int aiPreamble, out int fixedLength)
        {
            // Unknown preambles give -1; every value in the table is positive, so fixedLength > 0
            // also serves as the membership test.
            fixedLength = _fixedLengthAIPreambles.ContainsKey(aiPreamble) ? _fixedLengthAIPreambles[aiPreamble] : -1;
            return fixedLength > 0;
        }

        private IEnumerable<char> NextTwoDigits(Queue<char> queue)
        {
            // One leading non-digit, such as a separator still at the head of the queue, is
            // skipped; a second non-digit is kept as it is and passed on to int.Parse. Dequeue
            // throws InvalidOperationException if the queue runs out.
            char ch = queue.Dequeue();
            if (!char.IsDigit(ch))
            {
                ch = queue.Dequeue();
            }
            yield return ch;
            ch = queue.Dequeue();
            yield return ch;
        }

        static IDictionary<int, int> InitFixedLengthPreambles()
        {
            Dictionary<int, int> retVal = new Dictionary<int, int>();
            new List<KeyValuePair<int, int>>
            {
                new KeyValuePair<int, int>(0, 20),
                new KeyValuePair<int, int>(1, 16),
                new KeyValuePair<int, int>(2, 16),
                new KeyValuePair<int, int>(3, 16),
                new KeyValuePair<int, int>(4, 18),
                new KeyValuePair<int, int>(11, 8),
                new KeyValuePair<int, int>(12, 8),
                new KeyValuePair<int, int>(13, 8),
                new KeyValuePair<int, int>(14, 8),
                new KeyValuePair<int, int>(15, 8),
                new KeyValuePair<int, int>(16, 8),
                new KeyValuePair<int, int>(17, 8),
                new KeyValuePair<int, int>(18, 8),
                new KeyValuePair<int, int>(19, 8),
                new KeyValuePair<int, int>(20, 4),
                new KeyValuePair<int, int>(31, 10),
                new KeyValuePair<int, int>(32, 10),
                new KeyValuePair<int, int>(33, 10),
                new KeyValuePair<int, int>(34, 10),
                new KeyValuePair<int, int>(35, 10),
                new KeyValuePair<int, int>(36, 10),
                new KeyValuePair<int, int>(41, 16)
            }.ForEach(delegate(KeyValuePair<int, int> kvp)
            {
                // Dictionary.Add throws on a repeated key, so a duplicate entry here would make
                // the type initializer of GS1Data fail.
                retVal.Add(kvp.Key, kvp.Value);
            });
            return retVal;
        }
    }
}
