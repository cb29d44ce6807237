/*
 * Holds a correction's reason: the receipt sign, the correction kind, and the cause's date,
 * description and request number, which BeginCorr copies into the correction.
 */
using Draveren.Model;
using System;
using System.Runtime.InteropServices;

namespace Draveren.OA
{
    [ComVisible(true), ComDefaultInterface(typeof(IBeginCorrParams))]
    public class BeginCorrParams : IBeginCorrParams
    {
        public ReceiptKind Sign { get; set; }
        public CorrectionKind Kind { get; set; }

        public DateTime DT { get; set; }
        public string Description { get; set; }
        public string RequestNumber { get; set; }
    }
}
