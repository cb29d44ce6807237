/*
 * Builds the byte data sent to the printer. The first part uploads logo pictures, with the target
 * width set by hardware type, and keeps a per-device cache of the last uploaded bytes. The second
 * part prints barcodes. CodeImageCreator turns a CodeSymbology into a CodeImage. For the
 * one-dimensional symbologies that image is a Simple1DImage paired with a CodeFormater, which
 * validates the text and encodes it. Simple1DImage.Print validates the text, wraps the encoded
 * bytes in alignment, label-position, width and height settings plus a symbology-and-length
 * header, and sends the result.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Draveren.Ecr {
    class PicturesLoader : EcrContext {
        internal PicturesLoader(EcrCtrl factory) : base(factory) {
        }

        /// <summary>
        /// Builds one combined data block from all given picture files and uploads it with a single
        /// logo-load command.
        /// </summary>
        internal void Download(string[] filePaths) {
            PictureUtilite pu = new PictureUtilite(Ecr.LogPos);
            // Hardware type 8 gets a width of 384; every other hardware type gets 576.
            int w = _ecr.Draveren.FV.HwType == 8 ? 384 : 576;
            var data = pu.BuildPicturesData(filePaths, w);
            Commands.CmdLoadLogo(data);
        }

        /// <summary>
        /// Byte comparison imported from the C runtime; IsEcrCacheDirty is the only caller.
        /// </summary>
        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int memcmp(byte[] b1, byte[] b2, long count);

        /// <summary>
        /// Returns true when the cache file is missing, has a different size, or differs in any
        /// byte. The path is returned either way so the caller can pass it to SaveCache.
        /// </summary>
        internal static bool IsEcrCacheDirty(string  ecrId, byte[] data,out string cacheFileName) {
            cacheFileName = GetCachePath(ecrId);
            var fi = new FileInfo(cacheFileName);
            if (!fi.Exists) {
                return true;
            }
            // After this check both arrays have the same length, so memcmp below compares every
            // byte of both and reads past neither.
            if (fi.Length != data.Length) {
                return true;
            }
            byte[] cachedBytes = File.ReadAllBytes(cacheFileName);
            var cmpRes=memcmp(cachedBytes, data, cachedBytes.Length);
            return cmpRes != 0;
        }

        internal static void SaveCache(byte[] data, string cacheFileName) {
            // The directory is created first because File.WriteAllBytes does not create missing
            // folders.
            DirectoryInfo di = new DirectoryInfo(Path.GetDirectoryName(cacheFileName));
            if (!di.Exists) {
                di.Create();
            }
            File.WriteAllBytes(cacheFileName, data);
        }

        internal static string GetCachePath(string ecrId) {
            // One cache file per device id under the local application-data folder, for example
            // "<ecrId>.images.cache".
            return Path.Combine(Utils.LocalAppDataFolder, ecrId + ".images.cache");
        }
    }

    /// <summary>
    /// Shared print settings for all code images. The label position defaults to 2 and the
    /// alignment to 1; both are write-only and are read by subclasses when building print data.
    /// </summary>
    public abstract class CodeImage : EcrContext {
        protected byte _hrPosition = 2;
        protected byte _hAlignment = 1;
        internal CodeImage(EcrCtrl factory) : base(factory) {
        }

        public HRPositionKind HRPosition {
            set {
                // Only the low two bits are kept, so any enum value is reduced to 0..3; a value of
                // 5 would become 1.
                _hrPosition = (byte)((byte)value & 3);
            }
        }
        public HAlignmentKind HorizontalAlignment {
            set {
                _hAlignment = (byte)((int)value & 3);
            }
        }
        public abstract void Print(string text);
        public abstract int Width { set; }
        public abstract int Height { set; }
        internal abstract byte[] GetPrtData(string text);
    }

    public class CodeImageCreator : EcrContext {
        internal CodeImageCreator(EcrCtrl factory) : base(factory) {
        }

        /// <summary>
        /// The four EAN/UPC variants, Code39 and Code128 all use Simple1DImage and differ only in
        /// the formatter passed in; QR uses its own image type.
        /// </summary>
        public CodeImage Create(CodeSymbology sym) {
            switch (sym) {
                case CodeSymbology.EAN13:
                    return new Simple1DImage(Ecr, new EAN13Formater());
                case CodeSymbology.EAN8:
                    return new Simple1DImage(Ecr, new EAN8Formater());
                case CodeSymbology.UPCA:
                    return new Simple1DImage(Ecr, new UPCAFormater());
                case CodeSymbology.UPCE:
                    return new Simple1DImage(Ecr, new UPCEFormater());
                case CodeSymbology.Code39:
                    return new Simple1DImage(Ecr, new Code39Formater());
                case CodeSymbology.Code128:
                    return new Simple1DImage(Ecr, new Code128Formater());
                case CodeSymbology.QR:
                    return new QRImage(Ecr);
                default:
                    // Any symbology not listed above throws, so new enum members need a case here.
                    throw new System.ComponentModel.InvalidEnumArgumentException("sym", (int)sym, typeof(CodeSymbology));
            }
        }
    }

    /// <summary>
    /// Each formatter provides the symbology byte used in the print header, validates the source
    /// text, and converts it to the bytes printed as the barcode.
    /// </summary>
    abstract class CodeFormater {
        protected CodeFormater() { }

        protected static string _digites = "0123456789";
        abstract internal byte Symbology { get; }

        /// <summary>
        /// An empty text passes, since the loop finds nothing to reject; length limits are enforced
        /// separately by each CheckSource.
        /// </summary>
        protected bool ContainsOnly(string allowedChars, string text) {
            foreach (char ch in text.ToCharArray()) {
                if (allowedChars.IndexOf(ch) < 0) {
                    return false;
                }
            }
            return true;
        }
        abstract internal void CheckSource(string text);
        abstract internal byte[] Encode(string text);
    }

    abstract class EANFormater : CodeFormater {
        protected EANFormater() { }
        /// <summary>
        /// Requires exactly ExpectedLength characters, all of them digits: 12 for EAN13, 7 for
        /// EAN8, and 11 for both UPC-A and UPC-E. The encoding is the text's ASCII bytes,
        /// unchanged.
        /// </summary>
        override internal void CheckSource(string text) {
            var len = ExpectedLength;
            if (text.Length != len || !ContainsOnly(_digites, text)) {
                throw new ArgumentException(string.Format("Текст должен содержать {0} цифр. Контрольный код будет добавлен автоматически.", len));
            }
        }
        abstract protected int ExpectedLength { get; }
        override internal byte[] Encode(string text) {
            return System.Text.Encoding.ASCII.GetBytes(text);
        }
    }

    class EAN13Formater : EANFormater {
        override internal byte Symbology {
            get { return 0x43; }
        }
        override protected int ExpectedLength { get { return 12; } }
    }

    class EAN8Formater : EANFormater {
        override internal byte Symbology {
            get { return 0x44; }
        }
        override protected int ExpectedLength { get { return 7; } }
    }

    class UPCAFormater : EANFormater {
        override internal byte Symbology {
            get { return 0x41; }
        }
        override protected int ExpectedLength { get { return 11; } }
    }

    class UPCEFormater : EANFormater {
        override internal byte Symbology {
            get { return 0x42; }
        }
        override protected int ExpectedLength { get { return 11; } }
    }

    class Code39Formater : CodeFormater {
        override internal byte Symbology {
            get { return 0x45; }
        }
        override internal void CheckSource(string text) {
            var charset = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ -$%./+";
            // Lower-case letters are not in the set, so "abc" is rejected while "ABC" passes.
            if (text.Length < 1 || text.Length > 32 || !ContainsOnly(charset, text)) {
                throw new ArgumentException("Текст должен содержать 1..32 разрешенных символов.");
            }
        }
        override internal byte[] Encode(string text) {
            // Each side gets a '*' delimiter, so the encoded length is the text length plus 2; the
            // 32-character maximum gives 34 bytes.
            return System.Text.Encoding.ASCII.GetBytes("*" + text + "*");
        }
    }

    class Code128Formater : CodeFormater {
        /// <summary>
        /// These code-set markers are written through BinaryWriter as shorts, so each takes two
        /// little-endian bytes in the output.
        /// </summary>
        const short _cSetB = 17019;
        const short _cSetC = 17275;

        override internal byte Symbology {
            get { return 0x49; }
        }
        override internal void CheckSource(string text) {
            var charset = " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz";
            // The set runs from space through 'z'; the characters '{', '|', '}' and '~' are
            // rejected.
            if (text.Length < 2 || text.Length > 92 || !ContainsOnly(charset, text)) {
                throw new ArgumentException("Tекст должен содержать 2..92 разрешенных символов.");
            }
        }

        /// <summary>
        /// Emits a set marker whenever the set changes, followed by the data. In set B each
        /// character is one byte; in set C each digit pair is one byte. Trace for "AB1234": 'A' and
        /// 'B' stay in set B because "AB12" is not all digits, then at "1234" it switches to set C.
        /// Output: set B marker, 'A', 'B', set C marker, 12, 34.
        /// </summary>
        override internal byte[] Encode(string text) {
            var bytes = System.Text.Encoding.ASCII.GetBytes(text);
            var res = new MemoryStream();
            using (var bwr = new BinaryWriter(res)) {
                // -1 matches neither set, so the first character always writes a marker.
                short ActiveSet=-1;
                for (int i = 0; i < bytes.Length; i++) {
                    // Next char
                    short ns=DetectNextSet(bytes, i,ActiveSet);
                    if( ns!=ActiveSet){
                        ActiveSet=ns;
                        bwr.Write(ActiveSet);
                    }
                    if (ActiveSet == _cSetB) {
                        var v = bytes[i];
                        bwr.Write(v);
                    } else {
                        // The low four bits of an ASCII digit give its value ('7' is 0x37, giving
                        // 7). The ++i consumes the second digit of the pair, which set C selection
                        // guarantees exists.
                        int r1 = System.Convert.ToInt32(bytes[i]) & 15;
                        int r2 = System.Convert.ToInt32(bytes[++i]) & 15;
                        var v = (byte)(r1 * 10 + r2);
                        bwr.Write(v);
                    }
                }
            }
            return res.ToArray();
        }

        /// <summary>
        /// Staying in set C needs the next two bytes to be digits. Entering set C needs the next
        /// four, or exactly two digits when only two bytes remain. Otherwise set B is chosen.
        /// </summary>
        short DetectNextSet(byte[] src,int idx,short currentSet) {
            if (currentSet == _cSetC) {
                if (NextsAreDigits(src, idx, 2)) {
                    return _cSetC;
                }
            } else {
                if (NextsAreDigits(src, idx, 4)) {
                    return _cSetC;
                }
            }
            return _cSetB;
        }

        bool NextsAreDigits(byte[] src, int idx, int minCount) {
            // The window is cut to what remains. An odd-sized window returns false, so set C is
            // never entered or kept with a single digit left. With three digits left, min(4,3)=3
            // is odd, so the text stays in set B.
            int chars2cmp = Math.Min(minCount, src.Length - idx);
            if (chars2cmp % 2 > 0) {
                return false;
            }
            var ms = new MemoryStream(src, idx, chars2cmp);
            foreach (var ch in System.Text.Encoding.ASCII.GetChars(ms.ToArray())) {
                if(!Char.IsDigit(ch)){
                    return false;
                }
            }
            return true;
        }
    }

    public class Simple1DImage : CodeImage {
        /// <summary>
        /// Defaults used when Width and Height are never set.
        /// </summary>
        private byte _width = 3;
        private byte _height = 20;
        private CodeFormater _formater;
        internal Simple1DImage(EcrCtrl factory, CodeFormater formater)
            : base(factory) {
            _formater = formater;
        }
        public override int Height {
            set {
                // The upper limit of 31 keeps the height, multiplied by 8 when printing, within
                // one byte (31*8=248).
                if (value < 5 || value > 31) {
                    throw new ArgumentException("Height:Допустимые значения 5..31");
                }
                _height = (byte)value;
            }
        }
        public override int Width {
            set {
                if (value < 1 || value > 6) {
                    throw new ArgumentException("Width:Допустимые значения 1..6");
                }
                _width = (byte)value;
            }
        }
        /// <summary>
        /// Validation runs inside LoggedRun before anything is sent. The thread then waits 700 ms
        /// after the command.
        /// </summary>
        public override void Print(string text) {
            LoggedRun(()=>{
				_formater.CheckSource(text);
				Commands.CmdPrintBarcode(GetPrtData(text));
				System.Threading.Thread.Sleep(700);
			});
        }
        internal override byte[] GetPrtData(string text) {
            // The data length is sent as a single byte, so longer text is refused.
            if (text.Length > 255) {
                throw new ArgumentException();
            }
            var prtData = _formater.Encode(text);
            MemoryStream buffer = new MemoryStream();
            using (BinaryWriter wr = new BinaryWriter(buffer)) {
                wr.Write(new byte[] { 0x1B, 0x61,_hAlignment});
                wr.Write(new byte[] {0x1D,0x48, _hrPosition});
                wr.Write(new byte[] { 0x1D, 0x77, _width });
                // The stored height is in units of 8; the default 20 is sent as 160.
                wr.Write(new byte[] { 0x1D, 0x68, (byte)(_height * 8) });
                // The header ends with the formatter's symbology byte and the encoded length, and
                // the encoded bytes follow immediately.
                wr.Write(new byte[] { 0x1D, 0x6B, _formater.Symbology,(byte)prtData.Length});
                wr.Write(prtData);
                // Restores alignment 0 after the barcode whenever another alignment was used, so
                // later output is not affected.
                if (_hAlignment != 0) {
                    wr.Write(new byte[] { 0x1B, 0x61, 0 });
                }
            }
            return buffer.ToArray();
        }
    }
}
