/*
 * Base document contract: tenders and free text are added, and Close, given a cut byte, returns
 * the fiscal requisite.
 */
using System;
using Fs.Native;
using System.Runtime.InteropServices;

namespace Draveren
{
    [ComVisible(true)]
    public interface INonfiscalDocOA
    {
        void AddTender (Native.CmdExecutor.TenderCode Code, [MarshalAs(UnmanagedType.Currency)] Decimal Amount);
        void PrintText(string TextToPrint);
        IFiscalRequisite Close(Byte cut);
    }
}
