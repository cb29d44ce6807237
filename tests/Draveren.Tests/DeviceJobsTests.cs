/*
 * Runs scenario checks of the Ecr classes against the shared device stand: device info, connection
 * and clock, service settings and image loading, the X report, non-fiscal documents, the OneC.Ecr
 * text document and cash-in path, and start-up settings with logging. Most tests open an OA.Ecr
 * through ConnectOA and act on it. They then compare either what the stand printed, using a
 * Printed mark taken beforehand and WaitPrinted, or what the fixture's own EcrCtrl reads back.
 * Tests that swap Properties.Settings.Default.EcrConfig restore the fixture's settings in finally,
 * because the collection shares one settings object. DeviceErrorTests covers the return-code,
 * barcode-validation, unknown-instance and brif-log-level paths.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Draveren.Ecr;
using Draveren.Native;
using Fs.Native;
using Xunit;

namespace Draveren.Tests
{
    /// <summary>Задания J9, J11, J15, J18, J20, J21, J30 на стенде ККТ</summary>
    [Collection("Device")]
    public class DeviceJobsTests
    {
        private readonly DeviceFixture _device;

        public DeviceJobsTests(DeviceFixture device)
        {
            _device = device;
        }

        private static OA.Ecr ConnectOA()
        {
            var ecr = new OA.Ecr();
            ecr.Connect();
            return ecr;
        }

        [Fact]
        public void J21_Info()
        {
            var ecr = ConnectOA();
            try
            {
                IEcrInfoOA info = ecr.Info;
                Assert.Equal("049100012345", info.EcrId);
                // EcrStatus is masked down to three flags so any other bits are ignored. Clock and
                // ID must be set and Registred must be clear, which agrees with the ReadyToReg FN
                // phase checked below.
                Assert.Equal(CmdExecutor.Status.ClockSet | CmdExecutor.Status.IdSet, info.EcrStatus & (CmdExecutor.Status.ClockSet | CmdExecutor.Status.IdSet | CmdExecutor.Status.Registred));
                Assert.Equal(new[] { 12, 205, 9 }, new[] { info.FactoryInfo.FwType, info.FactoryInfo.FwBuild, info.FactoryInfo.HwType });
                Assert.Equal(2u, info.FactoryInfo.FfdVersion);
                Assert.False(info.ShiftInfo.Opened);
                Assert.Equal("9999078900012345", info.FsInfo.FsId);
                Assert.Equal(LifecyclePhaseType.ReadyToReg, info.FsInfo.Phase);
                Assert.True(info.FsInfo.Expired > DateTime.Today);
                Assert.StartsWith("fn-stand", info.FsInfo.Version);
                // Register 0 and counter 2 are compared with what the fixture's EcrCtrl reads
                // rather than with fixed numbers, since other tests in the shared collection, such
                // as J18's cash documents, change them.
                Assert.Equal(_device.Ecr.Info.GetRegister(0), info.GetRegister(0));
                Assert.Equal(_device.Ecr.Info.GetCounter(2), info.GetCounter(2));
                Assert.Equal("2", info.GetParameter((ushort)CmdExecutor.ParameterCode.FfdVersion));
            }
            finally
            {
                ecr.Dispose();
            }
        }

        [Fact]
        public void J15_ConnectStatusClockHeaderFooter()
        {
            var ecr = ConnectOA();
            // A stand whose FN is ready for registration but not yet registered reports exactly
            // these two flags.
            Assert.Equal(GeneralStatus.NotReg | GeneralStatus.FsReadyToReg, ecr.Status);

            DateTime later = DateTime.Now.AddHours(1);
            ecr.Clock = later;
            // Two seconds either way cover the round trip and clock resolution. The clock is then
            // set back to host time so later tests on the shared stand start from it.
            Assert.InRange((ecr.Clock - later).TotalSeconds, -2, 2);
            ecr.Clock = DateTime.Now;

            ecr.Header = "ООО РОМАШКА\nИНН 7700000000";
            ecr.Footer = "СПАСИБО ЗА ПОКУПКУ";
            // Printed is sampled first so WaitPrinted only sees this test's lines. The footer is
            // awaited because it comes last, and the header's "\n" must come out as two separate
            // printed lines.
            int from = _device.Printed;
            ecr.Service.PrintHeader(CmdExecutor.DocEndMode.Default);
            ecr.Service.PrintFooter(CmdExecutor.DocEndMode.Default);
            var printed = _device.WaitPrinted(from, "СПАСИБО ЗА ПОКУПКУ");
            Assert.Equal(new[] { "ООО РОМАШКА", "ИНН 7700000000" }, printed.Take(2));

            ecr.Dispose();
            // After Dispose the connection is closed, so even reading Status must throw.
            Assert.ThrowsAny<Exception>(() => ecr.Status);
        }

        [Fact]
        public void J20_Service()
        {
            var ecr = ConnectOA();
            try
            {
                // Set through OA.Ecr and read back through the same object. The tender is then
                // read back through the fixture's EcrCtrl, so both connections must see the same
                // stand; per the assertion, type argument 0 reads back as NonCash.
                ecr.Service.SetParameter((ushort)CmdExecutor.ParameterCode.Vat_1102_1106, "20%");
                Assert.Equal("20%", ecr.Info.GetParameter((ushort)CmdExecutor.ParameterCode.Vat_1102_1106));
                ecr.Service.SetTender(4, "СБП", 0);
                var tender = _device.Ecr.Commands.CmdGetTender(4);
                Assert.Equal(new object[] { CmdExecutor.TenderType.NonCash, "СБП" }, new object[] { tender.Mode, tender.Name });

                int from = _device.Printed;
                // Each row is symbology, data and the bracketed text the stand prints for it, so
                // both the order and the exact text of the seven lines can be compared.
                var codes = new[]
                {
                    new[] { "EAN13", "460123456789", "[ШТРИХКОД EAN13: 460123456789]" },
                    new[] { "EAN8", "4601234", "[ШТРИХКОД EAN8: 4601234]" },
                    new[] { "UPCA", "01234567890", "[ШТРИХКОД UPCA: 01234567890]" },
                    new[] { "UPCE", "01234567890", "[ШТРИХКОД UPCE: 01234567890]" },
                    new[] { "Code39", "ABC-123", "[ШТРИХКОД CODE39: ABC-123]" },
                    new[] { "Code128", "Draveren123456", "[ШТРИХКОД CODE128: Draveren123456]" },
                    new[] { "QR", "https://check.example/?fn=1", "[QR: https://check.example/?fn=1]" },
                };
                foreach (var code in codes)
                    ecr.Service.PrintCodeImage(code[1], code[0], (byte)(code[0] == "QR" ? 30 : 2));
                ecr.Service.OpenDrawer();
                // The drawer command is sent last and awaited, so by then all code lines have
                // arrived. They must be the first seven lines printed since from.
                var printed = _device.WaitPrinted(from, "[ДЕНЕЖНЫЙ ЯЩИК 0 ОТКРЫТ]");
                Assert.Equal(codes.Select(c => c[2]), printed.Take(codes.Length));

                string folder = Path.Combine(_device.LogRoot, "images");
                Directory.CreateDirectory(folder);
                string bmp = Path.Combine(folder, "logo.bmp"), png = Path.Combine(folder, "logo.png"), pim = Path.Combine(folder, "logo.pim");
                // Builds three images: a 64x32 bitmap with its left half black, saved as BMP and
                // PNG. Then a .pim file written as two Int32 values (16 and 8) followed by 128
                // bytes alternating 0 and 1; 16 x 8 = 128, one byte per pixel. The expected "16x8"
                // shows the first value is the width.
                using (var image = new Bitmap(64, 32))
                {
                    using (var g = Graphics.FromImage(image))
                        g.FillRectangle(Brushes.Black, 0, 0, 32, 32);
                    image.Save(bmp, ImageFormat.Bmp);
                    image.Save(png, ImageFormat.Png);
                }
                using (var w = new BinaryWriter(File.Create(pim)))
                {
                    w.Write(16);
                    w.Write(8);
                    w.Write(Enumerable.Range(0, 128).Select(i => (byte)(i % 2)).ToArray());
                }
                // Deleting the cached image record for this device ID makes the first LoadImages
                // upload regardless of earlier runs. The second call with the same files must
                // print nothing, so exactly one load line precedes the drawer marker.
                File.Delete(Path.Combine(Utils.LocalAppDataFolder, "049100012345.images.cache"));

                from = _device.Printed;
                ecr.Service.LoadImages(bmp + "\r\n" + png + "\r\n" + pim);
                ecr.Service.LoadImages(bmp + "\r\n" + png + "\r\n" + pim);   // те же картинки уже загружены
                // The drawer is opened through the fixture's EcrCtrl only to give WaitPrinted an
                // end marker.
                _device.Ecr.Commands.CmdOpenDrawer(1);
                printed = _device.WaitPrinted(from, "[ДЕНЕЖНЫЙ ЯЩИК 1 ОТКРЫТ]");
                Assert.Equal(new[] { "[ЗАГРУЖЕНЫ КАРТИНКИ: 3 шт. 64x32, 64x32, 16x8]", "[ДЕНЕЖНЫЙ ЯЩИК 1 ОТКРЫТ]" }, printed);
            }
            finally
            {
                ecr.Dispose();
            }
        }

        [Fact]
        public void J11_XReport()
        {
            var ecr = ConnectOA();
            int from = _device.Printed;
            // The connection is disposed before waiting, which is fine because printed lines come
            // from the stand's output, not from the driver. The report must start with its title
            // and contain the cash-in-drawer line.
            ecr.XReport();
            ecr.Dispose();
            var printed = _device.WaitPrinted(from, "ПОСЛЕДНИЙ ФД");
            Assert.Contains("X-ОТЧЕТ", printed[0]);
            Assert.Contains(printed, l => l.StartsWith("НАЛИЧНЫХ В КАССЕ"));
        }

        [Fact]
        public void J18_NonFiscalDocuments()
        {
            var ecr = ConnectOA();
            try
            {
                // Register 0 before the test; an income of 150 and a payout of 50 must leave it
                // exactly 100 higher.
                decimal cash = _device.Ecr.Info.GetRegister(0);
                int from = _device.Printed;

                var doc = ecr.BeginNonfiscal(new OA.BeginNonFiscalParams { DocType = CmdExecutor.NFDocType.Income, Title = "ВНЕСЕНИЕ" });
                doc.AddTender(CmdExecutor.TenderCode.Cash, 150m);
                doc.Close(0);
                doc = ecr.BeginNonfiscal(new OA.BeginNonFiscalParams { DocType = CmdExecutor.NFDocType.Outcome, Title = "ВЫПЛАТА" });
                doc.AddTender(CmdExecutor.TenderCode.Cash, 50m);
                doc.Close(0);
                // The third document uses default parameters and only text. Its text is longer
                // than the 48-character line, and the test expects the stand to break it between
                // words, with the first line ending at "длиннее".
                doc = ecr.BeginNonfiscal();
                doc.PrintText("Текст нефискального документа, который длиннее одной строки ленты в сорок восемь символов");
                doc.Close(0);

                Assert.Equal(cash + 100m, _device.Ecr.Info.GetRegister(0));
                var printed = _device.WaitPrinted(from, "в сорок восемь символов");
                // Title and amount share one printed line, so each is checked by its start and its
                // "="-prefixed end.
                Assert.Contains(printed, l => l.StartsWith("ВНЕСЕНИЕ") && l.EndsWith("=150.00"));
                Assert.Contains(printed, l => l.StartsWith("ВЫПЛАТА") && l.EndsWith("=50.00"));
                Assert.Contains("Текст нефискального документа, который длиннее", printed);
            }
            finally
            {
                ecr.Dispose();
            }
        }

        [Fact]
        public void J9_TextDocumentAndCashIn()
        {
            var oneC = new OneC.Ecr();
            // OneC.Ecr methods return false on failure and keep the message for GetLastError;
            // LastError passes that message to the assertions.
            Assert.True(oneC.SetParameter("ConnectionString", _device.Connection));
            string id;
            try
            {
                Assert.True(oneC.Open(out id), LastError(oneC));
                int from = _device.Printed;
                // Both calls must fail: a five-digit EAN13 value is rejected, and so is the payout
                // described below.
                Assert.False(oneC.PrintTextDocument(id, "<Document><Positions><Barcode BarcodeType=\"EAN13\" Barcode=\"12345\"/></Positions></Document>"));
                Assert.False(oneC.CashInOutcome(id, "", -1e9));   // выплата больше наличных в кассе
                Assert.True(oneC.PrintTextDocument(id, "<Document><Positions><TextString Text=\"Строка текстового документа\"/>"
                    + "<Barcode BarcodeType=\"QR\" Barcode=\"https://example.org/doc\"/></Positions></Document>"), LastError(oneC));
                Assert.True(oneC.CashInOutcome(id, "", 10.0), LastError(oneC));
                var printed = _device.WaitPrinted(from, "[QR: https://example.org/doc]");
                Assert.Contains("Строка текстового документа", printed);
                Assert.True(oneC.Close(id), LastError(oneC));
            }
            finally
            {
                _device.Settings.LogRoot = _device.LogRoot;   // Подключить задаёт свой каталог журналов
            }
        }

        private static string LastError(OneC.Ecr oneC)
        {
            string text;
            oneC.GetLastError(out text);
            return text;
        }

        [Fact]
        public void J30_StartSettingsAndLogs()
        {
            // A separate log root and the instance name kassa1 keep the log folders checked at the
            // end free of other tests' lines.
            string root = Path.Combine(_device.LogRoot, "j30");
            var settings = _device.NewSettings(root);
            settings.Instances[0].Name = "kassa1";
            settings.StartSettings.HeaderLines.Add("ООО СТАРТ");
            settings.StartSettings.Parameters.Add(new EcrCtrlConfig.Start.SetParameter { Index = (int)CmdExecutor.ParameterCode.FpdCheckUrl, Value = "start.example" });
            settings.StartSettings.Parameters.Add(new EcrCtrlConfig.Start.SetTender { Index = 3, Name = "КАРТА", IsCash = false });
            // The stand's clock is set 100 seconds behind first, so Init must notice the
            // difference and correct it. The asserts then check the clock is within 3 s of now,
            // and the logs record both the difference and the SetClock command.
            _device.Ecr.Commands.CmdSetClock(DateTime.Now.AddSeconds(-100));

            // Settings are swapped before the new EcrCtrl is created and restored in finally.
            // Init("kassa1") must apply all three StartSettings: the header line, the FpdCheckUrl
            // parameter and tender 3.
            Properties.Settings.Default.EcrConfig = settings;
            var ecr = new EcrCtrl();
            try
            {
                ecr.Init("kassa1");
                Assert.InRange((ecr.Info.Clock - DateTime.Now).TotalSeconds, -3, 3);
                Assert.Equal("start.example", ecr.Service.GetParameter(CmdExecutor.ParameterCode.FpdCheckUrl));
                Assert.Equal("КАРТА", ecr.Commands.CmdGetTender(3).Name);
                int from = _device.Printed;
                ecr.Service.Header.Print(CmdExecutor.DocEndMode.Default);
                Assert.Equal("ООО СТАРТ", _device.WaitPrinted(from, "ООО СТАРТ")[0]);
            }
            finally
            {
                // Puts FpdCheckUrl back on the shared stand; ?. skips this when Service is null,
                // as when Init threw before setting it up.
                ecr.Service?.SetParameter(CmdExecutor.ParameterCode.FpdCheckUrl, "www.nalog.gov.ru");
                ecr.Dispose();
                Properties.Settings.Default.EcrConfig = _device.Settings;
            }
            // Logs-kassa1 must hold the clock-difference line at general level, and Data-kassa1
            // the outgoing SetClock command.
            Assert.Contains(DeviceFixture.LogLines(root, "Logs-kassa1"), l => l.Contains("general Разница во времени между ККТ и хостом"));
            Assert.Contains(DeviceFixture.LogLines(root, "Data-kassa1"), l => l.Contains("-> SetClock"));
        }
    }

    /// <summary>Пути ошибок, на которые опираются задания</summary>
    [Collection("Device")]
    public class DeviceErrorTests
    {
        private readonly DeviceFixture _device;

        public DeviceErrorTests(DeviceFixture device)
        {
            _device = device;
        }

        [Fact]
        public void DeviceReturnCode_IsRetCodeException()
        {
            // The stand refuses register 999 with return code 2. The driver must surface this as
            // RetCodeException carrying both the command and that code.
            var ex = Assert.Throws<RetCodeException>(() => _device.Ecr.Info.GetRegister(999));
            Assert.Equal(EcrCommand.GetRegister, ex.Command);
            Assert.Equal(2, ex.RetCode);
        }

        [Fact]
        public void WrongBarcode_IsRefusedBeforeDevice()
        {
            string dataFolder = "Data-" + _device.Connection.Replace("://", "-").Replace(':', '-');
            Func<int> barcodeCommands = () => DeviceFixture.LogLines(_device.LogRoot, dataFolder).Count(l => l.Contains("-> PrintBarcode"));
            int before = barcodeCommands();

            // A letter in the EAN13 value must raise ArgumentException. The unchanged count of
            // PrintBarcode lines in the data log shows that no command reached the stand.
            Assert.Throws<ArgumentException>(() => _device.Ecr.Service.CodeImager.Create(CodeSymbology.EAN13).Print("46012345678X"));
            Assert.Equal(before, barcodeCommands());
        }

        [Fact]
        public void UnknownInstance_FailsWithClearMessage()
        {
            // No configured instance is named kassa-7, so Init must fail with an EcrException
            // whose message names it.
            var ex = Assert.Throws<EcrException>(() => new EcrCtrl().Init("kassa-7"));
            Assert.Contains("Экземпляр ККТ [kassa-7] не найден в настройках", ex.Message);
        }

        [Fact]
        public void BrifLevel_WritesNoGeneralLines()
        {
            string root = Path.Combine(_device.LogRoot, "brif");
            var settings = _device.NewSettings(root);
            // At level brif the connection line is still written, tagged brif. Neither connecting,
            // reading status nor the Trace call may leave any line tagged general.
            settings.LogSettings.Level = EcrCtrlConfig.LogLevel.brif;
            Properties.Settings.Default.EcrConfig = settings;
            try
            {
                var ecr = new EcrCtrl();
                ecr.Init("default");
                Assert.Equal(GeneralStatus.NotReg | GeneralStatus.FsReadyToReg, ecr.Info.Status);
                ecr.Trace("строка уровня general");
                ecr.Dispose();
            }
            finally
            {
                Properties.Settings.Default.EcrConfig = _device.Settings;
            }
            var lines = DeviceFixture.LogLines(root, "Logs-default");
            Assert.Contains(lines, l => l.Contains(" brif Подключение [default]"));
            Assert.DoesNotContain(lines, l => l.Contains(" general "));
        }
    }
}
