/*
 * Exercises the OLE Automation wrapper OA.Ecr, with each test on a fresh device fixture. Connect
 * optionally registers the device with general taxation, sets the format version and then opens
 * the automation client, which Dispose releases. Tests drive operator setup, shifts, sales,
 * returns, storno and adjustments, correction receipts and service printing through that client.
 * Results are checked through returned requisites, printed lines, the storage archive and the
 * fixture's data log. The error cases check that invalid input throws before any print command is
 * logged.
 */
using System;
using System.Linq;
using Draveren.Ecr;
using Draveren.Model;
using Draveren.Native;
using Fs.Native;
using Xunit;

namespace Draveren.Tests
{
    /// <summary>Задания J15-J21 через OLE Automation (Draveren.OA.Ecr), не покрытые другими тестами; каждый тест - на своём стенде</summary>
    [Collection("Device")]
    public class OaTests : IDisposable
    {
        private readonly DeviceFixture _shared;
        private readonly DeviceFixture _device;
        /// <summary>
        /// Kept as a field so Dispose can release the client even when a test fails midway; it
        /// stays null if a test never connects.
        /// </summary>
        private OA.Ecr _oa;

        public OaTests(DeviceFixture shared)
        {
            _shared = shared;
            _device = new DeviceFixture();
        }

        public void Dispose()
        {
            // The client is released before the fixture it is connected to.
            _oa?.Dispose();
            _device.Dispose();
            Properties.Settings.Default.EcrConfig = _shared.Settings;
        }

        /// <summary>Стенд, зарегистрированный с ОСН (если register), с версией ФФД ffd; OA.Ecr, подключённый к экземпляру "default"</summary>
        private OA.Ecr Connect(string ffd = "2", bool register = true)
        {
            // Registration, when asked for, runs before the format version is changed, and the
            // client is created only after both steps.
            if (register)
            {
                var reg = _device.BeginRegistration(new EcrOperator("Иванов И.И."), TaxationType.General);
                reg.OfdName = "ООО ОФД";
                reg.Complete();
            }
            _device.Ecr.Service.SetParameter(CmdExecutor.ParameterCode.FfdVersion, ffd);
            _oa = new OA.Ecr();
            _oa.Connect();
            return _oa;
        }

        private string[] DataLog()
        {
            // Log lines of the "default" instance; tests look in it for commands sent to the
            // printer and data sent to the storage.
            return DeviceFixture.LogLines(_device.LogRoot, "Data-default");
        }

        [Fact]
        public void J15_J16_OperatorShiftAbort_J20_FSReportCodeImageEx_J21()
        {
            // With this setting the printed cashier line puts the position before the name, as
            // checked below.
            _device.Settings.AddPositionToCashierName = true;
            var ecr = Connect();
            // The operator string holds name, tax id and position separated by tabs.
            ecr.Operator = "Петрова\t500100732259\tкассир";
            int from = _device.Printed;
            ecr.OpenShift();
            var printed = _device.WaitPrinted(from, "Смена № 1").Select(l => l.Trim()).ToList();
            Assert.Contains("[1021] кассир:[кассир Петрова]", printed);
            Assert.Contains("[1203] ИНН кассира:[500100732259]", printed);

            IShiftInfoOA shift = ecr.Info.ShiftInfo;
            // Shift 1 is opened as document 2, right after registration.
            Assert.Equal(new object[] { true, (ushort)1, 2u }, new object[] { shift.Opened, shift.Number, shift.LastDocNum });
            IRegInfoOA reg = ecr.Info.RegInfo;
            Assert.Equal(new[] { "г. Москва, ул. Ленина, 1", "7704358518", "ООО ОФД" }, new[] { reg.RegAddress, reg.OfdTaxId, reg.OfdName });
            Assert.Equal(ecr.Info.FsInfo.LastDocTime, reg.RegDT);

            var sale = ecr.BeginSale();
            sale.AddEntry(sale.NewItemPriced(null, "Хлеб", CmdExecutor.VatCodeType.NoVat, 10m, 1));
            // Adding an entry opens a document; aborting it leaves only the shift-open flag among
            // the two bits masked.
            Assert.Equal(GeneralStatus.DocOpened, ecr.Status & GeneralStatus.DocOpened);
            ecr.AbortOpenedDoc();
            Assert.Equal(GeneralStatus.ShiftOpened, ecr.Status & (GeneralStatus.ShiftOpened | GeneralStatus.DocOpened));

            from = _device.Printed;
            ecr.Service.FSReport();
            // Width, height and text-position parameters go out with the barcode; the log check
            // below looks for a fixed command sequence in the PrintBarcode line.
            ecr.Service.PrintCodeImageEx("4601234", "ean8", new OA.CodeImageParams { Width = 2, Height = 10, HRPosition = 2 });
            printed = _device.WaitPrinted(from, "[ШТРИХКОД EAN8: 4601234]");
            Assert.Contains(printed, l => l.Contains("Отчёт о текущем состоянии расчетов"));
            Assert.Contains(DataLog(), l => l.Contains("-> PrintBarcode:") && l.Contains("1D 48 02 1D 77 02 1D 68 50"));
        }

