/*
 * Adds to the nonfiscal document contract a Currency total, read through an out parameter, and
 * named info entries.
 */
using System;
using System.Runtime.InteropServices;

namespace Draveren
{
    [ComVisible(true)]
    public interface IFiscalDocOA : INonfiscalDocOA
    {
        void GetTotal([MarshalAs(UnmanagedType.Currency)]out Decimal total);

        void AddInfo(string name, string value);
    }
}
