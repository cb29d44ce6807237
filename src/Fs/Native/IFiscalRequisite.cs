using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Xml.Serialization;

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
