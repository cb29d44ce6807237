/*
 * Read-only device information for the automation layer. EcrInfo runs each query through LoggedRun
 * on the shared controller and wraps the results in small adapter classes. FsInfo fetches storage
 * status and version lazily and caches them, RegInfo and ShiftInfo wrap the records passed in, and
 * FactoryInfo pairs firmware data with the format version. A new adapter is made on each property
 * read, so repeated reads query the device again.
 */
using Fs.Native;
using Draveren.Ecr;
using Draveren.Model;
using Draveren.Native;
using System;
using ParameterCode = Draveren.Native.CmdExecutor.ParameterCode;

namespace Draveren.OA
{
    public class EcrInfo : EcrContext, IEcrInfoOA
    {
        /// <summary>
        /// Ecr and LoggedRun come from the base context built on this controller.
        /// </summary>
        internal EcrInfo(EcrCtrl factory) : base(factory) { }

        /// <summary>
        /// Возвращает (кэшированное) производителя, тип и версию ККМ
        /// </summary>
        public string EcrId
        {
            get { return LoggedRun(() => Ecr.Info.EcrInfo.Id); }
        }

        /// <summary>
        /// Возвращает статус принтера
        /// </summary>
        public CmdExecutor.Status EcrStatus
        {
            get
            {
                return LoggedRun(() => Ecr.Info.EcrStatus);
            }
        }

        public IFactoryInfoOA FactoryInfo
        {
            // Reads the factory version and the format version in two calls and holds both in one
            // object.
            get { return LoggedRun(() => new FactoryInfo(Ecr.Info.FactoryInfo, Ecr.Info.FfdVersion)); }
        }

        public IShiftInfoOA ShiftInfo
        {
            // Each read calls Shift.GetInfo again; the wrapper keeps that one result.
            get { return LoggedRun(() => new ShiftInfo(Ecr.Shift.GetInfo())); }
                
        }

        /// <summary>
        /// Возвращает информацию о договоре на обслуживание ККТ
        /// </summary>
        public IRegInfoOA RegInfo
        {
            get { return LoggedRun(() => new RegInfo(Ecr.Info.RegInfo)); }
            
        }

        /// <summary>
        /// Прочитать информацию о ФН
        /// </summary>
        public IFsInfoOA FsInfo
        {    
            get
            {
                // Only the controller is captured here; the storage itself is queried when a
                // property is first read.
                return LoggedRun(() => new FsInfo(Ecr));
            }
        }


        /// <summary>
        /// Прочитать значение денежного регистра
        /// </summary>
        /// <param name="index">Код счетчика</param>
        public decimal GetRegister(ushort index)
        {
            return LoggedRun(() => Ecr.Info.GetRegister(index));
        }


        /// <summary>
        /// Прочитать значение счетчика
        /// </summary>
        /// <param name="index">Код счетчика</param>
        public ushort GetCounter(ushort index)
        {
            return LoggedRun(() => Ecr.Info.GetCounter(index));
        }

        /// <summary>
        /// Прочитать значение параметра ККМ
        /// </summary>
        /// <param name="index">Код параметра</param>
        public string GetParameter(ushort index)
        {
            // Any ushort is cast to the parameter code enum; the cast does not check the value
            // against the enum's named members.
            return LoggedRun(() => Ecr.Service.GetParameter((ParameterCode)index));
        }
    }

    class FsInfo:IFsInfoOA
    {
        EcrCtrl _ecr;
        internal FsInfo(EcrCtrl ecr)
        {
            // Throws ArgumentNullException with no parameter name when no controller is given.
            _ecr = ecr ?? throw new ArgumentNullException();
        }
        VersionData _verData;
        /// <summary>
        /// Fetched on the first access of Version or IsProduction, then reused for this object's
        /// lifetime.
        /// </summary>
        private VersionData VerData => _verData ?? (_verData = _ecr.Info.FsVersion);
        
        Fs.Native.StatusData _fsData;
        /// <summary>
        /// Alerts, FsId, LastDocNum, LastDocTime and Phase share one status read: the first of them
        /// to be read triggers it, and the rest reuse it.
        /// </summary>
        private StatusData Status => _fsData ?? (_fsData = _ecr.Info.FsStatus);
    
        AlertType IFsInfoOA.Alerts
        {
            get { return Status.Alerts; }
        }
        string IFsInfoOA.FsId
        {
            get { return Status.FsId; }
        }
        uint IFsInfoOA.LastDocNum
        {
            get { return Status.LastDocNum; }
        }

        DateTime IFsInfoOA.LastDocTime
        {
            get { return Status.LastDocTime; }
        }
        LifecyclePhaseType IFsInfoOA.Phase
        {
            get { return Status.Phase; }
        }