        [Fact]
        public void J17_SaleAndReturn()
        {
            var ecr = Connect();
            ecr.OpenShift();
            int from = _device.Printed;
            var sale = ecr.BeginSale(new OA.BeginReceiptParams { CustomerAddress = "client@example.org" });
            var payment = sale.NewItemPriced(null, "Оплата услуг", CmdExecutor.VatCodeType.NoVat, 100m, 1);
            // Extended item properties are reached by casting the item from NewItemPriced to
            // IFiscalDocItemExOA.
            var ex = (IFiscalDocItemExOA)payment;
            ex.Payment = ItemPaymentKind.Payoff;
            ex.Kind = ItemFlags.Service;
            ex.Measure = "усл";
            ex.Transfer.Agent.Kind = AgentType.BankSub;
            ex.Transfer.Agent.Operation = "Перевод";
            ex.Transfer.Agent.OperatorName = "АО Банк";
            ex.Transfer.Agent.OperatorTaxId = "7700000009";
            ex.Transfer.Agent.OperatorAddress = "г. Москва";
            ex.Transfer.Supplier.Name = "ООО Связь";
            ex.Transfer.Supplier.TaxId = "7700000001";
            sale.AddEntry(payment);
            // The last argument is the line cost, not the unit price: 2 items at a cost of 45.50
            // plus 100 gives the 145.50 total checked below.
            sale.AddEntry(sale.NewItemCosted("4600000000008", "Хлеб", 2, CmdExecutor.VatCodeType.Vat10, 45.50m));
            sale.AddInfo("Заказ", "42");
            sale.Customer.Name = "Петров П.П.";
            sale.Customer.TaxId = "500100732259";
            decimal total;
            sale.GetTotal(out total);
            Assert.Equal(145.50m, total);
            // Non-cash 45.50 plus cash 100 equals the total exactly, so no change is due.
            sale.AddTender(CmdExecutor.TenderCode.NonCash1, 45.50m);
            sale.AddTender(CmdExecutor.TenderCode.Cash, 100m);
            IFiscalRequisite fd = sale.Close(0);
            // The sale is document 3, after registration and shift opening.
            Assert.Equal(3u, fd.FiscalNumber);
            Assert.Contains(_device.WaitPrinted(from, "ФП " + fd.FiscalSignature), l => l.StartsWith("ИТОГ") && l.EndsWith("=145.50"));
            // ИНН оператора перевода (1016) банковского платёжного субагента - в TLV позиции, переданном в ФН
            Assert.Contains(DataLog(), l => l.StartsWith("Data = ") && l.Contains("F8 03 0C 00 37 37 30 30 30 30 30 30 30 39 20 20"));

            // The return closes as document 4, and its QR info carries IncomeBack and 45.50. The
            // shift's document counter then counts the two receipts.
            var back = ecr.BeginReturn();
            back.AddEntry(back.NewItemPriced(null, "Хлеб", CmdExecutor.VatCodeType.Vat10, 45.50m, 1));
            back.AddTender(CmdExecutor.TenderCode.Cash, 45.50m);
            var qr = (Receipt.QRCodeInfo)back.Close(0);
            Assert.Equal(new object[] { 4u, ReceiptKind.IncomeBack, 45.50m }, new object[] { qr.FiscalNumber, qr.Operation, qr.Total });
            Assert.Equal(2, ecr.Info.ShiftInfo.DocCounter);
        }

