/*
 * Runs fiscal-storage job scenarios, each on its own device fixture, and puts the shared fixture's
 * configuration back after every test. Tests register through the Register helper and then drive
 * shifts, re-registration, storage closing and replacement, correction receipts and the
 * data-operator exchange. They do this through EcrCtrl, an OA.Ecr automation client or the storage
 * interfaces directly. Checks cover fiscal document numbers, registration data, printed lines and
 * archive records. Printed output is checked by reading the fixture's printed counter before an
 * action and then waiting for an expected line that appears after that point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Draveren.Ecr;
using Draveren.Model;
using Draveren.Native;
using Fs.Native;
using Xunit;

namespace Draveren.Tests
{
    /// <summary>Задания J4, J5, J6, J8, J13, J16, J19, J21, J31 с документами ФН; каждый тест - на своём стенде с новым ФН</summary>
    [Collection("Device")]
    public class FnJobsTests : IDisposable
    {
        /// <summary>
        /// Fixture injected by the Device collection; this class only uses its Settings, to restore
        /// the saved configuration in Dispose.
        /// </summary>
        private readonly DeviceFixture _shared;
        /// <summary>
        /// Created per test instance, and xUnit builds a new instance for every test, so each test
        /// starts on an unregistered storage.
        /// </summary>
        private readonly DeviceFixture _device;
        private readonly EcrOperator _cashier = new EcrOperator("Иванов И.И.") { TaxId = "500100732259" };

        public FnJobsTests(DeviceFixture shared)
        {
            _shared = shared;
            _device = new DeviceFixture();
        }

        /// <summary>
        /// The per-test fixture goes first; then the configuration is set back to the shared
        /// fixture's settings, so later tests in the collection see that configuration again.
        /// </summary>
        public void Dispose()
        {
            _device.Dispose();
            Properties.Settings.Default.EcrConfig = _shared.Settings;
        }

        private EcrCtrl Ecr { get { return _device.Ecr; } }

        /// <summary>
        /// Sets general plus revenue taxation, encryption and excise mode, the location and the
        /// data operator name; owner, address and other fields come from the fixture's
        /// BeginRegistration. On a fresh storage the returned requisites belong to document 1.
        /// </summary>
        private IFiscalRequisite Register()
        {
            var reg = _device.BeginRegistration(_cashier, TaxationType.General | TaxationType.Revenue);
            reg.Location = "Магазин";
            reg.Mode.Encrypted = true;
            reg.Mode.Excise = true;
            reg.OfdName = "ООО ОФД";
            return reg.Complete();
        }

        [Fact]
        public void J5_Registration_J4_J21_RegInfo_FsInfo()
        {
            // Before registration no fiscal document can be formed, so even opening a shift must
            // fail with the registration-data message.
            var ex = Assert.Throws<EcrException>(() => Ecr.Shift.Open(_cashier));
            Assert.Equal("Для формирования ФД необходимы данные регистрации ККТ", ex.Message);

            // Counter taken before registering, so WaitPrinted only searches output produced from
            // the registration onwards.
            int from = _device.Printed;
            IFiscalRequisite fd = Register();
            Assert.Equal(1u, fd.FiscalNumber);
            _device.WaitPrinted(from, "ФН 9999078900012345 ФД 1 ФП " + fd.FiscalSignature);

            // Only Location, OfdName, the taxations and the modes were set in Register; every
            // other expected value here has to come from the fixture's registration setup.
            var ri = Ecr.Info.RegInfo;
            Assert.Equal(new[] { "0000000001012345", "7700000000", "ООО Ромашка", "г. Москва, ул. Ленина, 1", "Магазин", "7704358518", "ООО ОФД" },
                new[] { ri.RegId, ri.OwnerTaxId, ri.OwnerName, ri.Address, ri.Location, ri.OfdTaxId, ri.OfdName });
            Assert.Equal(TaxationType.General | TaxationType.Revenue, ri.Taxations);
            Assert.True(ri.Mode.Encrypted && ri.Mode.Excise && !ri.Mode.Standalone && !ri.Mode.Gambling && ri.Mode.SCO == null);
            // Right after registration the registration report is the single message queued for
            // the data operator.
            Assert.Equal(1, Ecr.Info.OfdStatus.MessageCount);

            // Same state read through the automation client, which opens its own connection and is
            // disposed in finally even when an assertion fails.
            var oa = new OA.Ecr();
            oa.Connect();
            try
            {
                IEcrInfoOA info = oa.Info;
                Assert.Equal(new[] { "0000000001012345", "ООО Ромашка", "7700000000" }, new[] { info.RegInfo.RegId, info.RegInfo.OwnerName, info.RegInfo.OwnerTaxId });
                Assert.True(info.RegInfo.SgEncrypted && info.RegInfo.SgExcise);
                Assert.Equal(new object[] { LifecyclePhaseType.Registered, 1u }, new object[] { info.FsInfo.Phase, info.FsInfo.LastDocNum });
                // Masking EcrStatus keeps only the registered bit, so other status bits set at
                // this moment do not affect the check.
                Assert.Equal(CmdExecutor.Status.Registred, info.EcrStatus & CmdExecutor.Status.Registred);
            }
            finally
            {
                oa.Dispose();
            }
        }

        [Fact]
        public void J5_RegChange()
        {
            Register();
            // A change with no altered field is refused without using a document number: the
            // owner-name change that follows still becomes document 2.
            var ex = Assert.Throws<EcrException>(() => Ecr.Service.BeginRegChange(_cashier).Complete());
            Assert.Equal("Параметры регистрации не были изменены", ex.Message);

            var change = Ecr.Service.BeginRegChange(_cashier);
            change.OwnerName = "ООО Ромашка-2";
            Assert.Equal(2u, change.Complete().FiscalNumber);
            Assert.Equal("ООО Ромашка-2", Ecr.Info.RegInfo.OwnerName);
            // Fields the change did not touch keep their registered values.
            Assert.Equal("7704358518", Ecr.Info.RegInfo.OfdTaxId);

            // ФФД 1.1: причина перерегистрации - и при смене одного шифрования
            Ecr.Service.SetParameter(CmdExecutor.ParameterCode.FfdVersion, "3");
            // After the format version is switched, a second EcrCtrl is opened on the fixture's
            // connection; the encryption-only change goes through it and becomes document 3.
            using (var ecr = new EcrCtrl())
            {
                ecr.Init(_device.Connection);
                change = ecr.Service.BeginRegChange(_cashier);
                change.Mode.Encrypted = false;
                Assert.Equal(3u, change.Complete().FiscalNumber);
                Assert.False(ecr.Info.RegInfo.Mode.Encrypted);
            }
        }

        [Fact]
        public void J5_CloseFs_ChangeFs()
        {
            Register();
            // Closing the storage moves it to the post-registration phase, in which opening a
            // shift is refused by storage state.
            Ecr.Service.BeginCloseFs(_cashier).Complete();
            Assert.Equal(LifecyclePhaseType.PostRegistred, Ecr.Info.FsStatus.Phase);
            Assert.Equal("Неверное состояние ФН", Assert.Throws<EcrException>(() => Ecr.Shift.Open(_cashier)).Message);

            // Replacement is detected by polling the storage id up to 50 times at 100 ms, about
            // five seconds; the loop stops early once the id differs, and the phase check follows
            // either way.
            _device.ReplaceFn();
            for (int i = 0; i < 50 && Ecr.Info.FsStatus.FsId == "9999078900012345"; i++)
                Thread.Sleep(100);
            Assert.Equal(LifecyclePhaseType.ReadyToReg, Ecr.Info.FsStatus.Phase);

            // Registering the replacement storage numbers documents from 1 again, while the
            // registration number stays the same.
            Assert.Equal(1u, Ecr.Service.BeginChangeFs(_cashier).Complete().FiscalNumber);
            StatusData fs = Ecr.Info.FsStatus;
            Assert.Equal(new object[] { LifecyclePhaseType.Registered, "9999078900012346" }, new object[] { fs.Phase, fs.FsId });
            Assert.Equal("0000000001012345", Ecr.Info.RegInfo.RegId);
        }

        [Fact]
        public void J6_J16_Shift_OfdReport_J13()
        {
            Register();
            var oa = new OA.Ecr();
            oa.Connect();
            try
            {
                int from = _device.Printed;
                // The automation client opens shift 1; a second open in the same shift is refused
                // by storage state.
                oa.OpenShift();
                _device.WaitPrinted(from, "Смена № 1");
                Assert.Equal("Неверное состояние ФН", Assert.Throws<EcrException>(() => oa.OpenShift()).Message);

                from = _device.Printed;
                oa.OfdReport();
                // The count of two covers registration and shift opening. With this report, the
                // state report from BeginReportFs and the closing, the shift ends at document 5,
                // as asserted below.
                _device.WaitPrinted(from, "Непереданных ФД: 2");
                Ecr.Service.BeginReportFs(_cashier.Name).Complete();

                oa.CloseShift();
                Shift.Info shift = Ecr.Shift.GetInfo();
                Assert.False(shift.Opened);
                Assert.Equal(1, shift.Number);
                Assert.Equal(5u, shift.LastDocNum);
            }
            finally
            {
                oa.Dispose();
            }
        }

        [Fact]
        public void J19_J8_Correction()
        {
            Register();
            Ecr.Shift.Open(_cashier);

            // A cash tender of 90 against an amount of 100 does not cover the correction, so
            // Complete must throw.
            var bad = Ecr.Shift.BeginCorrection(_cashier, ReceiptKind.Income, TaxationType.General);
            bad.AddAmount(VatCode.Vat18, 100);
            bad.AddTender(CmdExecutor.TenderCode.Cash, 90);
            Assert.Throws<EcrException>(() => bad.Complete());

            // With the rate printed as a number, Vat18 shows as 20%, and the tax inside 100 is 100
            // × 20 / 120 = 16.67, as the printed line checks.
            Ecr.Service.SetParameter(CmdExecutor.ParameterCode.Vat_1102_1106, "20");   // ставка НДС числом
            var corr = Ecr.Shift.BeginCorrection(_cashier, ReceiptKind.Income, TaxationType.General);
            corr.Cause = new CorrectionCause { Name = "Предписание", Number = "12", DT = DateTime.Today };
            corr.Kind = CorrectionKind.Request;
            corr.AddAmount(VatCode.Vat18, 100);
            corr.AddTender(CmdExecutor.TenderCode.Cash, 100);
            int from = _device.Printed;
            IFiscalRequisite fd = corr.Complete();
            // The refused correction used no number: this one is document 3, after registration
            // (1) and shift opening (2), and receipt 1 of the shift.
            Assert.Equal(new[] { 3u, 1u }, new[] { fd.FiscalNumber, (uint)fd.Number });
            Assert.Contains(_device.WaitPrinted(from, "ФД 3 ФП"), l => l.EndsWith("сумма НДС чека по ставке 20%:[16.67]"));

            ArchiveDoc doc;
            // The document is read straight from the storage archive rather than through the
            // controller. Totals there are in hundredths, so 100 is stored as 10000.
            Assert.Equal(FsAnswer.Success, ((IArchive)Ecr.Draveren.FsDirect).GetDocument(3, out doc));
            var rec = (ArcReceipt)doc.Data;
            Assert.Equal(FiscalDocumentTag.ReceiptCorrection, doc.TlvTag);
            Assert.Equal(new object[] { ReceiptKind.Income, 10000ul, fd.FiscalSignature }, new object[] { rec.Operation, rec.Total, rec.Freq.FiscalSignature });
        }

        [Fact]
        public void J31_OfdExchange()
        {
            Register();
            Ecr.Shift.Open(_cashier);
            Ecr.Service.BeginReportFs(_cashier.Name).Complete();
            IFiscalStorage fdm = Ecr.Fdm;
            // Once the link is marked as up, GetPending hands out queued documents one at a time,
            // in number order, until it returns false.
            fdm.OfdConnected = true;

            byte[] container;
            uint fd;
            var acknowledged = new List<uint>();
            while (fdm.GetPending(out container, out fd))
            {
                // квитанция стенда: номер ФН, номер ФД и ФП из сообщения
                byte[] answer = container.Take(24).ToArray();
                // For document 1 only, a copy with byte 16 incremented is rejected first. The
                // queue still holds all three messages afterwards, and the unchanged receipt is
                // then accepted.
                if (fd == 1)
                {
                    byte[] wrong = (byte[])answer.Clone();
                    wrong[16]++;
                    Assert.Contains("Неверный номер ФД", Assert.Throws<EcrException>(() => fdm.PutAcknowledge(fd, wrong)).Message);
                    Assert.Equal(3, Ecr.Info.OfdStatus.MessageCount);
                }
                // Each accepted receipt returns a message for the register, and the document
                // number is recorded to check the order.
                Assert.IsType<OfdMessageToKkt>(fdm.PutAcknowledge(fd, answer));
                acknowledged.Add(fd);
            }
            // Three documents were queued: registration, shift opening and the state report.
            Assert.Equal(new[] { 1u, 2u, 3u }, acknowledged);
            Assert.False(Ecr.Info.OfdStatus.HasPending);
        }
    }
}
