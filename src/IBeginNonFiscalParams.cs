/*
 * Holds the two values that BeginNonfiscal's optional requisites describe: an NFDocType and a
 * title.
 */
using System;
using System.Runtime.InteropServices;

namespace Draveren
{
    [ComVisible(true)]
    public interface IBeginNonFiscalParams
    {
        Native.CmdExecutor.NFDocType DocType { get; set; }
        String Title { get; set; }
    }
}
