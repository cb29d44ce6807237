/*
 * Parses a firmware update package from a byte array in the constructor and exposes header fields,
 * allowed serial numbers and firmware images as read-only properties. A truncated field surfaces
 * as an EcrException, and CheckPassword matches a password against the stored SHA-256 hash.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Draveren.Native
{
    /// <summary>Пакет обновления ПО ККТ (файл *.draveren).
    /// Формат (целые LE, str = длина(2) + текст в UTF-8):
    /// "DRVN", u16 плата (HwType), u16 тип ПО (FwType), u16 сборка ПО (FwBuild), str автор,
    /// u8 флаги (1 = защищён паролем, 2 = требуется перезапуск ККТ), [32 байта SHA-256 пароля в UTF-8, если защищён],
    /// u16 число заводских номеров (0 = любая ККТ), str номера, u8 число образов (ПО, необязательный эталон), образы: u32 длина + байты.</summary>
    public class FwPackage
    {
        private const string Magic = "DRVN";

        /// <summary>
        /// Null unless the package is protected.
        /// </summary>
        private readonly byte[] _passwordHash;

        public FwPackage(byte[] data)
        {
            try
            {
                // Strings are decoded by ReadStr, not BinaryReader.ReadString.
                var r = new BinaryReader(new MemoryStream(data), Encoding.UTF8);
                if (Encoding.ASCII.GetString(r.ReadBytes(Magic.Length)) != Magic)
                    throw new EcrException("Файл не является пакетом обновления ПО ККТ");

                Board = r.ReadUInt16();
                Type = r.ReadUInt16();
                Build = r.ReadUInt16();
                Creator = ReadStr(r);
                byte flags = r.ReadByte();
                Protected = (flags & 1) != 0;
                ResetRequired = (flags & 2) != 0;
                // The hash is present only when flag bit 1 is set; otherwise the serial count
                // follows the flags directly.
                if (Protected)
                    _passwordHash = r.ReadBytes(32);

                Serials = new List<string>();
                // A count of 0 leaves Serials empty.
                for (int i = r.ReadUInt16(); i > 0; i--)
                    Serials.Add(ReadStr(r));

                Firmwares = new List<byte[]>();
                for (int i = r.ReadByte(); i > 0; i--)
                {
                    int len = r.ReadInt32();
                    // A negative length reads 0 bytes and then mismatches, so e.g. -5 is reported
                    // as truncated data, like a short read.
                    byte[] image = r.ReadBytes(Math.Max(len, 0));
                    if (image.Length != len)
                        throw new EndOfStreamException();
                    Firmwares.Add(image);
                }
                FirmwaresCount = Firmwares.Count;
                // Thrown inside the try but not an EndOfStreamException, so it passes through the
                // catch unchanged.
                if (FirmwaresCount == 0)
                    throw new EcrException("Пакет обновления не содержит образа ПО");
            }
            catch (EndOfStreamException ex)
            {
                // End-of-stream errors from BinaryReader and from the explicit length checks all
                // become this message, with the cause kept as the inner exception.
                throw new EcrException("Пакет обновления ПО повреждён: неожиданный конец данных", ex);
            }
        }

        public int Board { get; private set; }
        public int Type { get; private set; }
        public int Build { get; private set; }
        public string Creator { get; private set; }
        public List<byte[]> Firmwares { get; private set; }
        public int FirmwaresCount { get; private set; }
        public List<string> Serials { get; private set; }
        public bool Protected { get; private set; }
        public bool ResetRequired { get; private set; }

        /// <summary>Пароль подходит к пакету (незащищённому - любой)</summary>
        internal bool CheckPassword(string password)
        {
            if (!Protected)
                return true;
            // A protected package never matches a null password.
            if (password == null)
                return false;
            using (var sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(password));
                // Compares the hashes through their Base64 text, which is equal exactly when the
                // bytes are equal.
                return Convert.ToBase64String(hash) == Convert.ToBase64String(_passwordHash);
            }
        }

        private static string ReadStr(BinaryReader r)
        {
            // The length is a u16, so a string holds at most 65535 bytes; a short read throws
            // EndOfStreamException, which the constructor catches.
            int len = r.ReadUInt16();
            byte[] bytes = r.ReadBytes(len);
            if (bytes.Length != len)
                throw new EndOfStreamException();
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
