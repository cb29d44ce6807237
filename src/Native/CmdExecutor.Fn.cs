/*
 * Reads the registration data. The reply holds a length-prefixed block, parsed into the archive
 * registration record, then a mode byte, a second length-prefixed block kept as raw bytes, and
 * three strings: owner name, tax id and address.
 */
using System.IO;
using Fs.Native;

namespace Draveren.Native
{
    public partial class CmdExecutor
    {
        /// <summary>Регистрационные данные зарегистрированной ККТ</summary>
        public Draveren.Ecr.RegInfo CmdGetRegInfo()
        {
            var r = Run(EcrCommand.GetRegInfo);
            var ri = new RegInfo { ArchiveReg = new Fs.Native.RegInfo() };
            // The block is parsed from its own memory stream, so the outer reader moves past
            // exactly that many bytes however much DataReader consumes.
            new DataReader(new MemoryStream(r.ReadBytes(r.ReadUInt16()))).ReadTo(ri.ArchiveReg, null);
            ri.ArchiveReg.Data.TaxId = ri.ArchiveReg.Data.TaxId.Trim();
            ri.ArchiveReg.Data.RegId = ri.ArchiveReg.Data.RegId.Trim();
            ri.ModeExt = (RegModeExType)r.ReadByte();
            ri.HData = new HexData { bytes = r.ReadBytes(r.ReadUInt16()) };
            ri.OwnerName = ReadStr(r);
            ri.OfdTaxId = ReadStr(r);
            ri.Address = ReadStr(r);
            return new Draveren.Ecr.RegInfo(ri);
        }
    }
}
