/*
 * Holds taxation, customer address and sender address, the same values that BeginSale's optional
 * requisites describe.
 */
using Fs.Native;
using System;
using System.Runtime.InteropServices;

namespace Draveren
{
    [ComVisible(true)]
    public interface IBeginReceiptParams
    {
        TaxationType Taxation { get; set; }
        String CustomerAddress { get; set; }
        String SenderAddress { get; set; }
    }
}
