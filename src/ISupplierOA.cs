using Fs;
using Fs.Native;
using Draveren.Ecr;
using Draveren.Model;
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Draveren
{
    [ComVisible(true)]
    public interface ISupplierOA
    {
        String Name { get; set; }
        String TaxId { get; set; }
        String Phones { get; set; }
    }
}
