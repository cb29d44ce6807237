using Fs.Native;
using Draveren.Ecr;
using Draveren.Model;
using System;
using System.Runtime.InteropServices;

namespace Draveren.OA
{
    /// <summary>
    /// Класс для работы с ККМ через [OLE Automation](https://en.wikipedia.org/wiki/Automation_(programming)). 
    /// </summary>
    [ComVisible(true), ProgId("Draveren.EcrCtrlOA"), Guid("760E1CBA-021A-4E14-98C3-BE57B665874D")]
    public class Ecr : IEcrCtrlOA
    {
        EcrCtrl _ecr = new EcrCtrl();

        const string _defaultOperatorName = "<каcсир>";
        EcrOperator _ecrOperator = new EcrOperator(_defaultOperatorName);

        EcrService _service;
        EcrInfo _info;
        public Ecr()
        {
            _service = new EcrService(_ecr);
            _info = new EcrInfo(_ecr);
        }

        /// <summary>
        /// Возвращает или задает текущее время часов принтера
        /// </summary>
        public DateTime Clock
        {
            get { return _ecr.Context.LoggedRun(() => _ecr.Info.Clock); }
            set { _ecr.Context.LoggedRun(() => _ecr.Info.Clock = value); }
        }

        /// <summary>
        /// Устанавливает текст заголовка чеков
        /// </summary>
        public string Header
        {
            // The exception is raised inside LoggedRun. The outer throw lets the getter compile,
            // because a void LoggedRun call yields no value to return.
            get { _ecr.Context.LoggedRun(() => { throw new NotSupportedException(); }); throw new NotSupportedException(); }
            set { _ecr.Context.LoggedRun(() => _ecr.Service.Header.SetText(value)); }
        }

        /// <summary>
        /// Устанавливает текст подвала чеков
        /// </summary>
        public string Footer
        {
            get { _ecr.Context.LoggedRun(() => { throw new NotSupportedException(); }); throw new NotSupportedException(); }
            set { _ecr.Context.LoggedRun(() => _ecr.Service.Footer.SetText(value)); }
        }

        /// <summary>
        /// Возвращает/устанавливает Ф.И.О. кассира.
        /// </summary>
        public string Operator
        {
            get { return _ecr.Context.LoggedRun(() => _ecrOperator.Name); }
            set
            {
                _ecr.Context.LoggedRun(() =>
                {
                    // The value has the form "name[\tTaxId[\tposition]]". For example, "A\t123\tB"
                    // gives name A, TaxId 123 and position B. Fields after the third are ignored,
                    // and null restores the default name.
                    var vals = (value ?? _defaultOperatorName).Split('\t');
                    // A new operator is created each time, so a TaxId or position not given is
                    // cleared rather than kept from the previous operator.
                    _ecrOperator = new EcrOperator(vals[0]);     // Наименование
                    if (vals.Length > 1)
                        _ecrOperator.TaxId = vals[1];            // ИНН
                    if (vals.Length > 2)
                        _ecrOperator.Position = vals[2];         // Должность
                });
            }
        }
        /// <summary>
        /// Кэшированный статус контрольно-кассовой техники
        /// </summary>
        public GeneralStatus Status
        {
            get { return _ecr.Context.LoggedRun(() => _ecr.Info.Status); }
        }

        /// <summary>
        /// Сервисный интерфейс для управления работой ККМ
        /// </summary>
        public IEcrServiceOA Service
        {
            get { return _service; }
        }

        /// <summary>
        /// Возвращает интерфейс доступа к информации о ККМ
        /// </summary>
        public IEcrInfoOA Info
        {
            get { return _info; }
        }

        /// <summary>
        /// Инициализация подключения к ККМ
        /// </summary>
        /// <param name="port">Номер СОМ-порта, к которому подключена ККМ</param>
        /// <param name="baudrate">Скорость обмена данными</param>
        public void Connect(int port = -1, int baudrate = 57600)
        {
            _ecr.Context.LoggedRun(() =>
            {
                // A port of 0 or below, including the default -1, initializes with "default" and
                // ignores baudrate.
                if (port > 0)
                    _ecr.Init(port, baudrate);
                else
                    _ecr.Init("default");
            });
        }

