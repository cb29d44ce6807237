/*
 * COM-visible inputs for IEcrCtrlOA.BeginCorr. They combine a ReceiptKind sign and a
 * CorrectionKind with a date and text details.
 */
using Draveren.Model;
using System;
using System.Runtime.InteropServices;

namespace Draveren
{
    [ComVisible(true)]
    public interface IBeginCorrParams
    {
        ReceiptKind Sign { get; set; }
        CorrectionKind Kind { get; set; }
        DateTime DT { get; set; }
        string Description { get; set; }
        string RequestNumber { get; set; }
    }
}
