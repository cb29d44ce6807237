/*
 * Wraps a receipt entry as a scriptable item: position, cost, adjustments and info are read from
 * or forwarded to the wrapped entry, which Receipt takes back when the item is added.
 */
using Draveren.Native;
using System.ComponentModel;
using M = Draveren.Model;

namespace Draveren.OA
{
    public class DocItem: IFiscalDocItemOA
    {
        /// <summary>
        /// Internal so that Receipt.AddEntry can pass the wrapped entry straight to the receipt.
        /// </summary>
        internal Draveren.Ecr.ReceiptEntry _entry;
        internal DocItem(Draveren.Ecr.ReceiptEntry entry)
        {
            this._entry = entry;
        }        

        public int Position => _entry.Position;

        public void GetCost(out decimal cost)
        {
            cost = _entry.Cost;
        }

        public void AddAdjustment(decimal Amount, string Description)
        {
            // The argument order is swapped here: the entry takes the description first, then the
            // amount.
            _entry.AddAdjustment(Description, Amount);

        }

        public void AddInfo(string name, string value)
        {
            _entry.AddInfo(name, value);
        }

        internal static M.VatCode MapVatCode(CmdExecutor.VatCodeType vatCode)
        {
            switch (vatCode)
            {
                case CmdExecutor.VatCodeType.Vat18:
                    return M.VatCode.Vat18;
                case CmdExecutor.VatCodeType.Vat10:
                    return M.VatCode.Vat10;
                case CmdExecutor.VatCodeType.Vat0:
                    return M.VatCode.Vat0;
                case CmdExecutor.VatCodeType.NoVat:
                    return M.VatCode.NoVat;
                case CmdExecutor.VatCodeType.Vat18Included:
                    return M.VatCode.Vat18Included;
                case CmdExecutor.VatCodeType.Vat10Included:
                    return M.VatCode.Vat10Included;
                // Each of the six listed codes maps to the model code of the same name; any other
                // value throws, and the exception reports it as a byte.
                default:
                    throw new InvalidEnumArgumentException(nameof(vatCode), (byte)vatCode, typeof(CmdExecutor.VatCodeType));
            }
        }
    }
}
