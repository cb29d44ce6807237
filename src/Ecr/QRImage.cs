/*
 * Prints a QR code from text in three steps. The text becomes UTF-8 bytes, then a module size is
 * chosen that brings the printed code closest to the width held by Height, then setup and data are
 * packed into one printer command buffer. Print sends that buffer through Commands.CmdPrintBarcode
 * inside LoggedRun. GetPrtData throws EcrException when the text exceeds the largest capacity in
 * the version table.
 */
using System;
using System.IO;

namespace Draveren.Ecr
{
    /// <summary>Печать QR-кода</summary>
    public class QRImage : CodeImage
    {
        /// <summary>
        /// Target code width used by CalcBestPrinterParams; Height keeps it within 10..70.
        /// </summary>
        private byte  _size = 30;

        internal QRImage(EcrCtrl factory)
            : base(factory)
        {
        }
        public override int Height
        {
            set
            {
                // The range is checked before narrowing to byte, so the cast cannot wrap.
                if (value < 10 || value > 70)
                    throw new ArgumentException("Height:Допустимые значения 10..70");
                _size = (byte)value;
            }
        }
        public override int Width
        {
            // Only Height sizes the square code, so setting Width always throws.
            set { throw new EcrException("Не применимо. Используется только Height"); }
        }
        public override void Print(string text)
        {
            LoggedRun(delegate
            {
                var bytes = this.GetPrtData(text);
                Commands.CmdPrintBarcode(bytes);
                // Blocks the calling thread for 1000 ms after sending, still inside the logged
                // run.
                System.Threading.Thread.Sleep(1000);
            });
        }

        internal override byte[] GetPrtData(string text)
        {
            byte    moduleSize;
            byte    errorLevel;
            byte[]  src = System.Text.Encoding.UTF8.GetBytes(text);

            //Подбор размера модуля и уровня коррекции под желаемую ширину QR-кода
            if (!CalcBestPrinterParams(src, _size, out moduleSize, out errorLevel))
                throw new EcrException("Данные не помещаются в QR-код");
            // The inherited _hAlignment is passed through as the alignment value.
            return this.BuildPrtData(src , moduleSize , errorLevel , _hAlignment);
        }
        private bool CalcBestPrinterParams(byte[] src, byte desiredWidth, out byte moduleSize, out byte errorLevel)
        {
            //Максимальная длина данных для версий QR-кода 1..40
            int[] textLenAllowed = new int[] { 14, 26, 42, 62, 84, 106, 122, 152, 180, 213, 251, 287, 331, 362, 412, 450, 504, 560, 624, 666, 711, 779, 857, 911, 997, 1059, 1125, 
                                      1190, 1264, 1370, 1452, 1538, 1628, 1722 , 1809, 1911, 1989, 2099, 2213, 2331, int.MaxValue};

            int pos=0, qrSize, i;
            float desiredWidthInPrinterUnits, diffCur, diffMin = float.MaxValue;
            byte qrSizeCheck;

            // Finds the first version whose capacity holds the data; the int.MaxValue sentinel
            // guarantees the loop stops by the last index.
            for (; pos < textLenAllowed.Length; ++pos)
                if (src.Length <= textLenAllowed[pos])
                    break; //Обнаружена версия QR-кода

            // The increment turns the zero-based index into a version number. Data over 2331 bytes
            // reaches the sentinel, giving 41, which equals the array length, so failure is
            // reported with both outputs set to 0xFF.
            if (++pos == textLenAllowed.Length)
            {
                moduleSize = 0xFF;
                errorLevel = 0xFF;
                return false;
            }

            //Размер QR-кода в модулях: 17 + 4 x версия
            qrSize = 17 + 4 * pos;
            // Example: 30 bytes fit version 3 (capacity 42), so qrSize is 29. With the default
            // _size of 30, the target is 30 / 0.1235 ≈ 242.9 printer units.
            desiredWidthInPrinterUnits = (float)desiredWidth / 0.1235f;

            // The default is replaced on the first loop pass, since even version 40 (177 modules)
            // times 3 is 531, within 576.
            moduleSize = 6;

            //Минимальный модуль QR-кода = 3 х 3
            //Шаг модуля - 1х1
            for (i = 3; i < 17; ++i)
            {
                qrSizeCheck = (byte)i;
                if (qrSizeCheck * qrSize > 576)
                    break; //QR-код уже не поместится по ширине печатающей головки

                // Keeps the module whose total width is nearest the target. In the example, 8
                // gives 232 (off by 10.9) and 9 gives 261 (off by 18.1), so 8 wins. A tie keeps
                // the smaller module, since only a strictly smaller difference replaces it.
                diffCur = Math.Abs(qrSize * qrSizeCheck - desiredWidthInPrinterUnits);
                if (diffCur < diffMin)
                {
                    diffMin = diffCur;
                    moduleSize = (byte)i;
                }
            }


            // The error correction level is 1 for every input.
            errorLevel = 1;
            return true;
        }
        private bool GetQRWidth(byte[] src, int errorLevel, out int qrWidth)
        {
            qrWidth = 45;
            return true;
        }
        private byte[] BuildPrtData(byte[] src, byte moduleSize, byte errorLevel, byte hAlignment)
        {
            MemoryStream ms = new MemoryStream();
            //Установка модели QR-кода
            byte[] QModelInit   = new byte[] { 0x1D, 0x28, 0x6B, 4, 0, 0x31, 0x41, (byte)(2+48), (byte)00 };
            //Размер модуля
            byte[] QSizeSet     = new byte[] { 0x1D, 0x28, 0x6B, 3, 0, 0x31, 0x43, moduleSize };
            byte[] QCorrInit    = new byte[] { 0x1D, 0x28, 0x6B, 3, 0, 0x31, 0x45, (byte)(48+errorLevel)  };
            byte[] hAlign       = new byte[] { 0x1B, 0x61, (byte)(48+hAlignment) };

            //Запись данных QR-кода в память принтера. Передаётся длина, данные и команда печати
            byte[] QCodeHead    = new byte[] { 0x1D, 0x28, 0x6B };
            byte[] QCodeHead1    = new byte[] { 0x31, 0x50, 48 };
            byte[] QCodeEnd = new byte[] { 0x1D, 0x28, 0x6B, 3, 0, 0x31, 0x51, 48 };

            using (BinaryWriter bw = new BinaryWriter(ms))
            {
                bw.Write(QModelInit);
                bw.Write(QSizeSet);
                bw.Write(QCorrInit);
                bw.Write(hAlign);
                bw.Write(QCodeHead);
                // The length counts the three bytes of QCodeHead1 plus the data, written by
                // BinaryWriter as two little-endian bytes. The capacity check limits data to 2331
                // bytes, so the value fits Int16.
                bw.Write( (Int16)(3 + src.Length ) );
                bw.Write(QCodeHead1);
                bw.Write(src);
                bw.Write(QCodeEnd);
            }

            // ToArray still works after the writer has disposed the stream, and returns the bytes
            // in write order.
            return ms.ToArray();
        }

    }
}