        /// <summary>
        /// Освобождает ресурсы ККМ (отключение COM-порта)
        /// </summary>
        public void Dispose()
        {
            _ecr.Context.LoggedRun(() => ((IDisposable)_ecr).Dispose());
        }

        /// <summary>
        /// Открыть смену без печати отчета
        /// </summary>
        public void OpenShift()
        {
            // The operator is taken at call time, so set Operator before opening or closing the
            // shift or starting a document.
            _ecr.Context.LoggedRun(() => _ecr.Shift.Open(_ecrOperator));
        }

        /// <summary>
        /// Закрыть смену 
        /// Внимание! напечатает отчет
        /// <remarks>Печать (или непечать) отчета о регистрации в ОФД определяется настройками ККТ. Для печати следует выполнить процедуру обслуживания с необходимыми параметрами.</remarks>
        /// </summary>
        public void CloseShift()
        {
            _ecr.Context.LoggedRun(() => _ecr.Shift.Close(_ecrOperator));
        }

        /// <summary>
        /// Напечатать отчет о регистрации ККТ в ОФД
        /// </summary>
        /// <remarks>Если не был напечатан в результате закрытия смены, можно напечатать повторно этим методом</remarks>
        public void OfdReport()
        {
            _ecr.Context.LoggedRun(() => _ecr.Service.BeginReportFs(_ecrOperator.Name).Complete());
        }


        public void XReport()
        {
            _ecr.Context.LoggedRun(() => _ecr.Shift.PrintXReport());
        }

        public void AbortOpenedDoc()
        {
            _ecr.Context.LoggedRun(() => _ecr.Service.AbortDoc(Native.CmdExecutor.DocEndMode.Default));
        }

        public INonfiscalDocOA BeginNonfiscal(object optionalRequisites = null)
        {
            return _ecr.Context.LoggedRun<NonFiscalDocument>(() => new NonFiscalDocument(_ecr.Shift.BeginNonFiscal(optionalRequisites)));
        }

        public IFiscalDocWithItemsOA BeginSale(object optionalRequisites = null)
        {
            // Income here and IncomeBack in BeginReturn are the only difference between sale and
            // return.
            return _ecr.Context.LoggedRun(() => new Receipt(_ecr.Shift.BeginReceipt(_ecrOperator, Draveren.Model.ReceiptKind.Income, optionalRequisites), _ecr));
        }

        public IFiscalDocWithItemsOA BeginReturn(object optionalRequisites = null)
        {
            return _ecr.Context.LoggedRun(() => new Receipt(_ecr.Shift.BeginReceipt(_ecrOperator, Draveren.Model.ReceiptKind.IncomeBack, optionalRequisites), _ecr));
        }
    
        public IFiscalDocWithItemsOA BeginCorr(IBeginCorrParams reason, object optionalRequisites = null)
        {
            return _ecr.Context.LoggedRun(() =>
            {
                if (reason == null)
                    throw new ArgumentNullException(nameof(reason));

                Draveren.Model.ReceiptKind kind = reason.Sign;
                // Only FFD below 3 is handled here. Taxation comes from optionalRequisites when it
                // implements IBeginReceiptParams, otherwise it is General.
                if (_ecr.Info.FfdVersion < 3u)
                {
                    TaxationType taxation =
                        optionalRequisites is IBeginReceiptParams
                        ? (optionalRequisites as IBeginReceiptParams).Taxation
                        : TaxationType.General
                    ;
                    var corr = _ecr.Shift.BeginCorrection(_ecrOperator, kind, taxation);
                    corr.Cause = new CorrectionCause()
                    {
                        DT = reason.DT,
                        Name = reason.Description,
                        Number = reason.RequestNumber
                    };

                    corr.Kind = reason.Kind;

                    // Uses the Ecr.Correction constructor, which matches the FFD-below-3 branches
                    // in Correction.
                    return new Correction(corr, _ecr);
                }
                else
                    throw new NotSupportedException("ФФД3 пока не поддерживается для OLE Automation");
            });
        }
    }
}
