using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Draveren
{
    /// <summary>
    /// Класс вспомогательных функций для подготовки данных для загрузки рисунков в ОЗУ принтера
    /// </summary>
    internal class PictureUtilite
    {
        private ILogWriter _log;
        public PictureUtilite(ILogWriter log)
        {
            _log = log;
        }

        private void Trace(string text)
        {
            if (_log != null)
                _log.Trace(text, EcrCtrlConfig.LogLevel.general);
        }

        private void Trace(Exception ex)
        {
            if (_log != null)
                _log.Trace(ex);
        }

        /// <summary>
        /// Метод упаковки (и при необходимости - трансформации) блоков массива в рисунок для печати печати
        /// </summary>
        /// <param name="filePaths">Массив с полными имеменами файлов</param>
        /// <param name="maxPrtWidth">Максимальная ширина печати</param>
        /// <returns>Скомпонованный массив с данными для печати</returns>
        internal byte[] BuildPicturesData(string[] filePaths, int maxPrtWidth)
        {
            // Counts the picture bytes written so far, to check them against the printer memory
            // limit below.
            int loadedLength = 0; // Костылина для геморройного протокола
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            // Header: request code, then the picture count at offset 2, capped at 8 and rewritten
            // at the end.
            bw.Write((Int16)1); // На данный момент ReqCode всегда равен 1!!!!!
            bw.Write((Int16)Math.Min(filePaths.Length, 8));
            int cnt = 0;
            foreach (string filePath in filePaths)
            {
                byte[] arrToPrinter;
                int pictureWidth;
                try
                {
                    if (string.Equals(Path.GetExtension(filePath), ".pim", StringComparison.OrdinalIgnoreCase))
                        arrToPrinter = PrepPim(filePath, out pictureWidth);
                    else
                        arrToPrinter = PrepImage(filePath, maxPrtWidth, out pictureWidth);
                    // The count rises only after a picture is prepared, so a ninth valid file is
                    // read and then dropped.
                    if (++cnt > 8)
                    {
                        Trace(string.Format("Количество картинок [{0}] превышает допустимое [{1}]", filePaths.Length, 8));
                        break;
                    }
                }
                catch (Exception ex)
                {
                    Trace(ex);
                    Trace("Картинка [" + filePath + "] не загружена. Используется заменитель");
                    // A failed file still uses up a slot and is replaced by an 8x8 filler with
                    // every bit set.
                    if (++cnt > 8)
                        break;
                    byte dum = 255;
                    arrToPrinter = new byte[] { dum, dum, dum, dum, dum, dum, dum, dum };
                    pictureWidth = 8;
                }
                // Контроль переполнения памяти принтера
                int delta = loadedLength - 392832;
                if (delta < 0 && -delta < arrToPrinter.Length)
                {
                    Trace(string.Format("Картинка [{0}] размером [{1} байт] не поместится в остаток памяти принтера {2}. Пропускаем", filePath, arrToPrinter.Length, -delta));
                    cnt--;
                    continue;
                }
                bw.Write((Int16)pictureWidth);
                // The height field is bands times 8, since each byte of a column covers 8 rows: 48
                // bytes at width 16 give 3 bands, so 24 rows.
                bw.Write((Int16)(arrToPrinter.Length / pictureWidth * 8));
                bw.Write(arrToPrinter);
                loadedLength += arrToPrinter.Length;
            }
            // Rewrite the count with the pictures actually written; after the break cnt is 9, so
            // Min brings it back to 8.
            bw.Seek(2, SeekOrigin.Begin);
            bw.Write((Int16)Math.Min(cnt, 8)); // пропущенные картинки не записаны
            return ms.ToArray();
        }

        /// <summary>
        /// Подготовка картинки для печати с использованием класса System.Drawing.Image
        /// </summary>
        /// <param name="filePath">Путь к файлу для обработки</param>
        /// <param name="maxPrtWidth">Максимально возможный размер области печати</param>
        /// <param name="prtWidth">Out-параметр, ширина картинки для печати</param>
        /// <returns></returns>
        private byte[] PrepImage(string filePath, int maxPrtWidth, out int prtWidth)
        {
            byte[] modBitmap; // Будующий массив с модифицированным изображением
            int bmpWidth;
            int bmpStride;
            using (Image image = Image.FromFile(filePath))
            using (Bitmap bmp = new Bitmap(Math.Min(image.Width, maxPrtWidth), Math.Min(image.Height, 2304), PixelFormat.Format24bppRgb))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
                g.DrawImage(image, rect, 0, 0, rect.Width, rect.Height, GraphicsUnit.Pixel);
                BitmapData rgbData = bmp.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                // The stride may include row padding, so the whole locked buffer is copied.
                byte[] bufRGB = new byte[rgbData.Stride * bmp.Height];
                Marshal.Copy(rgbData.Scan0, bufRGB, 0, bufRGB.Length);
                bmp.UnlockBits(rgbData);
                Bitmap bmpBWbuf = new Bitmap(bmp.Width, bmp.Height, PixelFormat.Format8bppIndexed);
                ColorPalette bmpPalette = bmpBWbuf.Palette;
                // A gray palette makes each 8bpp index equal to its brightness.
                for (int i = 0; i <= 255; i++) bmpPalette.Entries[i] = Color.FromArgb(i, i, i);
                bmpBWbuf.Palette = bmpPalette;
                BitmapData bwData = bmpBWbuf.LockBits(rect, ImageLockMode.WriteOnly, bmpBWbuf.PixelFormat);
                byte[] bufBW = new byte[bwData.Stride * bmpBWbuf.Height];
                for (int y = 0; y < bmpBWbuf.Height; y++)
                {
                    for (int x = 0; x < bmpBWbuf.Width; x++)
                    {
                        // 24bpp pixels are stored blue, green, red, hence weights 0.11, 0.59 and
                        // 0.30. The sum never exceeds 255.
                        bufBW[y * bwData.Stride + x] =
                            (byte)(bufRGB[y * rgbData.Stride + 3 * x] * 0.11 + bufRGB[y * rgbData.Stride + 3 * x + 1] * 0.59 +
                                   bufRGB[y * rgbData.Stride + 3 * x + 2] * 0.30);
                    }
                }
                Marshal.Copy(bufBW, 0, bwData.Scan0, bufBW.Length);
                bmpBWbuf.UnlockBits(bwData);
                // The 8bpp data is read back with its padded stride, which is passed on so
                // PrepPrtData can skip the padding.
                BitmapData modData = bmpBWbuf.LockBits(new Rectangle(0, 0, bmpBWbuf.Width, bmpBWbuf.Height), ImageLockMode.ReadWrite, bmpBWbuf.PixelFormat);
                int len = modData.Stride * modData.Height;
                modBitmap = new byte[len];
                Marshal.Copy(modData.Scan0, modBitmap, 0, len);
                bmpWidth = modData.Width;
                bmpStride = modData.Stride;
                bmpBWbuf.UnlockBits(modData);
                bmpBWbuf.Dispose();
           }
            return PrepPrtData(modBitmap, bmpStride, bmpWidth, out prtWidth); 
        }

        /// <summary>
        /// Подготовка картинки для печати из предобработанного и запакованного файла
        /// Формат файла: Int32 Width, Int32 Height, &lt;байты модифицированного Bitmap'а&gt;
        /// </summary>
        /// <param name="filePath">Путь к файлу для обработки</param>
        /// <param name="prtWidth">Out-параметр, ширина картинки для печати</param>
        /// <returns></returns>
        private byte[] PrepPim(string filePath, out int prtWidth)
        {
            using (FileStream fs = File.OpenRead(filePath))
            using (BinaryReader br = new BinaryReader(fs))
            {
                int bmpWidth = br.ReadInt32();
                int bmpHeight = br.ReadInt32();
                // Rows in a .pim file are unpadded, so the stride equals the width. A short file
                // yields fewer bytes.
                byte[] modBitmap = br.ReadBytes(bmpWidth * bmpHeight);
                for (int i = 0; i < modBitmap.Length; i++)
                    modBitmap[i] = (byte)(modBitmap[i] == 0 ? 255 : 0);
                return PrepPrtData(modBitmap, bmpWidth, bmpWidth, out prtWidth);
            }
        }

        /// <summary>
        /// Подготовка данных картинки для загрузки в ОЗУ принтера (формат Эпсон)
        /// </summary>
        /// <param name="bmpBuffer">Буфер с Bitmap'ом для конвертирования</param>
        /// <param name="bmpStride">Количество байт на строку растра изображения в буфере с учетом выравнивания</param>
        /// <param name="bmpWidth">Количество байт на строку изображения в буфере без учета выравнивания</param>
        /// <param name="prtWidth">Out-параметр, содержит ширину картинки для печати</param>
        /// <returns></returns>
        private static byte[] PrepPrtData(byte[] bmpBuffer, int bmpStride, int bmpWidth, out int prtWidth)
        {
            // Round the width up to a multiple of 8, e.g. 203 becomes 208.
            prtWidth = bmpWidth + (bmpWidth % 8 == 0 ? 0 : 8 - (bmpWidth % 8));
            int prtHeight = bmpBuffer.Length / bmpStride;
            // Rows are grouped into bands of 8, rounding up: 20 rows give 3 bands.
            int prtHeightBand = prtHeight / 8 + (prtHeight % 8 == 0 ? 0 : 1);
            byte[] prtBitmap = new byte[prtWidth * prtHeightBand];
            // Переход к послойному горизонтальному развертыванию
            int p = 0; 
            for (int i = 0; i < prtHeightBand; i++)    // Номер слоя (ряда)
            {
                // The top row of a band sets the high bit.
                byte d = (byte)(1 << 7);
                for (int j = 0; j < 8; j++)      // Номер субстроки в ряду
                {
                    // p runs through the buffer continuously, padding included; rows missing from
                    // the last band leave their bits zero.
                    for (int k = 0; k < bmpStride && p < bmpBuffer.Length; k++, p++)  // Номер позиции в субстроке
                    {
                        // Only dark pixels set a bit, and padding columns past bmpWidth are
                        // ignored.
                        if (k < bmpWidth && bmpBuffer[p] < 128) prtBitmap[i * prtWidth + k] |= d;
                    }
                    d >>= 1;
                }
            }
            // Завершение конвертации в формат принтера:
            MemoryStream ms = new MemoryStream();
            // The output is ordered by column: for each column, its band bytes from top to bottom.
            for (int i = 0; i < prtWidth; i++)
                for (int j = 0; j < prtHeightBand; j++)
                    ms.WriteByte(prtBitmap[j * prtWidth + i]);
            return ms.ToArray();
        }   
    }
}
