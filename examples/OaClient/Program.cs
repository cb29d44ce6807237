// An example of an automation client: uses the OLE Automation API of the driver (class Draveren.OA.Ecr,
// ProgId Draveren.EcrCtrlOA, interface IEcrCtrlOA) the way a script does. Connects to the instance "default"
// of Draveren.config.xml, opens a shift if none is open, sells two items (taxation ОСН) paid in cash, closes the receipt
// and prints its fiscal number and the status of the register.
using System;
using System.Text;
using Draveren.Native;
using Fs.Native;

namespace Draveren.Examples
{
    static class Program
    {
        static void Main()
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            var ecr = new OA.Ecr();
            ecr.Connect();
            try
            {
                ecr.Operator = "Иванова А.А.";
                if ((ecr.Status & Ecr.GeneralStatus.ShiftOpened) == 0)
                    ecr.OpenShift();

                var sale = ecr.BeginSale(new OA.BeginReceiptParams { Taxation = TaxationType.General });
                sale.AddEntry(sale.NewItemPriced("", "Хлеб", CmdExecutor.VatCodeType.Vat10, 45.50m, 2));
                sale.AddEntry(sale.NewItemCosted("", "Молоко", 1, CmdExecutor.VatCodeType.Vat10, 89.90m));
                decimal total;
                sale.GetTotal(out total);
                sale.AddTender(CmdExecutor.TenderCode.Cash, total);
                var fiscal = sale.Close(0);

                Console.WriteLine("Чек на {0}: ФД {1}, ФП {2}", total, fiscal.FiscalNumber, fiscal.FiscalSignature);
                Console.WriteLine("Состояние ККТ: {0}", ecr.Status);
            }
            finally
            {
                ecr.Dispose();
            }
        }
    }
}
