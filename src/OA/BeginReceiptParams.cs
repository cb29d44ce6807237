/*
 * Optional receipt requisites: customer and sender addresses plus a taxation type, which defaults
 * to general taxation when not set.
 */
using Fs.Native;
using System.Runtime.InteropServices;

namespace Draveren.OA
{
    [ComVisible(true), ComDefaultInterface(typeof(IBeginReceiptParams))]
    public class BeginReceiptParams:IBeginReceiptParams
    {
        public string CustomerAddress { get; set; }
        public string SenderAddress { get; set; }

        public TaxationType Taxation { get; set; } = TaxationType.General;        
    }
}
