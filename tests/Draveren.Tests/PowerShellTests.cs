/*
 * Runs the Draveren cmdlets in a separate pwsh process against the bench device and compares what
 * the scripts print with the device state read directly through the fixture. Each test instance
 * gets its own folder from NewFolder, holding a copy of Draveren.dll and a config that binds
 * instance "default" to the fixture's connection. Pwsh writes the script into that folder, runs it
 * there, and returns the trimmed non-empty output lines plus stderr. RemoteServiceTests also uses
 * NewFolder and WritePackage. The tests that change a device parameter or the firmware build set
 * it back at the end.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Draveren.Native;
using Draveren.Remoting;
using Xunit;

namespace Draveren.Tests
{
    /// <summary>Задания J22-J26: командлеты в pwsh (tests/bin/pwsh, ставит .ci/run) на стенде ККТ</summary>
    [Collection("Device")]
    public class PowerShellTests
    {
        /// <summary>
        /// Connection id that the bench device reports; the expected cmdlet output lines are built
        /// from it.
        /// </summary>
        private const string Id = "049100012345";
        private readonly DeviceFixture _device;
        /// <summary>
        /// A new folder for every test, since xUnit creates a new class instance per test; scripts,
        /// pictures and packages are written here.
        /// </summary>
        private readonly string _folder;

        public PowerShellTests(DeviceFixture device)
        {
            _device = device;
            _folder = NewFolder(device, "pwsh");
        }

        internal static string TestFolder
        {
            // CodeBase is a file URI, so it goes through Uri.LocalPath to get a plain path before
            // the directory is taken.
            get { return Path.GetDirectoryName(new Uri(typeof(PowerShellTests).Assembly.CodeBase).LocalPath); }
        }

        /// <summary>Каталог с копией Draveren.dll и настройками рядом с ней: экземпляр "default" на стенде</summary>
        internal static string NewFolder(DeviceFixture device, string prefix, string remoteConfig = "")
        {
            // The N format gives 32 hex digits with no dashes, so repeated calls under the same
            // LogRoot get distinct folders.
            string folder = Path.Combine(device.LogRoot, prefix + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(TestFolder, "Draveren.dll"), Path.Combine(folder, "Draveren.dll"));
            // log-root points at the folder itself, which is why J26 can find the instance's
            // Logs-* directory inside it; remoteConfig lands after EcrCtrlConfig inside the root
            // element.
            File.WriteAllText(Path.Combine(folder, "Draveren.config.xml"), string.Format(
                "<Draveren><EcrCtrlConfig log-root=\"{0}\"><Instances><Instance name=\"default\"><DRAVEREN port=\"{1}\" /></Instance></Instances></EcrCtrlConfig>{2}</Draveren>",
                folder, device.Connection, remoteConfig));
            return folder;
        }

        /// <summary>Сценарий в pwsh после Import-Module; строки вывода, ошибки - в errors</summary>
        private string[] Pwsh(string script, out string errors)
        {
            // Every call overwrites the same job.ps1, so one test can run several scripts in turn.
            string file = Path.Combine(_folder, "job.ps1");
            // PlainText rendering keeps ANSI colour codes out of the captured text, and the
            // relative module path resolves because the process starts in _folder.
            File.WriteAllText(file, "$PSStyle.OutputRendering = 'PlainText'\nImport-Module ./Draveren.dll\n" + script);
            // The pwsh binary is found four directory levels above the test assembly folder, under
            // bin/pwsh.
            var psi = new ProcessStartInfo(Path.GetFullPath(Path.Combine(TestFolder, "../../../../bin/pwsh/pwsh")), "-NoProfile -NonInteractive -File job.ps1")
            {
                WorkingDirectory = _folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8,
            };
            using (var p = Process.Start(psi))
            {
                // Stderr is drained asynchronously while stdout is read to the end; reading both
                // synchronously could block if the child fills the pipe the parent is not reading.
                var err = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                // Fails the test if pwsh has not exited within 60 seconds.
                Assert.True(p.WaitForExit(60000));
                errors = err.Result;
                // TrimEnd strips the \r of CRLF and any padding, and blank lines are dropped, so a
                // formatted table comes back as plain rows, e.g. "ConnectionId", "------------",
                // Id in J26.
                return output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd()).Where(l => l.Length > 0).ToArray();
            }
        }

        /// <summary>Пакет обновления ПО (формат - FwPackage) с образом size байт</summary>
        internal static void WritePackage(string path, int board, int type, int build, int size)
        {
            // Layout: a 4-byte ASCII magic; board, type and build as little-endian ushorts; a
            // length-prefixed UTF-8 creator; a byte, a ushort and a byte of settings; the image
            // size as Int32; then the image. With the creator taking 10 UTF-8 bytes and a size of
            // 60000, the file is 30 + 60000 = 60030 bytes.
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes("DRVN"));
                w.Write((ushort)board);
                w.Write((ushort)type);
                w.Write((ushort)build);
                byte[] creator = Encoding.UTF8.GetBytes("Тесты");
                // The prefix is the byte count, not the character count: the five Cyrillic letters
                // take 10 bytes.
                w.Write((ushort)creator.Length);
                w.Write(creator);
                w.Write((byte)2);       // требуется перезапуск
                w.Write((ushort)0);     // любая ККТ
                w.Write((byte)1);
                w.Write(size);
                // Image bytes run 0, 1, … 255, 0, …, so the content depends only on size.
                w.Write(Enumerable.Range(0, size).Select(i => (byte)i).ToArray());
            }
        }

        [Fact]
        public void J22_OpenGetClose()
        {
            string errors;
            // @() turns an empty result into an array, so Count prints 0 once the instance is
            // closed; the second expected line is the message Close-Draveren writes.
            var output = Pwsh("$e = Open-Draveren -Name default\n(Get-Draveren).ConnectionId\n$e | Close-Draveren\n@(Get-Draveren).Count", out errors);
            Assert.Equal("", errors);
            Assert.Equal(new[] { Id, "Closed ККТ " + Id, "0" }, output);
        }

        [Fact]
        public void J23_GetSetParameter()
        {
            // Read through the fixture's own connection so it can be compared with BeforeValue and
            // put back at the end.
            string before = _device.Ecr.Service.GetParameter(CmdExecutor.ParameterCode.FpdCheckUrl);
            string errors;
            // Parameter 2 in the script is the same setting as FpdCheckUrl, which the direct read
            // after the script confirms.
            var output = Pwsh("$e = Open-Draveren\n($e | Set-Fw16Parameter 2 'check.example').BeforeValue\n$p = $e | Get-Fw16Parameter 2\n\"$($p.Index) $($p.Value)\"", out errors);
            Assert.Equal("", errors);
            Assert.Equal(new[] { before, "2 check.example" }, output);
            Assert.Equal("check.example", _device.Ecr.Service.GetParameter(CmdExecutor.ParameterCode.FpdCheckUrl));
            // Restores the bench value so other tests in the collection see it unchanged.
            _device.Ecr.Service.SetParameter(CmdExecutor.ParameterCode.FpdCheckUrl, before);
        }

        [Fact]
        public void J24_Pictures()
        {
            // The .pim file holds a width and a height as Int32, followed by width × height bytes:
            // here 576 × 1000 = 576000 bytes cycling 0, 1, 2.
            using (var w = new BinaryWriter(File.Create(Path.Combine(_folder, "logo.pim"))))
            {
                w.Write(576);
                w.Write(1000);
                w.Write(Enumerable.Range(0, 576 * 1000).Select(i => (byte)(i % 3)).ToArray());
            }
            // WaitPrinted looks only at lines printed after this count.
            int from = _device.Printed;
            string errors;
            var output = Pwsh("$e = Open-Draveren\n$e | Write-Fw16Pictures (Get-Item ./logo.pim | ConvertTo-Fw16Pictures)", out errors);
            Assert.Equal("", errors);
            Assert.Equal(new[] { "ККТ " + Id + " загружено успешно" }, output);
            Assert.Equal("[ЗАГРУЖЕНЫ КАРТИНКИ: 1 шт. 576x1000]", _device.WaitPrinted(from, "КАРТИНКИ").Single());

            // .bmp и .png - под Mono (в pwsh нет GDI+)
            string bmp = Path.Combine(_folder, "logo.bmp"), png = Path.Combine(_folder, "logo.png");
            using (var image = new Bitmap(40, 24))
            {
                using (var g = Graphics.FromImage(image))
                    g.FillEllipse(Brushes.Black, 0, 0, 40, 24);
                image.Save(bmp, ImageFormat.Bmp);
                image.Save(png, ImageFormat.Png);
            }
            from = _device.Printed;
            // Loads through REcr first, so the following direct Service.LoadPictures of the same
            // files finds them already cached.
            new REcr(_device.Ecr, Id).LoadPictures(new PictureUtilite(null).BuildPicturesData(new[] { bmp, png }, 576));
            _device.Ecr.Service.LoadPictures(new[] { bmp, png });   // те же картинки уже загружены: REcr.LoadPictures обновил кэш картинок ККТ
            // Opening the drawer gives a known last line, and the expected list shows only one
            // picture-load line before it, so the second load printed nothing.
            _device.Ecr.Commands.CmdOpenDrawer(1);
            Assert.Equal(new[] { "[ЗАГРУЖЕНЫ КАРТИНКИ: 2 шт. 40x24, 40x24]", "[ДЕНЕЖНЫЙ ЯЩИК 1 ОТКРЫТ]" }, _device.WaitPrinted(from, "[ДЕНЕЖНЫЙ ЯЩИК 1 ОТКРЫТ]"));

            // в заголовке - число записанных картинок: третья не помещается в память принтера, незагруженные (заменители) - не больше 8
            string big = Path.Combine(_folder, "big.pim");
            // Each big picture is 576 × 2304 = 1327104 zero bytes.
            using (var w = new BinaryWriter(File.Create(big)))
            {
                w.Write(576);
                w.Write(2304);
                w.Write(new byte[576 * 2304]);
            }
            // Three pictures are passed, but the count checked at index 2 of the built data is 2.
            Assert.Equal(2, new PictureUtilite(null).BuildPicturesData(new[] { big, big, big }, 576)[2]);
            from = _device.Printed;
            // none.bmp is never created, so all nine paths point at missing files.
            _device.Ecr.Service.LoadPictures(Enumerable.Repeat(Path.Combine(_folder, "none.bmp"), 9).ToArray());
            Assert.StartsWith("[ЗАГРУЖЕНЫ КАРТИНКИ: 8 шт. 8x8,", _device.WaitPrinted(from, "КАРТИНКИ").Single());
        }

        [Fact]
        public void J25_Cliche()
        {
            // Two-line header; big.txt has 1141 characters, one above the 1140 limit named in the
            // error.
            File.WriteAllText(Path.Combine(_folder, "header.txt"), "ООО \"РОМАШКА\"\nг. Москва, ул. Ленина, 1");
            File.WriteAllText(Path.Combine(_folder, "big.txt"), new string('x', 1141));
            int from = _device.Printed;
            string errors;
            var output = Pwsh("$e = Open-Draveren\n$e | Set-Fw16Cliche ./header.txt -Print\n$e | Set-Fw16Cliche -Text 'СПАСИБО ЗА ПОКУПКУ' -Footer -Print\n$e | Set-Fw16Cliche ./big.txt", out errors);
            // Only the first two commands print a result; the third fails and writes only to
            // stderr.
            Assert.Equal(new[] { "ККТ " + Id + " установлено", "ККТ " + Id + " установлено" }, output);
            Assert.Contains("Размер файла big.txt первышает 1140", errors);
            var printed = _device.WaitPrinted(from, "СПАСИБО ЗА ПОКУПКУ");
            Assert.Equal(new[] { "ООО \"РОМАШКА\"", "г. Москва, ул. Ленина, 1" }, printed.Take(2));
            // The footer text is expected at index 3 of the lines printed since from.
            Assert.Equal("СПАСИБО ЗА ПОКУПКУ", printed[3]);
        }

        [Fact]
        public void J26_CodeInfoAndUpdate()
        {
            // fw206 and fw205 differ only in build; board8 targets another board, and small
            // carries a 40000-byte image instead of 60000.
            WritePackage(Path.Combine(_folder, "fw206.draveren"), 9, 12, 206, 60000);
            WritePackage(Path.Combine(_folder, "fw205.draveren"), 9, 12, 205, 60000);
            WritePackage(Path.Combine(_folder, "board8.draveren"), 8, 12, 207, 60000);
            WritePackage(Path.Combine(_folder, "small.draveren"), 9, 12, 207, 40000);
            string errors;
            var output = Pwsh(
                "$i = Get-Fw16CodeInfo ./fw206.draveren\n\"$($i.HwCode) $($i.FwMajor) $($i.FwMinor) $($i.Author) $($i.Size) $($i.Serials) $($i.ResetRequired)\"\n" +
                "Get-Fw16CodeInfo ./small.draveren\n" +
                "$e = Open-Draveren\n$e | Update-Draveren ./board8.draveren -ErrorVariable err\n$err.FullyQualifiedErrorId", out errors);
            // The info line maps board, type and build to HwCode, FwMajor and FwMinor, while Any
            // and True come from the ushort 0 and flag 2 written by WritePackage. The board8
            // update starts, then fails with the FwUpdateError id read from -ErrorVariable.
            Assert.Equal(new[] { "9 12 206 Тесты 60000 Any True", "Начинаем обновлять ККТ " + Id + " ...", "FwUpdateError,Draveren.Automation.UpdateDraveren" }, output);
            Assert.Contains("Не ожидаемый размер файла пакета обновления", errors);
            Assert.Contains("Пакет обновления предназначен для платы 8, плата ККТ 9", errors);
            // The rejected packages leave the bench build unchanged.
            Assert.Equal(205, _device.Ecr.Info.EcrInfo.FV.FwBuild);

            output = Pwsh("$e = Open-Draveren\n$e | Update-Draveren ./fw206.draveren", out errors);
            Assert.Equal("", errors);
            // After the success message, the returned device object is formatted as a table, which
            // gives the last three lines.
            Assert.Equal(new[] { "Начинаем обновлять ККТ " + Id + " ...", "ККТ " + Id + " обновлено успешно", "ConnectionId", "------------", Id }, output);
            Assert.Equal(206, _device.Ecr.Info.EcrInfo.FV.FwBuild);
            Assert.Equal(new[] { "Logs-default" }, Directory.GetDirectories(_folder, "Logs-*").Select(Path.GetFileName));   // журнал экземпляра и после переподключения

            // назад к сборке стенда
            Pwsh("Open-Draveren | Update-Draveren ./fw205.draveren -IgnoreMinor", out errors);
            Assert.Equal("", errors);
            Assert.Equal(205, _device.Ecr.Info.EcrInfo.FV.FwBuild);
        }
    }
}