        string IFsInfoOA.Version
        {
            get { return VerData.Version; }
        }

        bool IFsInfoOA.IsProduction
        {
            get { return VerData.IsProduction; }
        }
        
        /// <summary>
        /// Not cached: every read asks the controller for the expiry date.
        /// </summary>
        DateTime IFsInfoOA.Expired
        {
            get { return _ecr.Info.FnDateExpiried; }
        }
    };

    /// <summary>
    /// Exposes registration fields through explicit interface members; the mode flags come from the
    /// Mode record of the wrapped info.
    /// </summary>
    class RegInfo : IRegInfoOA
    {
        private Draveren.Ecr.RegInfo _regInfo;
        private SCOptions _sco;
        internal RegInfo(Draveren.Ecr.RegInfo regInfo)
        {
            if (regInfo == null)
                throw new ArgumentNullException();
            this._regInfo = regInfo;
            // When Mode.SCO is null, a default with a null ScoId and RemotePrinter false is used
            // instead, so ScoId and ScoRemotePrinter never need a null check.
            _sco = _regInfo.Mode.SCO ?? new SCOptions() { ScoId = null, RemotePrinter = false};
        }

        string IRegInfoOA.RegId
        {
            get { return _regInfo.RegId; }
        }
        DateTime IRegInfoOA.RegDT
        {
            get { return _regInfo.DT; }
        }
        string IRegInfoOA.RegAddress
        {
            get { return _regInfo.Address; }
        }
        string IRegInfoOA.RegLocation
        {
            get { return _regInfo.Location; }
        }
        string IRegInfoOA.OfdName
        {
            get { return _regInfo.OfdName; }
        }
        string IRegInfoOA.OfdTaxId
        {
            get { return _regInfo.OfdTaxId; }
        }
        string IRegInfoOA.OwnerName
        {
            get { return _regInfo.OwnerName; }
        }
        string IRegInfoOA.OwnerTaxId
        {
            get { return _regInfo.OwnerTaxId; }
        }

        bool IRegInfoOA.SgEncrypted
        {
            get { return _regInfo.Mode.Encrypted; }
        }

        bool IRegInfoOA.SgExcise
        {
            get { return _regInfo.Mode.Excise; }
        }

        bool IRegInfoOA.SgForm
        {
            get { return _regInfo.Mode.Form; }
        }

        bool IRegInfoOA.SgGambling
        {
            get { return _regInfo.Mode.Gambling; }
        }
        bool IRegInfoOA.SgInternet
        {
            get { return _regInfo.Mode.Internet; }
        }
        bool IRegInfoOA.SgLotery
        {
            get { return _regInfo.Mode.Lotery; }
        }

        bool IRegInfoOA.SgService
        {
            get { return _regInfo.Mode.Service; }
        }

        bool IRegInfoOA.SgStandalone
        {
            get { return _regInfo.Mode.Standalone; }
        }

        bool IRegInfoOA.ScoRemotePrinter
        {
            get { return _sco.RemotePrinter; }
        }
        string IRegInfoOA.ScoId
        {
            get { return _sco.ScoId; }
        }
        AgentType IRegInfoOA.Agent
        {
            get { return _regInfo.Mode.Agent; }
        }
    }

    /// <summary>
    /// Copies nothing: each property reads the wrapped shift record, which was fetched when
    /// EcrInfo.ShiftInfo was read.
    /// </summary>
    class ShiftInfo : IShiftInfoOA
    {
        Draveren.Ecr.Shift.Info _src;
        public ShiftInfo(Draveren.Ecr.Shift.Info src)
        {
            if (src == null)
                throw new ArgumentNullException();
            _src = src;
        }


        public ushort DocCounter
        {
            get
            {
                return _src.DocCounter;
            }
        }

        public DateTime DT
        {
            get
            {
                return _src.DT;
            }
        }

        public uint LastDocNum
        {
            get
            {
                return _src.LastDocNum;
            }
        }

        public ushort Number
        {
            get
            {
                return _src.Number;
            }
        }

        public bool Opened
        {
            get
            {
                return _src.Opened;
            }
        }
    }

    class FactoryInfo : IFactoryInfoOA
    {
        FactoryVersion _fvSource;
        uint _ffdVersion;
        /// <summary>
        /// FfdVersion returns the value captured here; the three firmware values are read from the
        /// stored record.
        /// </summary>
        internal FactoryInfo(FactoryVersion fvSource, uint ffdVersion)
        {
            _fvSource = fvSource;
            _ffdVersion = ffdVersion;
        }

        public uint FfdVersion { get { return _ffdVersion; } }

        public int FwBuild { get { return _fvSource.FwBuild; } }

        public int FwType { get { return _fvSource.FwType; } }

        public int HwType { get { return _fvSource.HwType; } }
    }
}
