/*
 * Queries the fiscal register and its fiscal storage through Ecr.Commands, with most calls wrapped
 * in LoggedRun. Several results are kept in fields after the first read: the FS expiry date, the
 * FS serial, the registration info, the FS version and the eight-entry tender table. UpdateRegInfo
 * and UpdateTenderList drop two of those caches so the next read queries the device again. Status
 * merges the device status word, FS status, FS expiry and OFD exchange state into GeneralStatus
 * flags. It reads FS data only when the NoFs bit is clear. VatGeneralInfo turns one device
 * parameter string into the active VAT percent.
 */
using System;
using System.Collections.Generic;
using Draveren.Native;
using Fs.Native;

namespace Draveren.Ecr
{
	/// <summary>Коллекция утилит для запроса сведенний от ФР и выполнения несложных операции</summary>
	public class Info : EcrContext
	{
        /// <summary>
        /// No member here clears the expiry cache, while _regInfo and _tendersList are cleared by
        /// their Update methods.
        /// </summary>
        private DateTime?             _fnnDateExpiried;
        private string                _fsId;
        private RegInfo               _regInfo;
        private VersionData           _versionData;
        private List<CmdExecutor.TenderInfo> _tendersList;

        /// <summary>
        /// Lets GetTendersList build its list in an inline delegate that is invoked on the spot.
        /// </summary>
        private delegate List<CmdExecutor.TenderInfo> TenderInfoGetter();
        /// <summary>Сведения о действующей ставке НДС</summary>
        public class VatGeneralInfo
        {
            /// <summary>Действующий процент НДС</summary>
            public readonly decimal Percent;

            /// <summary>
            /// The string is tried in four forms in turn: a byte equal to 0 or 1, a yyMMdd date, a
            /// number with a trailing percent sign, and a bare number. A value matching none of
            /// these makes decimal.Parse throw.
            /// </summary>
            internal VatGeneralInfo(string Vat_1102_1106_value)
            {
                byte percentVarient;
                DateTime dtVat18;

                //Простые значения 1 - Действует НСД=20% и 0 - 18%
                if (byte.TryParse(Vat_1102_1106_value, out percentVarient) && percentVarient <= 1)
                {
                    Percent = (percentVarient == 1) ? 20 : 18;
                    return;
                }

                //Дата перехода ставки НСД 18 => 20
                if (DateTime.TryParseExact(Vat_1102_1106_value, "yyMMdd", null, System.Globalization.DateTimeStyles.AssumeLocal, out dtVat18))
                {
                    // The date is compared with the local clock: the percent is 20 once
                    // DateTime.Now reaches it and 18 before. A six-digit string exceeds 255, so it
                    // never matches the byte branch above.
                    Percent = (DateTime.Now >= dtVat18) ? 20 : 18;
                    return;
                }
                // "10%" gives 10 here. "18" misses both earlier branches, being over 1 as a byte
                // and too short for yyMMdd, so it lands in the bare-number branch below.
                if (Vat_1102_1106_value.EndsWith("%"))
                    //Ставка НДС с процентом. Пример: 18% | 20% | 10% | 0%
                    Percent = decimal.Parse(Vat_1102_1106_value.Substring(0, Vat_1102_1106_value.Length - 1));

                //Ставка НДС числом. Пример: 18 | 20 | ...
                else
                    Percent = decimal.Parse(Vat_1102_1106_value);
            }
            /// <summary>Наименование НСД для маркированных листов - продажа/возврат 'НСД 18%'</summary>
            public string RegularName { get { return string.Format("НСД {0}%", Percent); } }
            /// <summary>Наименование НСД для сводных документов без делении по НСД  - 'НСД 18/118'</summary>
            public string IncludedName { get { return string.Format("НСД {0}/1{0}", Percent); } }
        }

        internal Info(EcrCtrl factory) : base(factory) {}

        /// <summary>Сведения о действующей ставке НДС</summary>
        internal VatGeneralInfo VatGeneral
        {
            get
            {
                // Firmware is compared as FwType * 1000 + FwBuild against 12064. With FwType 12
                // and FwBuild 65 the sum is 12065, so the device parameter is read; otherwise the
                // fixed "18%" is used.
                return new VatGeneralInfo((FactoryInfo.FwType * 1000 + FactoryInfo.FwBuild) > 12064 ? Ecr.Service.GetParameter(CmdExecutor.ParameterCode.Vat_1102_1106) : "18%");
            }
        }
        /// <summary>Информация о моделе фискального регистратора</summary>
        public CmdExecutor.EcrModelInfo EcrInfo { get { return LoggedRun<CmdExecutor.EcrModelInfo>(delegate { return Ecr.Commands.CmdGetModel(); }); } }
        /// <summary>Версия ФФД</summary>
        public uint FfdVersion { get { return _ffdVersion; } }
        /// <summary>Version и Build прошивки ККТ</summary>
        public FactoryVersion FactoryInfo { get { return Ecr.Draveren.FV; } }

