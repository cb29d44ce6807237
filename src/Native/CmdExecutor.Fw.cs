namespace Draveren.Native
{
    public partial class CmdExecutor
    {
        /// <summary>Размер части образа ПО в одной команде FwUpload (и части данных картинок в LoadLogo)</summary>
        internal const int FwChunkSize = 4096;

        /// <summary>Часть образа ПО: count байт image с позиции offset</summary>
        public void CmdFwUpload(byte index, int fwType, int fwBuild, byte[] image, int offset, int count)
        {
            Run(EcrCommand.FwUpload, w =>
            {
                w.Write(index);
                w.Write((ushort)fwType);
                w.Write((ushort)fwBuild);
                w.Write((uint)image.Length);
                w.Write((uint)offset);
                w.Write((ushort)count);
                w.Write(image, offset, count);
            });
        }

        /// <summary>Перезапуск ККТ</summary>
        public void CmdReset()
        {
            Run(EcrCommand.Reset);
        }
    }
}
