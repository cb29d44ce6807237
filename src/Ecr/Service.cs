using Draveren.Native;
using Fs.Native;

namespace Draveren.Ecr
{
    /// <summary>Сервисные функции ККТ</summary>
    public class Service : EcrContext
    {
        internal Service(EcrCtrl factory) : base(factory)
        {
            // The same Cliche type serves both ends; the flag selects header (true) or footer
            // (false).
            Header = new Cliche(factory, true);
            Footer = new Cliche(factory, false);
            CodeImager = new CodeImageCreator(factory);
        }

        public CodeImageCreator CodeImager { get; private set; }
        public Cliche Header { get; private set; }
        public Cliche Footer { get; private set; }
        /// <summary>
        /// Always 0.
        /// </summary>
        public int DefaultFontIndex { get { return 0; } }

        /// <summary>Начать отчёт о регистрации ККТ</summary>
        public Register BeginRegistration(EcrOperator operat)
        {
            // The Register instance only collects parameters; the document is formed by its
            // Complete().
            return LoggedRun(() => new Register(Ecr, operat, RegistrationType.Create));
        }
        /// <summary>Начать отчёт об изменении параметров регистрации (без замены ФН)</summary>
        public RegChange BeginRegChange(EcrOperator operat)
        {
            return LoggedRun(() => new RegChange(Ecr, operat));
        }
        /// <summary>Начать отчёт об изменении параметров регистрации в связи с заменой ФН</summary>
        public Register BeginChangeFs(EcrOperator operat)
        {
            return LoggedRun(() =>
            {
                var fs = Ecr.Info.FsStatus;   // ФН заменён в подключённой ККТ: чтение состояния обновляет номер ФН в Info
                return new Register(Ecr, operat, RegistrationType.ChangeFs);
            });
        }
        /// <summary>Начать отчёт о закрытии ФН</summary>
        public CloseFs BeginCloseFs(EcrOperator operat)
        {
            return LoggedRun(() => new CloseFs(Ecr, operat));
        }
        /// <summary>Начать отчёт о текущем состоянии расчетов</summary>
        public ReportFs BeginReportFs(string operatorName)
        {
            return LoggedRun(() => new ReportFs(Ecr, new EcrOperator(operatorName)));
        }

        /// <summary>Отмена открытого документа</summary>
        public void AbortDoc(CmdExecutor.DocEndMode mode = CmdExecutor.DocEndMode.Default)
        {
            LoggedRun(delegate { Commands.CmdDocAbort(mode); });
        }

        /// <summary>Значение параметра ККТ</summary>
        public string GetParameter(CmdExecutor.ParameterCode code)
        {
            return LoggedRun<string>(delegate { return Commands.CmdGetParam(code); });
        }

        /// <summary>Установка параметра ККТ</summary>
        public void SetParameter(CmdExecutor.ParameterCode code, string value)
        {
            LoggedRun(delegate { Commands.CmdSetParam(code, value); });
        }

        /// <summary>Установка платёжного средства</summary>
        public void SetTender(byte index, CmdExecutor.TenderInfo info)
        {
            LoggedRun(delegate
            {
                Commands.CmdSetTender(index, info);
                // The tender list is reloaded so Ecr.Info reflects the value just set.
                Ecr.Info.UpdateTenderList();
            });
        }

        /// <summary>Загрузка картинок (bmp, png, pim) в память принтера; те же данные, что уже загружены в эту ККТ, не загружаются</summary>
        public void LoadPictures(string[] filePaths)
        {
            LoggedRun(delegate
            {
                // The picture data is built for the printer width of this hardware: 384 when
                // HwType is 8, otherwise 576.
                byte[] data = new PictureUtilite(Ecr.LogPos).BuildPicturesData(filePaths, Ecr.Draveren.FV.HwType == 8 ? 384 : 576);
                string cacheFileName;
                // The cache is keyed by device id, so identical data is skipped only for the
                // device that already received it.
                if (!PicturesLoader.IsEcrCacheDirty(Ecr.Info.EcrInfo.Id, data, out cacheFileName))
                {
                    Ecr.LogPos.Trace("Картинки уже загружены в ККТ", EcrCtrlConfig.LogLevel.general);
                    return;
                }
                Commands.CmdLoadLogo(data);
                // The cache is saved only after the load command returns, so a failed load is not
                // recorded as loaded.
                PicturesLoader.SaveCache(data, cacheFileName);
            });
        }
    }

    /// <summary>Клише: заголовок или подвал документа</summary>
    public class Cliche : EcrContext
    {
        private readonly bool _header;

        internal Cliche(EcrCtrl factory, bool header) : base(factory)
        {
            _header = header;
        }

        public void SetText(string text)
        {
            LoggedRun(delegate { Commands.CmdSetCliche(_header, text); });
        }

        public void Print(CmdExecutor.DocEndMode mode)
        {
            LoggedRun(delegate { Commands.CmdPrintCliche(_header, mode); });
        }
    }
}
