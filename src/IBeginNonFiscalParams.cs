using Draveren.Ecr;
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Draveren
{
    [ComVisible(true)]
    public interface IBeginNonFiscalParams
    {
        Native.CmdExecutor.NFDocType DocType { get; set; }
        String Title { get; set; }
    }
}
