/*
 * Drives the add-in the way its host application calls it. Methods are looked up by their
 * localized names, their parameter count is compared with the argument array, and they are invoked
 * so that output values land in that array. The constructor initialises the add-in with a
 * do-nothing host and registers the extension. Dispose shuts the add-in down, disposes the fixture
 * if one was created and restores the shared configuration. Tests that need a device use
 * NewDevice, Connect or Register, each building on the previous one. Results are checked through
 * output slots, the last-error text, printed lines and the data log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Draveren.Native;
using Draveren.OneC;
using Xunit;

namespace Draveren.Tests
{
    /// <summary>Задания J1-J14 так, как их вызывает 1С: ILanguageExtender (FindMethod, GetNParams, CallAsFunc); каждый тест - на своём стенде</summary>
    [Collection("Device")]
    public class OneCTests : IDisposable
    {
        /// <summary>
        /// Host callbacks passed to Init; every member does nothing, so events and status text from
        /// the add-in are dropped.
        /// </summary>
        private class Connection : IAsyncEvent, IStatusLine
        {
            public void SetEventBufferDepth(int depth) { }
            public void GetEventBufferDepth(ref int depth) { }
            public void ExternalEvent(string source, string message, string data) { }
            public void CleanBuffer() { }
            public void SetStatusLine(string statusLine) { }
            public void ResetStatusLine() { }
        }

        /// <summary>
        /// Registration parameters in the host's XML form. Register sends them as operation 1, and
        /// J4_J5 reuses them with edits for re-registration and for registering a replacement
        /// storage.
        /// </summary>
        private const string Fiscal = "<Parameters CashierName=\"Иванов И.И.\" CashierVATIN=\"500100732259\" KKTNumber=\"0000000001012345\" OrganizationName=\"ООО Ромашка\""
            + " VATIN=\"7700000000\" AddressSettle=\"г. Москва, ул. Ленина, 1\" PlaceSettle=\"Магазин\" TaxVariant=\"0,1\" SignOfAgent=\"2\" OFDOrganizationName=\"ООО ОФД\" OFDVATIN=\"7700000001\"/>";
        /// <summary>
        /// Cashier block passed to shift, report and cash operations.
        /// </summary>
        private const string Cashier = "<InputParameters CashierName=\"Иванов И.И.\" CashierVATIN=\"500100732259\"/>";

        /// <summary>
        /// Correction package paying 300 in cash and 50 electronically, which the printed 1031 and
        /// 1081 lines must show.
        /// </summary>
        private const string Correction = "<CheckCorrectionPackage><Parameters CashierName=\"Иванов И.И.\" CashierVATIN=\"500100732259\" PaymentType=\"1\" TaxVariant=\"0\"/>"
            + "<Payments Cash=\"300\" ElectronicPayment=\"50\"/></CheckCorrectionPackage>";

        /// <summary>
        /// Receipt package: a marked item at 150 and an agent payment item at 100, totalling 250
        /// and paid 50 in cash and 200 electronically. It also carries a text line and a QR code to
        /// print.
        /// </summary>
        private const string Check = "<CheckPackage><Parameters CashierName=\"Иванов И.И.\" PaymentType=\"1\" TaxVariant=\"0\" CustomerEmail=\"buyer@example.org\"/><Positions>"
            + "<FiscalString Name=\"Сигареты\" Quantity=\"1\" PriceWithDiscount=\"150\" SumWithDiscount=\"150\" Tax=\"20\" SignMethodCalculation=\"4\" SignCalculationObject=\"1\">"
            + "<GoodCodeData StampType=\"5\" GTIN=\"4600439931256\" Stamp=\"JgXJ5.T\"/></FiscalString>"
            + "<FiscalString Name=\"Оплата связи\" Quantity=\"1\" PriceWithDiscount=\"100\" SumWithDiscount=\"100\" Tax=\"none\" SignMethodCalculation=\"4\" SignCalculationObject=\"4\" SignSubjectCalculationAgent=\"2\">"
            + "<AgentData PayingAgentOperation=\"Прием платежа\" PayingAgentPhone=\"+79990000001\"/><PurveyorData PurveyorName=\"ООО Связь\" PurveyorVATIN=\"7700000002\"/></FiscalString>"
            + "<TextString Text=\"Спасибо за покупку\"/><Barcode BarcodeType=\"QR\" Barcode=\"https://example.org/promo\"/></Positions>"
            + "<Payments Cash=\"50\" ElectronicPayment=\"200\"/></CheckPackage>";

        private readonly DeviceFixture _shared;
        /// <summary>
        /// Not readonly and possibly null: only tests that call NewDevice create a fixture.
        /// </summary>
        private DeviceFixture _device;
        private readonly IInitDone _addIn = new OneC.Ecr();
        private readonly ILanguageExtender _ext;

        public OneCTests(DeviceFixture shared)
        {
            _shared = shared;
            // The add-in is initialised with the do-nothing host before the extension is
            // registered; the same object serves both IInitDone and ILanguageExtender.
            _addIn.Init(new Connection());
            _ext = (ILanguageExtender)_addIn;
            string name = null;
            _ext.RegisterExtensionAs(ref name);
        }

        public void Dispose()
        {
            _addIn.Done();
            if (_device != null)
                _device.Dispose();
            Properties.Settings.Default.EcrConfig = _shared.Settings;
        }

        /// <summary>Вызов метода, как его делает 1С; возвращает значение, в args - выходные параметры</summary>
        private object Call(string method, object[] args)
        {
            // FindMethod fills num and GetNParams fills count. The equality check fails the test
            // before the call whenever the argument array does not match the method's declared
            // parameter count.
            int num = -1, count = 0;
            object ret = null;
            _ext.FindMethod(method, ref num);
            _ext.GetNParams(num, ref count);
            Assert.Equal(count, args.Length);
            _ext.CallAsFunc(num, ref ret, ref args);
            return ret;
        }

        /// <summary>Успешный вызов; возвращает параметры с выходными значениями</summary>
        private object[] Ok(string method, params object[] args)
        {
            // The method must return true; the failure message carries the add-in's last error
            // text, fetched with a second call.
            Assert.True((bool)Call(method, args), method + ": " + Error());
            return args;
        }

        private string Error()
        {
            // The error method has a single output parameter that holds the text.
            var args = new object[1];
            Call("ПолучитьОшибку", args);
            return (string)args[0];
        }

        /// <summary>Свой стенд в строке подключения</summary>
        private void NewDevice()
        {
            _device = new DeviceFixture();
            // Points the add-in at the new fixture through its ConnectionString parameter.
            Ok("УстановитьПараметр", "ConnectionString", _device.Connection);
        }

        /// <summary>Свой стенд, Подключить к нему; возвращает ИДУстройства</summary>
        private string Connect()
        {
            NewDevice();
            // Connecting writes the device identifier into the single output slot.
            return (string)Ok("Подключить", new object[1])[0];
        }

        private string Register()
        {
            string id = Connect();
            // Operation 1 registers the device with the Fiscal parameters.
            Ok("ОперацияФН", id, 1, Fiscal);
            return id;
        }

        [Fact]
        public void J1_IdentityAndSettings()
        {
            // The reported version must equal the file version of the assembly containing EcrCtrl.
            Assert.Equal(FileVersionInfo.GetVersionInfo(typeof(EcrCtrl).Assembly.Location).FileVersion, Call("ПолучитьНомерВерсии", new object[0]));
            // The description fills seven output slots; only slots 0, 2 and 3 are checked.
            object[] d = Ok("ПолучитьОписание", new object[7]);
            Assert.Equal(new object[] { "Draveren", "ККТ", 2005 }, new[] { d[0], d[2], d[3] });
            Assert.Contains("Name=\"ConnectionString\"", (string)Ok("ПолучитьПараметры", new object[1])[0]);
            // Setting a parameter only stores it, so an unrelated address is accepted and leaves
            // no error.
            Ok("УстановитьПараметр", "ConnectionString", "udp://127.0.0.1:1");
            Assert.Equal("Нет ошибок", Error());
            var actions = new object[1];
            // With no extra actions the call returns false and outputs an empty Actions element.
            Assert.False((bool)Call("ПолучитьДополнительныеДействия", actions));
            Assert.Equal("<Actions/>", actions[0]);
            Assert.True(File.Exists(Path.Combine(Utils.LocalAppDataFolder, "Draveren1C.log")));

            IInitDone other = new OneC.Ecr();   // второй экземпляр компоненты выгружается, первый работает дальше
            other.Init(new Connection());
            other.Done();
            Assert.Equal("Нет ошибок", Error());
        }

        [Fact]
        public void UnknownDeviceId_IsFalseWithMessage()
        {
            // A device id that no Connect returned makes the call fail, and the error text names
            // the id.
            Assert.False((bool)Call("ОткрытьДенежныйЯщик", new object[] { "0491000000099999" }));
            Assert.Equal("Unknown DeviceID: 0491000000099999", Error());
        }

        [Fact]
        public void J2_J3_J12_TestConnectDisconnect()
        {
            NewDevice();
            // The device test runs without connecting, using the parameters set so far, and prints
            // a non-fiscal document ending in a QR code.
            Assert.Equal("ККТ напечатала нефискальный документ", Ok("ТестУстройства", null, null)[0]);
            _device.WaitPrinted(0, "[QR: http://www.vendor.example]");

            string id = (string)Ok("Подключить", new object[1])[0];
            Assert.Equal("049100012345", id);
            Assert.Equal(48, Ok("ПолучитьШиринуСтроки", id, null)[1]);
            // A second connect fails while the first connection is open. After disconnecting,
            // disconnecting the same id again fails as well.
            Assert.False((bool)Call("Подключить", new object[1]));
            Assert.Equal("Already opened", Error());
            Ok("Отключить", id);
            Assert.False((bool)Call("Отключить", new object[] { id }));
        }

        [Fact]
        public void Ffd10Device_IsRefused()
        {
            NewDevice();
            // The format version is set on the device through the fixture's controller, and the
            // add-in then refuses to connect.
            _device.Ecr.Service.SetParameter(CmdExecutor.ParameterCode.FfdVersion, "1");
            Assert.False((bool)Call("Подключить", new object[1]));
            Assert.Equal("ККТ не поддерживает версию ФФД 1.05", Error());
        }

        [Fact]
        public void J4_J5_ParametersAndFnOperations()
        {
            string id = Connect();
            // Before operation 1 the parameter table reports the device as not fiscal.
            Assert.Contains("Fiscal=\"false\"", (string)Ok("ПолучитьПараметрыККТ", id, null)[1]);
            Ok("ОперацияФН", id, 1, Fiscal);
            _device.WaitPrinted(0, "ИНН кассира:[500100732259]");
            string table = (string)Ok("ПолучитьПараметрыККТ", id, null)[1];
            Assert.Contains("Fiscal=\"true\"", table);
            Assert.Contains("KKTNumber=\"0000000001012345\"", table);
            Assert.Contains("OrganizationName=\"ООО Ромашка\"", table);

            // Operation 2 with reason code 4 and a changed address re-registers the device; the
            // new address then shows in the table.
            Ok("ОперацияФН", id, 2, Fiscal.Replace("Ленина, 1", "Ленина, 2").Replace("<Parameters", "<Parameters ReasonCode=\"4\""));
            Assert.Contains("AddressSettle=\"г. Москва, ул. Ленина, 2\"", (string)Ok("ПолучитьПараметрыККТ", id, null)[1]);

            // Operation 3 closes the storage as document 3. The storage is then replaced and its
            // id polled for about five seconds at most, after which operation 2 with reason code 1
            // registers the new storage starting from document 1.
            Ok("ОперацияФН", id, 3, Fiscal);
            _device.WaitPrinted(0, "ФН 9999078900012345 ФД 3");
            _device.ReplaceFn();
            for (int i = 0; i < 50 && _device.Ecr.Info.FsStatus.FsId == "9999078900012345"; i++)
                Thread.Sleep(100);
            Ok("ОперацияФН", id, 2, Fiscal.Replace("<Parameters", "<Parameters ReasonCode=\"1\""));
            _device.WaitPrinted(0, "ФН 9999078900012346 ФД 1");
            Assert.Contains("FNSerialNumber=\"9999078900012346\"", (string)Ok("ПолучитьПараметрыККТ", id, null)[1]);
            Ok("Отключить", id);
        }

        [Fact]
        public void J6_OpenCloseShift()
        {
            string id = Register();
            // Output slot 2 holds result XML, and slots 3 and 4 hold the shift and document
            // numbers: shift 1 opens as document 2. State slot 3 reads 2 while the shift is open
            // and 1 after it closes.
            object[] open = Ok("ОткрытьСмену", id, Cashier, null, null, null);
            Assert.Contains("OFDtimeout=\"false\"", (string)open[2]);
            Assert.Equal(new object[] { 1, 2 }, new[] { open[3], open[4] });
            Assert.Equal(2, Ok("ПолучитьТекущееСостояние", id, null, null, null, null)[3]);

            object[] close = Ok("ЗакрытьСмену", id, Cashier, null, null, null);
            // Closing is document 3, with all three documents still unsent: registration, opening
            // and closing.
            Assert.Contains("BacklogDocumentsCounter=\"3\"", (string)close[2]);
            Assert.Equal(new object[] { 1, 3 }, new[] { close[3], close[4] });
            Assert.Equal(1, Ok("ПолучитьТекущееСостояние", id, null, null, null, null)[3]);
        }

        [Fact]
        public void J7_Receipt()
        {
            string id = Register();
            Ok("ОткрытьСмену", id, Cashier, null, null, null);
            int from = _device.Printed;
            // Checked outputs: slot 3 is document 3, slot 4 receipt 1, slot 5 the fiscal signature
            // used to wait for the print, and slot 6 the tax service site.
            object[] c = Ok("СформироватьЧек", id, false, Check, null, null, null, null);
            Assert.Equal(new object[] { 3, 1, "www.nalog.gov.ru" }, new[] { c[3], c[4], c[6] });
            var printed = _device.WaitPrinted(from, "ФП " + c[5]);
            foreach (string line in new[] { "Сигареты", "Оплата связи", "Спасибо за покупку", "[QR: https://example.org/promo]" })
                Assert.Contains(line, printed);
            // Expected sums: 150 + 100 = 250, paid as 50 + 200; the VAT at 20% included in 150 is
            // 150 × 20 / 120 = 25.
            foreach (string[] line in new[] { new[] { "ПОКУПАТЕЛЬ", "buyer@example.org" }, new[] { "  1 x 150.00", "=150.00" }, new[] { "ИТОГ", "=250.00" }, new[] { "НАЛИЧНЫЕ", "=50.00" }, new[] { "БЕЗНАЛИЧНЫЕ", "=200.00" }, new[] { "НДС 20%", "=25.00" }, new[] { "СНО", "ОСН" } })
                Assert.Contains(printed, l => l.StartsWith(line[0]) && l.EndsWith(line[1]));

            // код товара (1162) и платёжный агент (1222) с поставщиком (1224) позиций - в ФН
            var data = DeviceFixture.LogLines(Utils.LocalAppDataFolder, "Data-" + _device.Connection.Replace("://", "-").Replace(':', '-'));
            Assert.Contains(data, l => l.Contains("8A 04 0F 00 05 00 04 2F 1F 96 81 78 4A 67 58 4A 35 2E 54 37"));
            Assert.Contains(data, l => l.Contains("C6 04 01 00 04") && l.Contains("C8 04"));
        }

        [Fact]
        public void J8_CorrectionReceipt()
        {
            string id = Register();
            Ok("ОткрытьСмену", id, Cashier, null, null, null);
            int from = _device.Printed;
            // Outputs sit one slot earlier than for a receipt: slot 2 is document 3, slot 3 number
            // 1, slot 4 the signature and slot 5 the site.
            object[] c = Ok("СформироватьЧекКоррекции", id, Correction, null, null, null, null);
            Assert.Equal(new object[] { 3, 1, "www.nalog.gov.ru" }, new[] { c[2], c[3], c[5] });
            var printed = _device.WaitPrinted(from, "ФД 3 ФП " + c[4]);
            Assert.Contains(printed, l => l.EndsWith("[1031] сумма по чеку наличными:[300]"));
            Assert.Contains(printed, l => l.EndsWith("[1081] сумма по чеку безналичными:[50]"));
        }

        [Fact]
        public void J10_CashInOut_ZeroIsRefused()
        {
            string id = Connect();
            // Only a connection is needed here. Register 0 is read before and after the
            // operations: +100 then −30 leaves it 70 higher, and a zero amount is refused with its
            // own message.
            decimal cash = _device.Ecr.Info.GetRegister(0);
            Ok("НапечататьЧекВнесенияВыемки", id, Cashier, 100.0);
            Ok("НапечататьЧекВнесенияВыемки", id, Cashier, -30.0);
            Assert.Equal(cash + 70m, _device.Ecr.Info.GetRegister(0));
            Assert.False((bool)Call("НапечататьЧекВнесенияВыемки", new object[] { id, Cashier, 0.0 }));
            Assert.Equal("Amount cannot be zero", Error());
        }

        [Fact]
        public void J11_J12_J13_J14_XReportStateSettlementsDrawer()
        {
            string id = Register();
            Ok("ОткрытьСмену", id, Cashier, null, null, null);
            int from = _device.Printed;
            Ok("НапечататьОтчетБезГашения", id, Cashier);
            _device.WaitPrinted(from, "X-ОТЧЕТ");

            // With one open shift, state slots 1–3 read 2, 1 and 2, and the XML in slot 4 reports
            // two unsent documents.
            object[] state = Ok("ПолучитьТекущееСостояние", id, null, null, null, null);
            Assert.Equal(new object[] { 2, 1, 2 }, new[] { state[1], state[2], state[3] });
            Assert.Contains("<BacklogDocumentsCounter>2</BacklogDocumentsCounter>", (string)state[4]);

            // The state report lists the backlog starting at document 1 and prints the same unsent
            // count.
            Assert.Contains("BacklogDocumentsCounter=\"2\" BacklogDocumentFirstNumber=\"1\"", (string)Ok("ОтчетОТекущемСостоянииРасчетов", id, Cashier, null)[2]);
            _device.WaitPrinted(from, "Непереданных ФД: 2");
            // Opening the drawer shows up as a marker line in the printed output.
            Ok("ОткрытьДенежныйЯщик", id);
            _device.WaitPrinted(from, "[ДЕНЕЖНЫЙ ЯЩИК 0 ОТКРЫТ]");
        }
    }
}