        [Fact]
        public void J17_Ffd10_StornoAdjustmentCorrection()
        {
            // At format version 1 the item comes back as a plain OA.DocItem.
            var ecr = Connect("1");
            ecr.OpenShift();
            int from = _device.Printed;
            var r = ecr.BeginSale();
            var sugar = r.NewItemPriced(null, "Сахар", CmdExecutor.VatCodeType.Vat18, 30m, 2);
            Assert.IsType<OA.DocItem>(sugar);
            sugar.AddAdjustment(-5m, "Скидка на сахар");
            sugar.AddInfo("Сорт", "1");
            r.AddEntry(sugar);
            r.AddEntry(r.NewItemCosted(null, "Соль", 1, CmdExecutor.VatCodeType.Vat10, 20m));
            decimal cost;
            // StornoItem cancels the entry just added, the salt line costing 20.
            r.StornoItem().GetCost(out cost);
            Assert.Equal(20m, cost);
            r.AddAdjustment(-5m, "Скидка");
            r.AddCorrection(0.50m, CmdExecutor.VatCodeType.Vat18, "Округление");
            r.AddTender(CmdExecutor.TenderCode.Cash, 100m);
            // Trace: sugar 2 × 30 = 60, minus 5 is 55; the receipt discount of −5 gives 50, and
            // the +0.50 correction gives 50.50. Cash of 100 leaves 49.50 change.
            var qr = (Receipt.QRCodeInfo)r.Close(0);
            Assert.Equal(50.50m, qr.Total);
            var printed = _device.WaitPrinted(from, "ФП " + qr.FiscalSignature);
            Assert.Contains("СТОРНО Соль", printed);
            Assert.Contains(printed, l => l.StartsWith("СДАЧА") && l.EndsWith("=49.50"));
        }

        [Fact]
        public void J19_Correction()
        {
            var ecr = Connect();
            ecr.OpenShift();
            var corr = ecr.BeginCorr(new OA.BeginCorrParams { Sign = ReceiptKind.Income, Kind = CorrectionKind.Request, DT = DateTime.Today, Description = "Предписание", RequestNumber = "12" });
            // Correction receipts expose no Customer object.
            Assert.Null(corr.Customer);
            // Items with no code and no name are accepted: 2 × 100 priced plus a costed line of 50
            // gives 250.
            corr.AddEntry(corr.NewItemPriced(null, null, CmdExecutor.VatCodeType.Vat18, 100m, 2));
            corr.AddEntry(corr.NewItemCosted(null, null, 1, CmdExecutor.VatCodeType.Vat10, 50m));
            decimal total;
            corr.GetTotal(out total);
            Assert.Equal(250m, total);
            corr.AddTender(CmdExecutor.TenderCode.Cash, 250m);
            int from = _device.Printed;
            IFiscalRequisite fd = corr.Close(0);
            Assert.Equal(3u, fd.FiscalNumber);
            Assert.Contains(_device.WaitPrinted(from, "ФД 3 ФП " + fd.FiscalSignature), l => l.Trim() == "[1031] сумма по чеку наличными:[250]");

            ArchiveDoc doc;
            // The archive stores the total in hundredths, so 250 appears as 25000.
            Assert.Equal(FsAnswer.Success, ((IArchive)_device.Ecr.Draveren.FsDirect).GetDocument(3, out doc));
            Assert.Equal(FiscalDocumentTag.ReceiptCorrection, doc.TlvTag);
            Assert.Equal(25000ul, ((ArcReceipt)doc.Data).Total);
        }

        [Fact]
        public void ErrorPaths()
        {
            // Format version 3 on an unregistered device: null parameters are rejected first, then
            // any parameters are rejected as unsupported.
            var ecr = Connect("3", false);
            Assert.Throws<ArgumentNullException>(() => ecr.BeginCorr(null));
            Assert.Equal("ФФД3 пока не поддерживается для OLE Automation", Assert.Throws<NotSupportedException>(() => ecr.BeginCorr(new OA.BeginCorrParams())).Message);

            // An unsupported barcode type is refused, and nothing reaches the printer log.
            Assert.Throws<ArgumentException>(() => ecr.Service.PrintCodeImage("12345678", "PDF417", 2));
            Assert.DoesNotContain(DataLog(), l => l.Contains("-> PrintBarcode"));
        }
    }
}
