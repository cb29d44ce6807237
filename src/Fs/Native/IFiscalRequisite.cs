/*
 * COM-visible read-only view of a document's 16-bit number, fiscal number and fiscal signature.
 */
using System;
using System.Runtime.InteropServices;

namespace Fs.Native
{
    [ComVisible(true)]
    public interface IFiscalRequisite
    {
        UInt16 Number { get; }
        uint FiscalNumber { get; }
        uint FiscalSignature { get; }
    }
}
