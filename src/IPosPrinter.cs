/*
 * Printer contract that is opened and closed around printing. Barcode symbology, alignment and
 * size are passed as plain Int32 values.
 */
using System;

namespace Draveren
{
    public interface IPosPrinter
    {
        void Open();
        void Close();
        void PrintHeader();
        void PrintText(System.String text);
        void PrintBarcode(System.String code, Int32 symbolgy, Int32 alignment, Int32 size);
        void PrintFooter();
        string Header { get; set; }
        string Footer { get; set; }
        Int32 CutMode { get; set; }
    }
}
