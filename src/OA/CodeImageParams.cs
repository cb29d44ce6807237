/*
 * Barcode print settings; PrintCodeImageEx casts the two byte fields to its position and alignment
 * enums, and skips width for QR.
 */
using System.Runtime.InteropServices;

namespace Draveren.OA
{
    [ComVisible(true), ComDefaultInterface(typeof(ICodeImageParams))]
    public class CodeImageParams : ICodeImageParams
    {
        public byte HRPosition { get; set; }

        public int Height { get; set; } = 20;
        public int Width { get; set; } = 3;

        public byte HorizontalAlignment { get; set; } = 1;
    }
}
