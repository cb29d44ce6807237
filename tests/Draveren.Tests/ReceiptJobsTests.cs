/*
 * Runs receipt and cash-document scenarios on a bench of their own. The constructor creates a new
 * DeviceFixture, registers it with two taxation systems and opens a shift; the shared collection
 * fixture only supplies the settings that Dispose puts back. _ecr starts as the fixture's
 * connection and is replaced by Ffd10 with a second connection after the device is switched to FFD
 * 1.0; Dispose closes that extra connection and then the fixture. Results are checked through
 * receipt return values, fiscal document data, printed lines, registers and status flags.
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
    /// <summary>Задания J10, J17, J21, J28 с чеками; каждый тест - на своём стенде, ККТ зарегистрирована (ОСН и УСН доход), смена открыта</summary>
    [Collection("Device")]
    public class ReceiptJobsTests : IDisposable
    {
        /// <summary>
        /// ASCII group separator, which ends a variable-length GS1 field inside a scanned
        /// DataMatrix string.
        /// </summary>
        private const string GS = "\u001d";
        private readonly DeviceFixture _shared;
        private readonly DeviceFixture _device;
        private readonly EcrOperator _cashier = new EcrOperator("Иванов И.И.") { TaxId = "500100732259" };
        /// <summary>
        /// Not readonly because Ffd10 swaps it for a new connection.
        /// </summary>
        private EcrCtrl _ecr;

        public ReceiptJobsTests(DeviceFixture shared)
        {
            _shared = shared;
            _device = new DeviceFixture();
            _ecr = _device.Ecr;
            // With General and Revenue both registered, every receipt must name its taxation
            // system; Receipt_ErrorPaths checks that BeginReceipt without one throws.
            _device.BeginRegistration(_cashier, TaxationType.General | TaxationType.Revenue).Complete();
            _ecr.Shift.Open(_cashier, false);
        }

        public void Dispose()
        {
            // The fixture's own Ecr is disposed by _device.Dispose, so only a connection opened by
            // Ffd10 is closed here.
            if (_ecr != _device.Ecr)
                _ecr.Dispose();
            _device.Dispose();
            // Puts the process-wide EcrConfig setting back to the shared fixture's value after
            // this test's own fixture is gone.
            Properties.Settings.Default.EcrConfig = _shared.Settings;
        }

        private Receipt Begin(ReceiptKind kind)
        {
            // Every receipt in these tests uses General taxation.
            return _ecr.Shift.BeginReceipt(_cashier, kind, TaxationType.General, true);
        }

        /// <summary>Стенд с ФФД 1.0: параметр ККТ и новое подключение</summary>
        private void Ffd10()
        {
            // The version is set through the current connection and then read back through a new
            // one on the same port, which the assert checks reports 1.
            _ecr.Service.SetParameter(CmdExecutor.ParameterCode.FfdVersion, "1");
            _ecr = new EcrCtrl();
            _ecr.Init(_device.Connection);
            Assert.Equal(1u, _ecr.Info.FfdVersion);
        }

        [Fact]
        public void J17_SaleAndReturn()
        {
            int from = _device.Printed;
            Receipt sale = Begin(ReceiptKind.Income);
            // 59.90 × 1.5 = 89.85 is the amount AddEntry returns; the 10% VAT included in it is
            // 89.85 × 10 / 110 = 8.168, rounded to 8.17.
            ReceiptEntry milk = sale.NewItemPriced("4600000000008", "Молоко", CmdExecutor.VatCodeType.Vat10Included, 59.90m, 1.5m);
            milk.PaymentKind = ItemPaymentKind.Payoff;
            milk.Kind = ItemFlags.Excise;
            milk.Measure = "л";
            milk.CodeBytes = new byte[] { 0x45, 0x0D, 1, 2, 3, 4, 5, 6 };
            milk.OriginalOf = "643";
            milk.CustomsId = "10702070/010118/0000001";
            milk.ExciseAmount = 1.5m;
            milk.Transfer = new TransferInfo { Kind = AgentType.Comissioner, Supplier = { Name = "ООО Молоко", TaxId = "7700000001", Phones = "+74950000000" }, Agent = new TransferInfo.AgentInfo() };
            Assert.Equal(89.85m, sale.AddEntry(milk));
            Assert.Equal(8.17m, milk.VatAmount);
            // Unlike NewItemPriced, the amount given here is the entry's total: two loaves still
            // add 45.15.
            ReceiptEntry bread = sale.NewItemCosted(null, "Хлеб", 2, CmdExecutor.VatCodeType.NoVat, 45.15m);
            Assert.Equal(45.15m, sale.AddEntry(bread));
            sale.AddInfo("Заказ", "42");
            sale.Recipient = new RecipientData { Name = "Петров П.П.", TaxId = "500100732259" };
            decimal remainder;
            // The receipt total is 89.85 + 45.15 = 135, so 35 non-cash leaves 100; the 200 in cash
            // then covers it with 100 change, which is the change line checked below.
            sale.AddPayment(CmdExecutor.TenderCode.NonCash1, 35m, out remainder);
            Assert.Equal(100m, remainder);
            sale.AddPayment(CmdExecutor.TenderCode.Cash, 200m, out remainder);
            Assert.Equal(0m, remainder);
            IFiscalRequisite fd = sale.Complete();
            // On the fresh bench this receipt is fiscal document 3, and the return below is 4.
            Assert.Equal(3u, fd.FiscalNumber);
            var qr = (Receipt.QRCodeInfo)fd;
            Assert.Equal(new object[] { 135m, ReceiptKind.Income, (ushort)1 }, new object[] { qr.Total, qr.Operation, qr.Number });
            var printed = _device.WaitPrinted(from, "ФП " + fd.FiscalSignature);
            Assert.Contains(printed, l => l.StartsWith("СДАЧА") && l.EndsWith("=100.00"));

            ArchiveDoc doc;
            // Reads the same document back from the fiscal storage archive and checks that it is
            // stored as a receipt.
            Assert.Equal(FsAnswer.Success, ((IArchive)_ecr.Draveren.FsDirect).GetDocument(3, out doc));
            Assert.Equal(FiscalDocumentTag.Receipt, doc.TlvTag);

            Receipt back = Begin(ReceiptKind.IncomeBack);
            back.AddEntry(back.NewItemPriced(null, "Хлеб", CmdExecutor.VatCodeType.NoVat, 22.50m, 1));
            back.AddPayment(CmdExecutor.TenderCode.Cash, 22.50m);
            fd = back.Complete();
            Assert.Equal(new object[] { 4u, ReceiptKind.IncomeBack, 22.50m }, new object[] { fd.FiscalNumber, ((Receipt.QRCodeInfo)fd).Operation, ((Receipt.QRCodeInfo)fd).Total });
        }

        [Fact]
        public void J17_Ffd10_StornoAndAdjustment()
        {
            Ffd10();
            Receipt r = Begin(ReceiptKind.Income);
            r.AddEntry(r.NewItemPriced("4600000000008", "Молоко", CmdExecutor.VatCodeType.Vat18, 50m, 2));
            r.AddEntry(r.NewItemPriced(null, "Хлеб", CmdExecutor.VatCodeType.Vat10, 30m, 1));
            // Storno cancels the last entry, the 30.00 bread, leaving 50 × 2 = 100; the -10
            // adjustment brings the total to 90, the amount paid.
            ReceiptEntry storno = r.Storno();
            Assert.Equal(new object[] { EntryDisposition.Storno, 30m }, new object[] { storno.Disposition, storno.Cost });
            r.AddAdjustment("Скидка", -10m);
            r.AddPayment(CmdExecutor.TenderCode.Cash, 90m);
            IFiscalRequisite fd = r.Complete();
            Assert.Equal(90m, ((Receipt.QRCodeInfo)fd).Total);
        }

        [Fact]
        public void J28_ScannedDataMatrix_GetsMarkingCode()
        {
            Receipt r = Begin(ReceiptKind.Income);
            // After the "]d2" symbology prefix come GS1 elements: AI 01 with the 14-digit GTIN, AI
            // 21 with the serial ended by GS, then AI 91 and 92.
            ReceiptEntry item = r.NewItemPriced("]d2" + "01" + "04600000000017" + "21" + "ABC123xyz" + GS + "91" + "EE06" + GS + "92" + "c2lnbmF0dXJl",
                "Сигареты", CmdExecutor.VatCodeType.Vat18Included, 120m, 1);
            // The scanned string is not kept as the item id; it only yields the GTIN and the code
            // bytes.
            Assert.Null(item.Id);
            Assert.Equal(4600000000017UL, item.MerchCode.GTIN);
            // The expected code ends with the AI 21 serial in ASCII; nothing from AI 91 or 92 is
            // included.
            Assert.Equal(new byte[] { 0x44, 0x4D, 4, 47, 5, 93, 176, 17 }.Concat(System.Text.Encoding.ASCII.GetBytes("ABC123xyz")), item.CodeBytes);
            r.AddEntry(item);
            r.AddPayment(CmdExecutor.TenderCode.NonCash1, 120m);
            r.Complete();
        }

        [Fact]
        public void J21_RegistersAndCounters_ChangeAfterSale()
        {
            // Reads the values before the sale so the assertions compare differences, not absolute
            // values.
            decimal cash = _ecr.Info.GetRegister(0), sales = _ecr.Info.GetRegister(3), vat = _ecr.Info.GetRegister(13);
            ushort receipts = _ecr.Info.GetCounter(3);
            Receipt r = Begin(ReceiptKind.Income);
            r.AddEntry(r.NewItemPriced(null, "Сахар", CmdExecutor.VatCodeType.Vat18Included, 118m, 1));
            r.AddPayment(CmdExecutor.TenderCode.Cash, 200m);
            r.Complete();
            // Register 0 grows by 118, not by the 200 handed over, since the other 82 is change.
            Assert.Equal(new[] { cash + 118m, sales + 118m, vat + 19.67m }, new[] { _ecr.Info.GetRegister(0), _ecr.Info.GetRegister(3), _ecr.Info.GetRegister(13) });
            Assert.Equal(receipts + 1, _ecr.Info.GetCounter(3));
        }

        [Fact]
        public void J10_CashInOut()
        {
            decimal cash = _ecr.Info.GetRegister(0);
            NonFiscalBase doc = _ecr.Shift.BeginNonFiscal(CmdExecutor.NFDocType.Income);
            doc.AddTender(new Tender { Code = CmdExecutor.TenderCode.Cash, Amount = 500m });
            // Cash in 500, then cash out 200, so register 0 ends 300 higher.
            doc.Complete(CmdExecutor.DocEndMode.Default);
            doc = _ecr.Shift.BeginNonFiscal(CmdExecutor.NFDocType.Outcome);
            doc.AddTender(new Tender { Code = CmdExecutor.TenderCode.Cash, Amount = 200m });
            doc.Complete(CmdExecutor.DocEndMode.Default);
            Assert.Equal(cash + 300m, _ecr.Info.GetRegister(0));
        }

        [Fact]
        public void Receipt_ErrorPaths()
        {
            Receipt r = Begin(ReceiptKind.Income);
            // A zero quantity is rejected when the entry is built, before anything reaches the
            // receipt.
            Assert.Throws<EcrException>(() => r.NewItemPriced(null, "Хлеб", CmdExecutor.VatCodeType.NoVat, 10m, 0));
            // Payment before any entry fails with a different exception type, RetCodeException.
            Assert.Throws<RetCodeException>(() => r.AddPayment(CmdExecutor.TenderCode.Cash, 10m));
            r.AddEntry(r.NewItemPriced(null, "Хлеб", CmdExecutor.VatCodeType.NoVat, 10m, 1));
            Assert.Throws<EcrException>(() => r.AddPayment(CmdExecutor.TenderCode.Cash, -1m));
            // The same Storno that works after Ffd10 in J17_Ffd10_StornoAndAdjustment is refused
            // on the default FFD 2 bench.
            Assert.Equal("Операция не поддерживается для версии ФФД 2", Assert.Throws<EcrException>(() => r.Storno()).Message);
            r.AddPayment(CmdExecutor.TenderCode.Cash, 5m);
            // Only 5 of the 10 is paid, so completion fails; the receipt stays open, and the
            // second 5 completes it.
            Assert.Throws<RetCodeException>(() => r.Complete());
            r.AddPayment(CmdExecutor.TenderCode.Cash, 5m);
            r.Complete();
            // After Complete, the receipt object refuses further entries.
            Assert.Equal(EcrException.ReceiptAlreadyFinished.Message,
                Assert.Throws<EcrException>(() => r.AddEntry(r.NewItemPriced(null, "Хлеб", CmdExecutor.VatCodeType.NoVat, 10m, 1))).Message);

            var ex = Assert.Throws<EcrException>(() => _ecr.Shift.BeginReceipt(_cashier, ReceiptKind.Income));
            Assert.StartsWith("При регистрации ККТ указано несколько СНО", ex.Message);
        }

        [Fact]
        public void Abort_LeavesNoOpenDocument()
        {
            Receipt r = Begin(ReceiptKind.Income);
            r.AddEntry(r.NewItemPriced(null, "Хлеб", CmdExecutor.VatCodeType.NoVat, 10m, 1));
            // DocOpened is masked out so that other status bits don't affect the check.
            Assert.Equal(GeneralStatus.DocOpened, _ecr.Info.Status & GeneralStatus.DocOpened);
            r.Abort();
            Assert.Equal(GeneralStatus.Ok, _ecr.Info.Status & GeneralStatus.DocOpened);
            // After Abort, the fiscal storage reports no current document either.
            Assert.Equal(DocumentType.NoDocument, _ecr.Info.FsStatus.CurrentDocType);
        }
    }
}
