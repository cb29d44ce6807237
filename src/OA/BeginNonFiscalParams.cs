/*
 * Optional settings for a non-fiscal document; unless set, the document type defaults to a report
 * with a preset title.
 */
using Draveren.Native;
using System.Runtime.InteropServices;

namespace Draveren.OA
{
    [ComVisible(true),ComDefaultInterface(typeof(IBeginNonFiscalParams))]
    public class BeginNonFiscalParams:IBeginNonFiscalParams
    {
        public CmdExecutor.NFDocType DocType { get; set; } = CmdExecutor.NFDocType.Report;
        public string Title { get; set; } = "Отчет";

    }
}