        /// <summary>Текущее показание часов ККТ </summary>
        public DateTime Clock
        {
            get { return LoggedRun<DateTime>(delegate { return Ecr.Commands.CmdGetClock(); }); }
            set
            {
                LoggedRun(delegate
                {
                    Fs.Native.StatusData status;
                    // FS status is read only when NoFs is clear, so the clock can still be set on
                    // a device without storage.
                    if ((EcrStatus & Native.CmdExecutor.Status.NoFs) == 0)
                    {
                        // A time earlier than the last fiscal document is refused only when at
                        // least one document exists.
                        if ((status = FsStatus).LastDocNum > 0 && status.LastDocTime > value)
                            throw new EcrException(string.Format("Устанавливаемое время {0} не может быть ранее времени последнего ФД {1}", value, status.LastDocTime));
                    }
                    Ecr.Commands.CmdSetClock(value);
                });
            }
        }
        internal DateTime FnDateExpiried
        {
            get
            {
                // Read from the device once, then served from the field.
                if (!_fnnDateExpiried.HasValue)
                    _fnnDateExpiried = Ecr.Commands.CmdFnGetExpd();
                return _fnnDateExpiried.Value;
            }
        }
        /// <summary>Сводные флаги состояния ККТ и ФН, возможно одновременно несколько</summary>
        public GeneralStatus Status
        {
            get
            {
                return LoggedRun<GeneralStatus>(
                    delegate
                    {
                        Native.CmdExecutor.Status ecrStatus = EcrStatus;
                        // When NoFs is set, FS data is skipped. That also skips the expiry query
                        // and the pending-exchange query below.
                        Fs.Native.StatusData fsStatus = ((ecrStatus & Native.CmdExecutor.Status.NoFs) == 0) ? FsStatus : null;
                        DateTime? dtFnExpiried = (fsStatus != null) ? (DateTime?)FnDateExpiried : null;
                        GeneralStatus result = GeneralStatus.Ok;
                        // Each check ORs into result, so several flags can be reported at once;
                        // any of these five conditions marks the device inoperable.
                        if ((ecrStatus & Native.CmdExecutor.Status.NoFs) != 0 || (ecrStatus & Native.CmdExecutor.Status.FsCollision) != 0 || (ecrStatus & Native.CmdExecutor.Status.HWError) != 0 || (ecrStatus & Native.CmdExecutor.Status.FWError) != 0 || (ecrStatus & Native.CmdExecutor.Status.NoPrinter) != 0)
                            result |= GeneralStatus.InOperable;

                        if ((ecrStatus & Native.CmdExecutor.Status.ClockSet) == 0 || (ecrStatus & Native.CmdExecutor.Status.IdSet) == 0 || (ecrStatus & Native.CmdExecutor.Status.NoPrinterRespond) != 0)
                            result |= GeneralStatus.NotConfigured;

                        if ((ecrStatus & Native.CmdExecutor.Status.Registred) == 0)
                            result |= GeneralStatus.NotReg;

                        if ((ecrStatus & Native.CmdExecutor.Status.ShiftOver) != 0)
                            result |= GeneralStatus.ShiftOver;

                        if (fsStatus != null)
                        {
                            if ((fsStatus.Alerts & AlertType.AcknowledgeTimeout) != 0)
                                result |= GeneralStatus.OfdRequired;

                            // Storage counts as exhausted in the Manufactor, PostRegistred or
                            // Readonly phases, when the device reports FsBlocked, or when the
                            // expiry date is before today. Because the comparison is against
                            // today's date, storage expiring today still passes.
                            if (fsStatus.Phase == LifecyclePhaseType.Manufactor  
                                || fsStatus.Phase == LifecyclePhaseType.PostRegistred 
                                || fsStatus.Phase == LifecyclePhaseType.Readonly 
                                || (ecrStatus & Native.CmdExecutor.Status.FsBlocked) != 0 
                                || (dtFnExpiried.HasValue && dtFnExpiried.Value < DateTime.Now.Date))
                                result |= GeneralStatus.FsExhausted;

                            if (fsStatus.Phase == LifecyclePhaseType.ReadyToReg)
                                result |= GeneralStatus.FsReadyToReg;
                        }

                        if ((ecrStatus & Native.CmdExecutor.Status.ShiftOpened) != 0)
                            result |= GeneralStatus.ShiftOpened;

                        if ((ecrStatus & (Native.CmdExecutor.Status.FDocOpened | Native.CmdExecutor.Status.NDocOpened)) != 0)
                            result |= GeneralStatus.DocOpened;

                        if ((ecrStatus & Native.CmdExecutor.Status.CoverOpened) != 0)
                            result |= GeneralStatus.CoverOpened;

                        if ((ecrStatus & Native.CmdExecutor.Status.PaperOut) != 0)
                            result |= GeneralStatus.PaperOut;

                        // The short-circuit order means the OFD exchange query is only sent for
                        // present storage that is not read-only.
                        if (fsStatus != null && fsStatus.Phase != LifecyclePhaseType.Readonly && OfdStatus.HasPending)
                            result |= GeneralStatus.HasPending;

                        return result;
                    });
            }
        }
        /// <summary>Флаги состояния ККТ</summary>
        public Native.CmdExecutor.Status EcrStatus { get { return LoggedRun<Native.CmdExecutor.Status>(delegate { return Ecr.Commands.CmdGetStatus(); }); } }
        /// <summary>Флаги состояния ФН</summary>
        public Fs.Native.StatusData FsStatus
        {
            get
            {
                return LoggedRun<Fs.Native.StatusData>(
                    delegate
                    {
                        Fs.Native.StatusData result = Ecr.Commands.CmdFnGetStatus();
                        // Each full status read also refreshes the serial cached for FsId.
                        _fsId = result.FsId;
                        return result;
                    });
            }
        }
        /// <summary>Серийный номер ФН</summary>
        public string FsId { get { return LoggedRun<string>(delegate { return _fsId ?? (_fsId = Ecr.Commands.CmdFnGetStatus().FsId); }); } }
        /// <summary>Состояние обмена с ОФД</summary>
        public Fs.Native.OfdStatus OfdStatus { get { return LoggedRun<Fs.Native.OfdStatus>(delegate { return Ecr.Commands.CmdFnExchStatus(); }); } }
        /// <summary>Информация о регистрации ККТ</summary>
        public RegInfo RegInfo
        {
            get
            {
                // The result is cached even when the device is unregistered, in which case it
                // holds an empty RegInfo built from null. Calling UpdateRegInfo makes the next
                // read query the device again.
                return _regInfo ?? (_regInfo = LoggedRun<RegInfo>(delegate { return ((EcrStatus & Native.CmdExecutor.Status.Registred) != 0) ? Ecr.Commands.CmdGetRegInfo() : new RegInfo(null); }));
            }
        }
        /// <summary>Версия ПО ФН</summary>
        public VersionData FsVersion { get { return LoggedRun<VersionData>(delegate { return _versionData ?? (_versionData = Ecr.Commands.CmdFnGetVersion()); }); } }
        internal void UpdateRegInfo()
        {
            _regInfo = null;
        }
        internal bool EcrStatusOk(Native.CmdExecutor.Status onFlags, Native.CmdExecutor.Status offFlags = Native.CmdExecutor.Status.NotSpecified)
        {
            var status = EcrStatus;
            // A zero mask imposes no condition; otherwise every onFlags bit must be set and every
            // offFlags bit clear. With status bits A and B set, onFlags A|B passes, onFlags A|C
            // fails, and offFlags B fails.
            bool stOn = onFlags == 0 || (status & onFlags) == onFlags;
            bool stOff = offFlags == 0 || (status & offFlags) == 0;
            return stOn && stOff;
        }
		/// <summary>Получить состояние счётчика</summary>
        public ushort GetCounter(ushort index)
        {
            return LoggedRun<ushort>(delegate
                { return Ecr.Commands.CmdGetCounter(index); }
            );
        }
		/// <summary>Показание регистра по индексу</summary>
        public decimal GetRegister(ushort index)
        {
            return LoggedRun<decimal>(delegate
                { return Ecr.Commands.CmdGetRegister(index); }
            );
        }
		/// <summary>Получить конфигурацию платежных типов из ФР</summary>
        public IEnumerable<CmdExecutor.TenderInfo> GetTendersList()
        {
            return LoggedRun<List<CmdExecutor.TenderInfo>>(delegate 
                {
                    // The delegate runs only while nothing is cached. Later calls return the same
                    // list instance, so a caller that modifies it changes the cache.
                    return _tendersList ?? (_tendersList = ((TenderInfoGetter) delegate
                        {
                            List<CmdExecutor.TenderInfo> result = new List<CmdExecutor.TenderInfo>();
                            // Reads slots 0 through 7 with one device command each, so the list
                            // has eight entries whose positions match the tender codes used as
                            // indexes in _fillModel.
                            for (byte i = 0; i < 8; ++i)
                                result.Add(Ecr.Commands.CmdGetTender(i));

                            return result;
                        })());
                    });
        }
        internal void UpdateTenderList()
        {
            // The next GetTendersList call re-reads all eight slots.
            _tendersList = null;
        }
    }
}
