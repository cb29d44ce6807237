/*
 * COM-visible service operations outside documents: FS report, image loading, barcode printing,
 * drawer opening, header and footer printing, and tender and parameter setup.
 */
using System;
using System.Runtime.InteropServices;

namespace Draveren
{
    [ComVisible(true)]
    public interface IEcrServiceOA
    {
        void FSReport();

        void LoadImages(string FilePaths);
        void PrintCodeImage(String value, String symbologyName, Byte size);
        /// <summary>
        /// The Ex form takes an ICodeImageParams in place of the single size byte.
        /// </summary>
        void PrintCodeImageEx (String value, String symbologyName, ICodeImageParams imageParams);

        void OpenDrawer();
        void PrintHeader(Draveren.Native.CmdExecutor.DocEndMode mode);
        void PrintFooter(Draveren.Native.CmdExecutor.DocEndMode mode);

        void SetTender(Byte index, String name, Byte reserved);
        void SetParameter(UInt16 index, String value);
    }
}
