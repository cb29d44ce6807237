/*
 * Exposes a COM-visible cash-register add-in whose public methods are published to the host under
 * the names given in their Expose attributes. It keeps a table of opened device controllers keyed
 * by the device id the register reports. Open creates and registers a controller, and Close
 * disposes it. Every other device method resolves its controller and runs its work through
 * _safeRun, which records any exception in _lastError for GetLastError to report. Inputs and
 * outputs cross the boundary as XML strings handled by XS.Ser and XS.Deser. Connection settings
 * are set through SetParameter before Open reads them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using Fs.Native;
using Draveren.Ecr;
using Draveren.Model;

namespace Draveren.OneC
{
    /// <summary>
    /// COM registers the component under this Guid and ProgId, and the host finds it by them, so
    /// changing either breaks existing lookups.
    /// </summary>
    [Guid("361D58B2-A268-451A-BA70-B49C1CDADABF")]
    [ProgId("AddIn.Fw16Ecr")]
    [ComVisible(true)]
    public class Ecr : ComponentBase
    {
        /// <summary>
        /// Holds the most recent failure for GetLastError. Open, Close, DeviceTest and _safeRun
        /// clear it on entry, so after one of them succeeds no error is reported. GetParameters and
        /// SetParameter only set it on failure and never clear it, so an older error survives their
        /// success.
        /// </summary>
        private ErrorInfo _lastError;

        /// <summary>
        /// Key of the connection-string entry in SettingValues and in the _settings table. Open
        /// reads the value stored under it.
        /// </summary>
        private const string _snConnectionString = "ConnectionString";

        /// <summary>
        /// Key of the log-directory entry in the _settings table, where it is marked read-only.
        /// </summary>
        private const string _snLogRoot = "LogRoot";

        /// <summary>
        /// Current parameter values, created from the _settings defaults on first access through
        /// SettingValues.
        /// </summary>
        private Dictionary<string, object> _settingValues;

        /// <summary>
        /// Resolves a device id to its open controller. Close and _safeRun use it, so an unknown id
        /// becomes a thrown exception that their callers turn into a false result with the id in
        /// the message. A null id makes the dictionary lookup itself throw.
        /// </summary>
        private EcrCtrl _getInstance(string id)
        {
            if (_instances.ContainsKey(id))
            {
                return _instances[id];
            }
            else
            {
                throw new Exception("Unknown DeviceID: " + id);
            }
        }

        /// <summary>
        /// Maps the id that Open read from the register to the controller that owns the connection,
        /// one entry per physical device. Close removes the entry and disposes the controller.
        /// </summary>
        private Dictionary<string, EcrCtrl> _instances = new Dictionary<string, EcrCtrl>();

        public Ecr()
            : base()
        {
        }

        #region Common and utilities

        protected override string ComponentName
        {
            get { return "Fw16Ecr"; }
        }

        // Про драйвер
        [Expose("ПолучитьНомерВерсии")]
        public string GetVersion()
        {
            // Reads the file version resource of the assembly file this code is loaded from, not
            // the assembly version attribute.
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion.ToString();
        }

        /// <summary>
        /// Fills fixed descriptive values for the host and always returns true. Nothing here
        /// depends on a connected device.
        /// </summary>
        [Expose("ПолучитьОписание")]
        public bool GetDescription([Expose("Наименование")] out string Name
                                 , [Expose("Описание")] out string Description
                                 , [Expose("ТипОборудования")] out string EquipmentType
                                 , [Expose("РевизияИнтерфейса")] out int InterfaceRevision
                                 , [Expose("ИнтеграционнаяБиблиотека")] out bool IntegrationLibrary
                                 , [Expose("ОсновнойДрайверУстановлен")] out bool MainDriverInstalled
                                 , [Expose("URLCкачивания")] out string DownloadURL)
        {
            Name = "Draveren";
            Description = "Вендор ККТ для  54-ФЗ: FP410-Ф, FP510-Ф, SKYPOS, SKYPOS-mini";
            EquipmentType = "ККТ";
            InterfaceRevision = 2005;
            IntegrationLibrary = false;
            MainDriverInstalled = true;
            DownloadURL = "http://soft.vendor.example";
            return true;
        }

        /// <summary>
        /// Returns 0 with the text "Нет ошибок" when nothing has been recorded. Otherwise it
        /// returns the code and message of the last ErrorInfo, which stays until a later call
        /// resets or replaces it.
        /// </summary>
        [Expose("ПолучитьОшибку")]
        public int GetLastError([Expose("ОписаниеОшибки")] out string ErrorDescription)
        {
            if (_lastError == null)
            {
                ErrorDescription = "Нет ошибок";
                return 0;
            }
            ErrorDescription = _lastError.Message;
            return _lastError.Code;
        }

        // Получает словарь значений свойств компоненты перед вызовом методов.
        protected Dictionary<string, object> SettingValues
        {
            // Lazily builds the value dictionary on first use. Every parameter starts at its
            // DefaultValue, and later SetParameter calls overwrite entries in the same instance.
            get { return _settingValues ?? (_settingValues = DefaultSettings()); }
        }

        // Возвращает семейство параметров компоненты в форме словаря со значениями по умолчанию.
        private static Dictionary<string, object> DefaultSettings()
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            // One entry per Parameter. Dictionary.Add throws on a repeated name, so the names in
            // _settings must stay distinct.
            foreach (Parameter item in _settings)
            {
                values.Add(item.Name, item.DefaultValue);
            }
            return values;
        }

        // Получить таблицу параметров. Используется для передачи параметров при
        // смене формы параметров компоненты для правильно отображения первой формы
        // пользователю.
        [Expose("ПолучитьПараметры")]
        public bool GetParameters([Expose("ТаблицаПараметров")] out string TableParameters)
        {
            bool rc = true;
            try
            {
                // Serializes the static parameter definitions (captions, names, defaults, types)
                // under a "Settings" root. Values changed through SetParameter are not reflected
                // here.
                TableParameters = XS.Ser(_settings, "Settings");
            }
            catch (Exception e)
            {
                _lastError = new ErrorInfo(e);
                TableParameters = null;
                rc = false;
            }
            return rc;
        }

        // Установить параметр. Используется для передачи данных из первой формы...
        [Expose("УстановитьПараметр")]
        public bool SetParameter([Expose("Имя")] string Name, [Expose("Значение")] object Value)
        {
            bool rc = true;
            try
            {
                // The indexer adds or overwrites, so names that _settings does not define are
                // accepted and stored too. A null ConnectionString value is stored here but makes
                // Open fail later when it calls ToString on it.
                SettingValues[Name] = Value;
            }
            catch (Exception e)
            {
                _lastError = new ErrorInfo(e);
                rc = false;
            }
            return rc;
        }
        #endregion

        #region Тестовая часть

        // Обязательный метод.
        //
        // Выходные параметры:
        //         DeviceID: "string"
        // Возвращаемое значение:
        //         Boolean - True - успешное завершение 
        //                 - False - при ошибке (Последняя ошибка сохраняется,
        //                           доступна при вызове метода "ПолучитьОшибку")
        [Expose("Подключить")]
        public bool Open([Expose("ИДУстройства")] out string DeviceID)
        {
            bool rc = true;
            DeviceID = null;
            // Cleared first, so a successful Open leaves GetLastError reporting no error.
            _lastError = null;
            try
            {
                EcrCtrl ecr = new EcrCtrl();
                // The log root must be set before Init, because Init is the first call that uses
                // the controller.
                ecr.CommonSettings.LogRoot = LogRoot;
                ecr.Init(SettingValues[_snConnectionString].ToString());

                // GetDataKKT maps version 1 to "1.0", 2 to "1.0.5" and 3 to "1.1". This check
                // therefore rejects a register that reports only 1.0.
                if (ecr.Info.FfdVersion < 2)
                {
                    // The controller is not stored yet, so it is disposed here before the failure
                    // is raised.
                    ecr.Dispose();
                    throw new Exception("ККТ не поддерживает версию ФФД 1.05");
                }

                // Успешное завершение
                DeviceID = ecr.Info.EcrInfo.Id;

                // Opening the same device twice would give a second controller for one id. The new
                // controller is disposed and the call fails, leaving the first entry in place.
                if (_instances.ContainsKey(DeviceID))
                {
                    ecr.Dispose();
                    throw new Exception("Already opened");
                }

                _instances.Add(DeviceID, ecr);
            }
            catch (Exception e)
            {
                _lastError = new ErrorInfo(e);
                rc = false;
            }
            return rc;
        }

        // Обязательный метод.
        //
        // Входные параметры:
        //         DeviceID : "string"
        // Выходные параметры:
        //         Нет
        // Возвращаемое значение:
        //         Boolean - True - успешное завершение 
        //                 - False - при ошибке (Последняя ошибка сохраняется,
        //                           доступна при вызове метода "ПолучитьОшибку")
        [Expose("Отключить")]
        public bool Close([Expose("ИДУстройства")] string DeviceID)
        {
            // Cleared so a successful close reports no error.
            _lastError = null;
            try
            {
                // An unknown id throws inside the lookup, so Close returns false and nothing is
                // removed.
                EcrCtrl ecr = _getInstance(DeviceID);
                // The entry is removed before Dispose, so the id is released even if Dispose
                // throws.
                _instances.Remove(DeviceID);
                ecr.Dispose();
                return true;
            }
            catch (Exception e)
            {
                _lastError = new ErrorInfo(e);
                return false;
            }
        }


        // Обязательный метод.
        //
        // Входные параметры:
        //         Нет
        // Выходные параметры:
        //         Description: "описание ошибки"
        // Возвращаемое значение:
        //         Boolean – True – оборудование работоспособно; 
        //                 – False – оборудование неисправно
        [Expose("ТестУстройства")]
        public bool DeviceTest([Expose("Описание")] out string Description, [Expose("АктивированДемоРежим")] out string DemoModeIsActivated)
        {
            _lastError = null;
            // Default text kept only if a path leaves rc false without reaching the message
            // assignment below.
            Description = "Нечего не получилось...";
            DemoModeIsActivated = null;
            bool rc = false;

            try
            {
                string deviceId;
                // Uses its own Open/Close pair rather than an existing instance. If the device is
                // already open under the same id, Open fails with "Already opened".
                if (Open(out deviceId))
                {
                    const string Eol = "\n";
                    // Each line is 40 characters plus a newline: a border of '=' or a row of
                    // spaces framing the QR code.
                    string border = new String('=', 40) + Eol;
                    string blankLine = new String(' ', 40) + Eol;

                    // The package is built in code, serialized to XML and passed through the
                    // public PrintTextDocument, so the test follows the same parsing and printing
                    // path as the host.
                    if (PrintTextDocument(deviceId, XS.Ser(
                        new DocumentPackage
                        {
                            Positions = new PackagePosition[]
                        {
                            new TextPostion { Text = border },
                            new TextPostion { Text = blankLine},
                            new TextPostion { Text = blankLine},

                            new BarcodePostion { Barcode = "http://www.vendor.example", BarcodeType = BarcodeKind.QR },

                            new TextPostion { Text = blankLine },
                            new TextPostion { Text = blankLine},
                            new TextPostion { Text = border}
                        }
                        })))
                    {
                        Description = "ККТ напечатала нефискальный документ";
                        rc = true;
                    }
                    // Close resets _lastError, so the print error is saved first.
                    ErrorInfo printError = _lastError;
                    Close(deviceId);
                    // If Close succeeded but printing failed, the print error is put back. If
                    // Close failed, its own error is kept instead.
                    if (!rc && _lastError == null)
                    {
                        _lastError = printError;
                    }
                }
            }
            catch (Exception e)
            {
                _lastError = new ErrorInfo(e);
            }
            // On failure the description becomes the recorded error message, set by Open, by the
            // print or close step, or by the catch below.
            if (!rc)
            {
                Description = _lastError.Message;
            }
            return rc;
        }

        // Получить семейство дополнительных действий для тестовой части.
        //
        // Параметры:
        //      TableActions:       "<Actions/>"
        // Результат: False - если ошибка.
        [Expose("ПолучитьДополнительныеДействия")]
        public bool GetAdditionalActions([Expose("ТаблицаДействий")] out string TableActions)
        {
            // Reports an empty action table and returns false. DoAdditionalAction likewise returns
            // false for any action name.
            TableActions = "<Actions/>";
            return false;
        }

        [Expose("ВыполнитьДополнительноеДействие")]
        public bool DoAdditionalAction([Expose("ИмяДействия")] string ActionName)
        {
            return false;
        }

        #endregion

        #region ККТ

        /// <summary>
        /// Common wrapper for device calls. It clears _lastError, resolves the controller and
        /// brackets the action with ENTER and EXIT trace lines tagged with the calling method's
        /// name. It returns true only if the action finishes without throwing. Any exception is
        /// stored in _lastError and also traced when a controller was found. Callers copy results
        /// out of the lambda themselves.
        /// </summary>
        private bool _safeRun(string deviceId, CompAction action)
        {
            EcrCtrl ecr = null;
            _lastError = null;
            // Fallback mark without a method name, used if building the stack frame below throws.
            var traceMark = "~~~" + GetType().FullName + "~~~";
            try
            {
                // Frame 1 is the public method that called _safeRun, so the mark reads, for
                // example, "~~~Draveren.OneC.Ecr:GetDataKKT~~~".
                var sf = new StackFrame(1);
                traceMark = "~~~" + GetType().FullName + ":" + sf.GetMethod()?.Name + "~~~";
                ecr = _getInstance(deviceId);
                ecr.Trace(traceMark + " ENTER");
                action(ecr);
                return true;
            }
            catch (Exception e)
            {
                _lastError = new ErrorInfo(e);
                // ecr is still null when the id lookup failed, and then nothing is traced because
                // there is no controller to trace to.
                if (ecr != null)
                {
                    ecr.Trace(e.ToString());
                }
                return false;
            }
            finally
            {
                // EXIT is traced on both success and failure, once the controller was resolved.
                if (ecr != null)
                {
                    ecr.Trace(traceMark + " EXIT");
                }
            }
        }

        [Expose("ПолучитьПараметрыККТ")]
        public bool GetDataKKT([Expose("ИДУстройства")] string DeviceId, [Expose("ТаблицаПараметровККТ")] out string TableParametersKKT)
        {
            // Created outside the lambda so Fiscal starts false. The lambda fills it only when the
            // device answers.
            var tp = new TableParametersEcr()
            {
                Fiscal = false
            };
            // Stays null if _safeRun fails, so the output table is null together with a false
            // result.
            string xml = null;
            bool rc = _safeRun(DeviceId, ecr =>
            {
                tp.KKTSerialNumber = ecr.Info.EcrInfo.Id;
                tp.FNSerialNumber = ecr.Info.FsId;
                // The register counts as fiscal when the NotReg bit of its general status is
                // clear.
                tp.Fiscal = (ecr.Info.Status & GeneralStatus.NotReg) == 0;

                var ver = ecr.Info.FfdVersion;
                // Both strings come from the one version number. For example, 2 gives "1.0" for
                // the storage and "1.0.5" for the register, and any value other than 1, 2 or 3
                // gives "?.?".
                tp.FFDVersionFN = ver == 1 || ver == 2 ? "1.0" : ver == 3 ? "1.1" : "?.?";
                tp.FFDVersionKKT = ver == 3 ? "1.1" : ver == 2 ? "1.0.5" : ver == 1 ? "1.0" : "?.?";

                // Registration details are filled only for a fiscal register. Otherwise they keep
                // their defaults in the XML.
                if (tp.Fiscal)
                {
                    var ri = ecr.Info.RegInfo;
                    tp.KKTNumber = ri.RegId;
                    // Local mode writes the registration time as local time with its UTC offset.
                    tp.xmlstrDT = XmlConvert.ToString(ri.DT, XmlDateTimeSerializationMode.Local);
                    tp.OrganizationName = ri.OwnerName;
                    tp.VATIN = ri.OwnerTaxId;
                    tp.AddressSettle = ri.Address;
                    tp.PlaceSettle = ri.Location;
                    // The taxation flags become a list of set bit positions. For example, bits 0
                    // and 2 give "0,2", the same format FillRegBase parses back.
                    tp.TaxVariant = FlaggedEnumToString(ri.Taxations);
                    tp.OfflineMode = ri.Mode.Standalone;
                    tp.DataEncryption = ri.Mode.Encrypted;
                    tp.ServiceSign = ri.Mode.Service;
                    tp.SaleExcisableGoods = ri.Mode.Excise;
                    tp.SignOfGambling = ri.Mode.Gambling;
                    tp.SignOfLottery = ri.Mode.Lotery;
                    tp.SignOfAgent = FlaggedEnumToString(ri.Mode.Agent);
                    tp.BSOSing = ri.Mode.Form;
                    tp.CalcOnlineSign = ri.Mode.Internet;
                    // Without SCO options the remote-printer flag is false, the automatic mode is
                    // false and the automatic number is null.
                    tp.PrinterAutomatic = ri.Mode.SCO?.RemotePrinter ?? false;
                    tp.AutomaticMode = ri.Mode.SCO != null;
                    tp.AutomaticNumber = ri.Mode.SCO?.ScoId;

                    tp.OFDOrganizationName = ri.OfdName;
                    tp.OFDVATIN = ri.OfdTaxId;
                    tp.SenderEmail = ri.SenderAddress;
                }

                // The XML is traced as well, so the device log shows exactly what the host
                // received.
                xml = XS.Ser(tp, null);
                ecr.Trace(xml);
            });
            TableParametersKKT = xml;
            return rc;
        }


        // Операции с фискальным накопителем
        [Expose("ОперацияФН")]
        public bool OperationFN([Expose("ИДУстройства")] string DeviceId
            , [Expose("ТипОперации")] int OperationType
            , [Expose("ПараметрыФискализации")] string ParametersFiscal)
        {
            return _safeRun(DeviceId, ecr =>
            {
                // Parsed for every operation type, including closing, which uses only the cashier,
                // so the input must deserialize in all cases.
                var par = XS.Deser<ParametersFiscal>(ParametersFiscal);
                var cashier = new EcrOperator(par.CashierName)
                {
                    TaxId = par.CashierVATIN
                };
                switch (OperationType)
                {
                    // Type 1 is a new registration. FillRegDoc adds the registration id and tax id
                    // on top of the shared fields.
                    case 1:
                        {
                            Register reg = ecr.Service.BeginRegistration(cashier);
                            FillRegDoc(reg, par);
                            reg.Complete();
                        }
                        break;
                    case 2:
                        {
                            RegBase reg;
                            // Type 2 is a change of registration. Reason code 1 starts a storage
                            // replacement, and any other code starts a plain change. Both get only
                            // the shared fields.
                            if (par.ReasonCode != 1)
                            {
                                reg = ecr.Service.BeginRegChange(cashier);
                            }
                            else
                            {
                                reg = ecr.Service.BeginChangeFs(cashier);
                            }
                            FillRegBase(reg, par);
                            reg.Complete();
                        }
                        break;
                    // Type 3 closes the fiscal storage without further data. Any other type value
                    // does nothing, and the call still returns true.
                    case 3:
                        {
                            var reg = ecr.Service.BeginCloseFs(cashier);
                            reg.Complete();
                        }
                        break;
                }
            });
        }

        [Expose("ОткрытьСмену")]
        public bool OpenShift([Expose("ИДУстройства")] string DeviceId
            , [Expose("ВходныеПараметры")] string InputParameters
            , [Expose("ВыходныеПараметры")] out string OutputParameters
            , [Expose("НомерСмены")] out int SessionNumber
            , [Expose("НомерДокумента")] out int DocumentNumber)
        {
            // Defaults returned on failure: null output and -1 numbers.
            OutputParameters = null;
            SessionNumber = -1;
            DocumentNumber = -1;
            StatusData fsst = null;
            Shift.Info shiftInfo = null;

            bool rc = _safeRun(DeviceId, ecr =>
            {
                DocIn input = XS.Deser<DocIn>(InputParameters);
                var cashier = new EcrOperator(input.CashierName)
                {
                    TaxId = input.CashierTaxId
                };

                // Shift info and storage status are read after opening, so the numbers describe
                // the new shift.
                ecr.Shift.Open(cashier);

                shiftInfo = ecr.Commands.CmdGetShiftInfo();
                fsst = ecr.Info.FsStatus;
            });
            if (rc)
            {
                // Built outside the lambda and only when rc is true, so fsst and shiftInfo are set
                // by then.
                var output = new OpenShiftOut()
                {
                    UrgentReplacementFN = (fsst.Alerts & AlertType.TreeDayToTheEnd) != 0,
                    ResourcesExhaustionFN = (fsst.Alerts & AlertType.OneMonthToTheEnd) != 0,
                    MemoryOverflowFN = (fsst.Alerts & AlertType.ArchiveNearFull) != 0,
                    OFDtimeout = (fsst.Alerts & AlertType.AcknowledgeTimeout) != 0
                };

                OutputParameters = XS.Ser(output, null);
                SessionNumber = shiftInfo.Number;
                // LastDocNum is narrowed to int for the host's numeric output.
                DocumentNumber = (int)shiftInfo.LastDocNum;
            }
            return rc;
        }

        [Expose("ЗакрытьСмену")]
        public bool CloseShift([Expose("ИДУстройства")] string DeviceId
                            , [Expose("ВходныеПараметры")] string InputParameters
                            , [Expose("ВыходныеПараметры")] out string OutputParameters
                            , [Expose("НомерСмены")] out int SessionNumber
                            , [Expose("НомерДокумента")] out int DocumentNumber)
        {
            OutputParameters = null;
            SessionNumber = -1;
            DocumentNumber = -1;
            Shift.Info shiftInfo = null;
            StatusData fsst = null;
            OfdStatus ost = null;

            bool rc = _safeRun(DeviceId, ecr =>
            {
                DocIn input = XS.Deser<DocIn>(InputParameters);
                var cashier = new EcrOperator(input.CashierName)
                {
                    TaxId = input.CashierTaxId
                };

                // The counters and statuses are read after the close, so they describe the shift
                // just closed and the backlog left with the data operator.
                ecr.Shift.Close(cashier);

                shiftInfo = ecr.Commands.CmdGetShiftInfo();
                ost = ecr.Info.OfdStatus;
                fsst = ecr.Info.FsStatus;
            });
            if (rc)
            {
                // NumberOfChecks is always reported as 0. NumberOfDocuments comes from the shift's
                // document counter, and the backlog fields come from the data-operator status.
                var output = new CloseShiftOut()
                {
                    NumberOfChecks = 0,
                    NumberOfDocuments = shiftInfo.DocCounter,
                    BacklogDocumentsCounter = ost.MessageCount,
                    BacklogDocumentFirstNumber = ost.DocumentNumber,
                    BacklogDocumentFirstDateTime = ost.DocumentDT,
                    UrgentReplacementFN = (fsst.Alerts & AlertType.TreeDayToTheEnd) != 0,
                    ResourcesExhaustionFN = (fsst.Alerts & AlertType.OneMonthToTheEnd) != 0,
                    MemoryOverflowFN = (fsst.Alerts & AlertType.ArchiveNearFull) != 0,
                    OFDtimeout = (fsst.Alerts & AlertType.AcknowledgeTimeout) != 0
                };

                OutputParameters = XS.Ser(output, null);
                SessionNumber = shiftInfo.Number;
                DocumentNumber = (int)shiftInfo.LastDocNum;
            }
            return rc;
        }

        [Expose("СформироватьЧек")]
        public bool ProcessCheck([Expose("ИДУстройства")] string DeviceId
                                , [Expose("Электронно")] bool Electronically
                                , [Expose("ДанныеЧека")] string CheckPackage
                                , [Expose("НомерЧека")] out int CheckNumber
                                , [Expose("НомерСмены")] out int SessionNumber
                                , [Expose("ФискальныйПризнак ")] out string FiscalSign
                                , [Expose("АдресСайтаПроверки")] out string AddressSiteInspections)
        {
            // Out parameters cannot be captured by a lambda in C#, so results go through these
            // locals and are copied out after _safeRun.
            int checkNumber = -1;
            int sessionNumber = -1;
            string fiscalSign = null;
            string addressSiteInspections = null;

            bool result = _safeRun(DeviceId, ecr =>
            {
                var input = XS.Deser<CheckPackage>(CheckPackage);
                // Drops partly filled agent, supplier and marking-code blocks before the receipt
                // is built.
                FixInput(input);
                // The host's numeric payment type is used directly as the receipt kind value.
                var paymentType = (ReceiptKind)(byte)input.Parameters.PaymentType;

                // TaxVariant is a bit index. For example, 0 gives flag 1 and 3 gives flag 8, and
                // an index above 7 overflows the byte cast to 0.
                var taxation = (TaxationType)(byte)(1 << input.Parameters.TaxVariant);
                // The e-mail wins over the phone. With both empty, no customer address is sent.
                var recipient = string.IsNullOrEmpty(input.Parameters.CustomerEmail)
                                    ? string.IsNullOrEmpty(input.Parameters.CustomerPhone)
                                           ? null
                                           : input.Parameters.CustomerPhone
                                    : input.Parameters.CustomerEmail;
                var senderFrom = string.IsNullOrEmpty(input.Parameters.SenderEmail)
                                ? null
                                : input.Parameters.SenderEmail;

                var par = input.Parameters;
                IFiscalRequisite frd;

                // Any failure after this point aborts the open document on the device and then
                // rethrows, so _safeRun still records the original error. If AbortDoc itself
                // throws, that exception is the one recorded.
                try
                {
                    Receipt receipt = ecr.Shift.BeginReceipt(new EcrOperator(par.CashierName)
                    {
                        TaxId = par.CashierTaxId
                    }, paymentType, new { Taxation = taxation, CustomerAddress = recipient, SenderAddress = senderFrom } );

                    // Receipt-level additional requisite, sent only when non-empty.
                    if (!string.IsNullOrEmpty(par.AdditionalAttribute))
                    {
                        receipt.AddRequisite(par.AdditionalAttribute);
                    }
                    TransferInfo ti;
                    // A receipt-level transfer is attached only when supplier data survived
                    // FixInput, because TryCreateTransfer returns false without a supplier.
                    if (TryCreateTransfer(par.AgentSign, par.AgentData, par.SupplierData, out ti))
                    {
                        receipt.Transfer = ti;
                    }
                    // Customer data is sent when either the name or the tax number is present. The
                    // missing one stays null.
                    if(!string.IsNullOrEmpty(par.CustomerInfo) || !string.IsNullOrEmpty(par.CustomerINN))
                    {
                        receipt.Recipient = new RecipientData
                        {
                            Name = par.CustomerInfo,
                            TaxId = par.CustomerINN
                        };
                    }
                    if(par.UserAttribute != null)
                    {
                        receipt.AddInfo(par.UserAttribute.Name, par.UserAttribute.Value);
                    }

                    // Positions are processed in input order, so text and barcodes print between
                    // the items where they appear. Items of any other type are skipped.
                    foreach (var item in input.Positions)
                    {
                        var fiscalItem = item as ItemPostion;
                        if (fiscalItem != null)
                        {
                            // Each item is created from name, quantity, parsed VAT code and
                            // amount. The remaining attributes are set below only when present.
                            var ci = receipt.NewItemCosted(string.Empty
                                                  , fiscalItem.Name
                                                  , fiscalItem.Quantity
                                                  , Vat1cParse(fiscalItem.Vat)
                                                  , fiscalItem.Amount);
                            // Payment kind and item kind are host numeric codes used directly as
                            // enum values.
                            ci.PaymentKind = (ItemPaymentKind)(byte)fiscalItem.ItemPayment;
                            ci.Kind = (ItemFlags)(byte)fiscalItem.ItemFlag;
                            ci.Measure = fiscalItem.Measure;
                            // Code is non-null here only if FixInput found a stamp type.
                            if (fiscalItem.Code != null)
                            {
                                ci.SetCode(fiscalItem.Code.Type, fiscalItem.Code.Id, fiscalItem.Code.Serial);
                            }
                            TransferInfo ti2;
                            if (TryCreateTransfer(fiscalItem.AgentSign, fiscalItem.AgentData, fiscalItem.SupplierData, out ti2))
                            {
                                ci.Transfer = ti2;
                            }
                            if (!string.IsNullOrEmpty(fiscalItem.AdditionalAttribute))
                            {
                                ci.Requisite = fiscalItem.AdditionalAttribute;
                            }

                            if (!string.IsNullOrEmpty(fiscalItem.OriginalOf))
                            {
                                ci.OriginalOf = fiscalItem.OriginalOf;
                            }
                            if (!string.IsNullOrEmpty(fiscalItem.CustomsId))
                            {
                                ci.CustomsId = fiscalItem.CustomsId;
                            }
                            // An excise amount of zero is treated as absent.
                            if (fiscalItem.ExciseAmount != 0)
                            {
                                ci.ExciseAmount = fiscalItem.ExciseAmount;
                            }

                            receipt.AddEntry(ci);
                        }
                        else
                        {
                            var text = item as TextPostion;
                            if (text != null)
                            {
                                receipt.PrintText(text.Text);
                            }
                            else
                            {
                                var barcode = item as BarcodePostion;
                                if (barcode != null)
                                {
                                    PrintCodeImage(ecr, barcode);
                                }
                            }
                        }
                    }

                    // The five payment slots of the host map to fixed tender codes. Only positive
                    // amounts are sent, so zero or negative slots add nothing.
                    foreach (var tender in new[]
                        {new Tender
                            {
                                Code = Native.CmdExecutor.TenderCode.Cash,
                                Amount = input.Payments.Cash
                            }
                            , new Tender
                            {
                                Code = Native.CmdExecutor.TenderCode.NonCash1,
                                Amount  = input.Payments.NonCash
                            }
                            , new Tender
                            {
                                Code = Native.CmdExecutor.TenderCode.PrePaid,
                                Amount  = input.Payments.Advance
                            }
                            , new Tender
                            {
                                Code = Native.CmdExecutor.TenderCode.PostPaid,
                                Amount  = input.Payments.Credit
                            }
                            , new Tender
                            {
                                Code = Native.CmdExecutor.TenderCode.Other,
                                Amount  = input.Payments.Other
                            }
                        }
                    )
                    {
                        if (tender.Amount > 0)
                        {
                            receipt.AddPayment(tender.Code, tender.Amount);
                        }
                    }
                    // Completing returns the fiscal requisite that holds the document number and
                    // signature.
                    frd = receipt.Complete();
                }
                catch (Exception)
                {
                    ecr.Service.AbortDoc(Native.CmdExecutor.DocEndMode.Default);
                    throw;
                }
                // These reads run after the document is complete, outside the abort block. A
                // failure here still makes the result false, without aborting, and the outputs
                // assigned before the failure are still returned.
                var shiftInfo = ecr.Shift.GetInfo();
                checkNumber = (int)frd.FiscalNumber;
                sessionNumber = shiftInfo.Number;
                fiscalSign = frd.FiscalSignature.ToString();
                addressSiteInspections = ecr.Service.GetParameter(Native.CmdExecutor.ParameterCode.FpdCheckUrl);
            });
            // Copies the captured locals to the out parameters. The defaults of -1 and null remain
            // when _safeRun failed early.
            CheckNumber = checkNumber;
            SessionNumber = sessionNumber;
            FiscalSign = fiscalSign;
            AddressSiteInspections = addressSiteInspections;
            return result;
        }

        // ignore for not all data provide
        private void FixInput(CheckPackage input)
        {
            var cp = input.Parameters;

            if (cp.AgentData?.PayingAgentOperation == null)
            {
                cp.AgentData = null;
                cp.SupplierData = null;
            }
            if(cp.SupplierData?.TaxId == null)
            {
                cp.SupplierData = null;
            }
            foreach (var item in input.Positions)
            {
                var pi = item as ItemPostion;
                if (pi != null)
                {
                    if(pi.AgentData?.PayingAgentOperation == null)
                    {
                        pi.AgentData = null;
                    }
                    if(pi.SupplierData?.TaxId == null)
                    {
                        pi.SupplierData = null;

                    }
                    if (pi.Code?.StampType == null)
                    {
                        pi.Code = null;
                    }
                }
            }
        }

        /// <summary>
        /// Builds transfer data only when a supplier is present. agentSign is a bit index turned
        /// into a single AgentType flag. For example, 2 gives 1 &lt;&lt; 2 = 4. Payment-type agents
        /// get agent phones and operation, bank-type agents get the transfer-operator block, and
        /// other kinds get neither. A null agent leaves all those fields null through the ?.
        /// accesses.
        /// </summary>
        private bool TryCreateTransfer(int agentSign, Agent agent, Supplier supplier,
            out TransferInfo transfer)
        {
            transfer = null;
            if(supplier == null)
            {
                return false;
            }

            var agentType = (AgentType)(byte)(1 << agentSign);

            var info = new TransferInfo
            {
                Kind = agentType,
                Supplier = new TransferInfo.SupplierInfo
                {
                    TaxId = supplier.TaxId,
                    Name = supplier.Name,
                    Phones = supplier.Phone
                }
            };
            // Only the two payment-agent kinds carry AgentInfo. Every other kind clears it
            // explicitly.
            switch (agentType)
            {
                case AgentType.Payment:
                case AgentType.PaymentSub:
                    info.Agent = new TransferInfo.AgentInfo
                    {
                        Phones = agent?.PayingAgentPhone,
                        Operation = agent?.PayingAgentOperation,
                        AcceptorPhones = agent?.ReceivePaymentsOperatorPhone
                    };
                    break;
                default:
                    info.Agent = null;
                    break;
            }
            // Bank-agent kinds carry operator details instead. The two switches cannot both fill
            // their block for the same kind.
            switch (agentType)
            {
                case AgentType.Bank:
                case AgentType.BankSub:
                    info.BankAgent = new TransferInfo.BankAgentInfo
                    {
                        Phones = agent?.PayingAgentPhone,
                        Operation = agent?.PayingAgentOperation,
                        Operator = new TransferInfo.TransferOperator
                        {
                            TaxId = agent?.MtoTaxId,
                            Phones = agent?.MtoPhone,
                            Name = agent?.MtoName,
                            Address = agent?.MtoAddress
                        }
                    };
                    break;
                default:
                    info.BankAgent = null;
                    break;
            }
            transfer = info;
            return true;
        }

        // 'X.XX','XX'
        private Native.CmdExecutor.VatCodeType Vat1cParse(string vat1C)
        {
            // The host sends the rate as text. "20" and "20/120" map to the same codes as "18" and
            // "18/118". Any other string, including null, falls to NoVat.
            switch (vat1C)
            {
                case "10":
                    return Native.CmdExecutor.VatCodeType.Vat10;
                case "18":
                case "20":
                    return Native.CmdExecutor.VatCodeType.Vat18;
                case "0":
                    return Native.CmdExecutor.VatCodeType.Vat0;
                case "10/110":
                    return Native.CmdExecutor.VatCodeType.Vat10Included;
                case "18/118":
                case "20/120":
                    return Native.CmdExecutor.VatCodeType.Vat18Included;
                default:
                    return Native.CmdExecutor.VatCodeType.NoVat;
            }
        }

        [Expose("СформироватьЧекКоррекции")]
        public bool ProcessCorrectionCheck([Expose("ИДУстройства")] string DeviceId
                                , [Expose("ДанныеЧекаКоррекции")] string package
                                , [Expose("НомерЧека")] out int CheckNumber
                                , [Expose("НомерСмены")] out int SessionNumber
                                , [Expose("ФискальныйПризнак ")] out string FiscalSign
                                , [Expose("АдресСайтаПроверки")] out string AddressSiteInspections)
        {
            int checkNumber = -1;
            int sessionNumber = -1;
            string fiscalSign = null;
            string addressSiteInspections = null;

            // Correction follows the same pattern as ProcessCheck, but with tenders only and no
            // item lines.
            bool rc = _safeRun(DeviceId, ecr =>
            {
                var input = XS.Deser<CorrectionPackage>(package);
                var paymentType = (ReceiptKind)(byte)input.Parameters.PaymentType;
                // Same bit-index conversion as in ProcessCheck. For example, TaxVariant 1 gives
                // flag 2.
                var taxationType = (TaxationType)(byte)(1 << input.Parameters.TaxVariant);
                var par = input.Parameters;

                // BeginCorrection runs before the abort block, so a failure to start the document
                // is not followed by AbortDoc.
                var crrDoc = ecr.Shift.BeginCorrection(new EcrOperator(par.CashierName)
                {
                    TaxId = par.CashierTaxId
                }, paymentType, taxationType);
                IFiscalRequisite frd;
                try
                {
                    foreach (var tender in new[]
                            {new Tender
                                {
                                    Code = Native.CmdExecutor.TenderCode.Cash,
                                    Amount = input.Payments.Cash
                                }
                                , new Tender
                                {
                                    Code = Native.CmdExecutor.TenderCode.NonCash1,
                                    Amount  = input.Payments.NonCash
                                }
                                , new Tender
                                {
                                    Code = Native.CmdExecutor.TenderCode.PrePaid,
                                    Amount  = input.Payments.Advance
                                }
                                , new Tender
                                {
                                    Code = Native.CmdExecutor.TenderCode.PostPaid,
                                    Amount  = input.Payments.Credit
                                }
                                , new Tender
                                {
                                    Code = Native.CmdExecutor.TenderCode.Other,
                                    Amount  = input.Payments.Other
                                }
                            })
                    {
                        // Only positive payment slots are added, as in ProcessCheck.
                        if (tender.Amount > 0)
                        {
                            crrDoc.AddTender(tender.Code, tender.Amount);
                        }
                    }
                    // The whole correction is recorded as one no-VAT amount equal to the tendered
                    // total. For example, cash 100 and non-cash 50 give a single amount of 150.
                    crrDoc.AddAmount(VatCode.NoVat, crrDoc.TotalaPaid);
                    frd = crrDoc.Complete();
                }
                catch (Exception)
                {
                    ecr.Service.AbortDoc(Native.CmdExecutor.DocEndMode.Default);
                    throw;
                }
                var shiftInfo = ecr.Shift.GetInfo();
                checkNumber = (int)frd.FiscalNumber;
                sessionNumber = shiftInfo.Number;
                fiscalSign = frd.FiscalSignature.ToString();
                addressSiteInspections = ecr.Service.GetParameter(Native.CmdExecutor.ParameterCode.FpdCheckUrl);
            });
            CheckNumber = checkNumber;
            SessionNumber = sessionNumber;
            FiscalSign = fiscalSign;
            AddressSiteInspections = addressSiteInspections;
            return rc;
        }


        [Expose("НапечататьТекстовыйДокумент")]
        public bool PrintTextDocument([Expose("ИДУстройства")] string DeviceId,
            [Expose("ДанныеДокумента")] string documentPackage)
        {
            return _safeRun(DeviceId, ecr =>
            {
                // The raw XML is traced before parsing, so a package that fails to deserialize
                // still appears in the log.
                ecr.Trace(documentPackage);

                var input = XS.Deser<DocumentPackage>(documentPackage);
                // Printed as a non-fiscal report document. Text and barcode positions print in
                // order, and other position types are skipped.
                var doc = ecr.Shift.BeginNonFiscal(Native.CmdExecutor.NFDocType.Report);
                try
                {
                    foreach (var item in input.Positions)
                    {
                        if (item is TextPostion)
                        {
                            var text = item as TextPostion;
                            doc.PrintText(text.Text);
                        }
                        else if (item is BarcodePostion)
                        {
                            var barcode = item as BarcodePostion;
                            PrintCodeImage(ecr, barcode);
                        }
                    }
                    doc.Complete(Native.CmdExecutor.DocEndMode.Default);
                }
                catch (Exception)
                {
                    // Aborts the open non-fiscal document before rethrowing, so the device is not
                    // left inside a document.
                    ecr.Service.AbortDoc(Native.CmdExecutor.DocEndMode.Default);
                    throw;
                }
            });
        }

        [Expose("НапечататьЧекВнесенияВыемки")]
        public bool CashInOutcome([Expose("ИДУстройства")] string DeviceId
                                , [Expose("ВходныеПараметры")] string InputParameters
                                , [Expose("Сумма")] double Amount)
        {
            return _safeRun(DeviceId, ecr =>
            {
                // The sign of Amount selects the document: positive is a cash income, negative a
                // cash outcome. Report serves only as the zero case, which is rejected just below.
                Native.CmdExecutor.NFDocType docType = Math.Sign(Amount) > 0
                                ? Native.CmdExecutor.NFDocType.Income
                                : Math.Sign(Amount) < 0
                                    ? Native.CmdExecutor.NFDocType.Outcome
                                    : Native.CmdExecutor.NFDocType.Report;
                if (docType == Native.CmdExecutor.NFDocType.Report)
                {
                    throw new Exception("Amount cannot be zero");
                }
                // The document carries the absolute value. For example, -250.5 becomes an outcome
                // of 250.5 in cash.
                decimal damount = Convert.ToDecimal(Math.Abs(Amount));

                // Started before the abort block, so a failure to begin is not followed by
                // AbortDoc.
                var doc = ecr.Shift.BeginNonFiscal(docType);
                try
                {
                    doc.AddTender(new Tender
                    {
                        Code = Native.CmdExecutor.TenderCode.Cash,
                        Amount = damount
                    });
                    doc.Complete(Native.CmdExecutor.DocEndMode.Default);
                }
                catch (Exception)
                {
                    ecr.Service.AbortDoc(Native.CmdExecutor.DocEndMode.Default);
                    throw;
                }
            });
        }

        [Expose("НапечататьОтчетБезГашения")]
        public bool PrintXReport([Expose("ИДУстройства")] string DeviceId
                                , [Expose("ВходныеПараметры")] string InputParameters)
        {
            return _safeRun(DeviceId, ecr =>
            {
                ecr.Shift.PrintXReport();
            });
        }

        [Expose("ПолучитьТекущееСостояние")]
        public bool GetCurrentStatus([Expose("ИДУстройства")] string DeviceId
                                    , [Expose("НомерЧека")] out int CheckNumber
                                    , [Expose("НомерСмены")] out int SessionNumber
                                    , [Expose("СтатусСмены")] out int SessionState
                                    , [Expose("ПараметрыСостояния")] out object StatusParameters)
        {
            int checkNumber = -1;
            int sessionNumber = -1;
            int sessionState = -1;
            string statusParameters = null;

            // The session state is 1 for a closed shift and 2 for an open one. It is 3 when the
            // shift is open and the register status has the ShiftOver bit set.
            bool rc = _safeRun(DeviceId, ecr =>
            {
                Shift.Info shiftInfo = ecr.Shift.GetInfo();
                Native.CmdExecutor.Status ecrstatus = ecr.Info.EcrStatus;
                OfdStatus ofdstatus = ecr.Info.OfdStatus;

                // Only the data-operator backlog is reported in the status XML.
                var stParams = new StatusParameters()
                {
                    BacklogDocumentsCounter = ofdstatus.MessageCount,
                    BacklogDocumentFirstNumber = ofdstatus.DocumentNumber,
                    BacklogDocumentFirstDateTime = ofdstatus.DocumentDT
                };
                checkNumber = (int)shiftInfo.LastDocNum;
                sessionNumber = shiftInfo.Number;
                sessionState = shiftInfo.Opened
                    ? ((ecrstatus & Native.CmdExecutor.Status.ShiftOver) != 0 ? 3 : 2)
                    : 1;

                // StatusParameters is typed object for the host but holds this XML string, or null
                // on failure.
                statusParameters = XS.Ser(stParams, null);
            });
            CheckNumber = checkNumber;
            SessionNumber = sessionNumber;
            SessionState = sessionState;
            StatusParameters = statusParameters;
            return rc;
        }

        [Expose("ПолучитьШиринуСтроки")]
        public bool GetLineLength([Expose("ИДУстройства")] string DeviceId,
            [Expose("ШиринаСтроки")] out int LineLength)
        {
            int lineLength = -1;
            // The width is a fixed 48, but it is set only after the device id resolves, so an
            // unknown id yields -1 and false.
            bool rc = _safeRun(DeviceId, ecr =>
            {
                lineLength = 48;
            });
            LineLength = lineLength;
            return rc;
        }


        [Expose("ОтчетОТекущемСостоянииРасчетов")]
        public bool ReportCurrentStatusOfSettlements([Expose("ИДУстройства")] string DeviceId
                            , [Expose("ВходныеПараметры")] string InputParameters
                            , [Expose("ВыходныеПараметры")] out string OutputParameters)
        {
            OutputParameters = null;
            OfdStatus ost = null;

            bool rc = _safeRun(DeviceId, ecr =>
            {
                DocIn input = XS.Deser<DocIn>(InputParameters);
                // Starts the storage status report with the cashier name only. The data-operator
                // status is read while the report is still open, before Complete.
                var report = ecr.Service.BeginReportFs(input.CashierName);

                ost = ecr.Info.OfdStatus;
                report.Complete();
            });
            if (rc)
            {
                // Reuses the close-shift output type with only the backlog fields set. The rest
                // keep their defaults.
                var output = new CloseShiftOut()
                {
                    BacklogDocumentsCounter = ost.MessageCount,
                    BacklogDocumentFirstNumber = ost.DocumentNumber,
                    BacklogDocumentFirstDateTime = ost.DocumentDT
                };

                OutputParameters = XS.Ser(output, null);
            }
            return rc;
        }

        [Expose("ОткрытьДенежныйЯщик")]
        public bool OpenCashDrawer([Expose("ИДУстройства")] string DeviceId)
        {
            return _safeRun(DeviceId, ecr =>
            {
                ecr.Commands.CmdOpenDrawer(0);
            });
        }

        /// <summary>
        /// Registration needs the register id and owner tax id in addition to the fields shared
        /// with registration changes.
        /// </summary>
        private static void FillRegDoc(Register rDoc, ParametersFiscal data)
        {
            rDoc.RegId = data.KKTNumber;
            rDoc.TaxId = data.VATIN;
            FillRegBase(rDoc, data);
        }

        /// <summary>
        /// Copies the shared registration fields. Taxations and agent kinds arrive as lists of bit
        /// positions, parsed by FlaggedEnumFromString.
        /// </summary>
        private static void FillRegBase(RegBase rDoc, ParametersFiscal input)
        {
            rDoc.OwnerName = input.OrganizationName;
            rDoc.Address = input.AddressSettle;
            rDoc.Location = input.PlaceSettle;
            rDoc.Taxations = FlaggedEnumFromString<TaxationType>(input.TaxVariant);
            rDoc.Mode.Standalone = input.OfflineMode;
            rDoc.Mode.Encrypted = input.DataEncryption;
            rDoc.Mode.Service = input.ServiceSign;
            rDoc.Mode.Excise = input.SaleExcisableGoods;
            rDoc.Mode.Gambling = input.SignOfGambling;
            rDoc.Mode.Lotery = input.SignOfLottery;
            rDoc.Mode.Agent = FlaggedEnumFromString<AgentType>(input.SignOfAgent);
            rDoc.Mode.Form = input.BSOSing;
            rDoc.Mode.Internet = input.CalcOnlineSign;
            // SCO options exist only in automatic mode. Otherwise the mode carries null, which
            // GetDataKKT reads back as AutomaticMode false.
            rDoc.Mode.SCO = input.AutomaticMode
                ? new SCOptions()
                    {
                        ScoId = input.AutomaticNumber,
                        RemotePrinter = input.PrinterAutomatic
                    }
                : null;

            rDoc.OfdTaxId = input.OFDVATIN;
            rDoc.OfdName = input.OFDOrganizationName;
            rDoc.SenderAddress = input.SenderEmail;
        }

        /// <summary>
        /// Turns a list of bit positions into a flags value. It splits on commas and spaces and
        /// skips entries that are not integers. For example, "0, 2" gives 1 | 4 = 5, and an empty
        /// string gives 0.
        /// </summary>
        private static T FlaggedEnumFromString<T>(string source)
            where T : Enum
        {
            int intValue = 0;

            foreach (var s in source.Split(new[] {',', ' '}, StringSplitOptions.RemoveEmptyEntries))
            {
                int code;
                if (Int32.TryParse(s, out code))
                {
                    intValue |= 1 << code;
                }
            }

            return (T)Enum.ToObject(typeof(T), intValue);
        }

        /// <summary>
        /// Inverse of FlaggedEnumFromString for the low 8 bits. It writes the index of each set
        /// bit, comma-separated. For example, 5 gives "0,2", and 0 gives an empty string. A value
        /// above 255 makes Convert.ToByte throw.
        /// </summary>
        private static string FlaggedEnumToString<T>(T t)
            where T : Enum
        {
            byte source = Convert.ToByte(t);

            var sb = new StringWriter();

            for (int i = 0; i < 8; i++)
            {
                // The lowest bit is tested, then the byte shifts right, so bit i is examined on
                // pass i.
                if ((source & 1) == 1)
                {
                    if (sb.GetStringBuilder().Length > 0)
                    {
                        sb.Write(',');
                    }
                    sb.Write(i);
                }
                source = (byte)(source >> 1);
            }

            return sb.ToString();
        }

        private static void PrintCodeImage(EcrCtrl ecr, BarcodePostion bp)
        {
            // The barcode kind maps to a symbology by member name. A BarcodeKind with no
            // same-named CodeSymbology member makes Enum.Parse throw.
            CodeSymbology symbology = (CodeSymbology)Enum.Parse(typeof(CodeSymbology), bp.BarcodeType.ToString());

            // The code is printed through the device's imager at once, not added to a document
            // object, so it lands at the current point of whatever document is open.
            var imager = ecr.Service.CodeImager.Create(symbology);

            imager.Print(bp.Barcode);
        }

        #endregion

        /// <summary>
        /// Work run by _safeRun against the controller it resolved for the given device id.
        /// </summary>
        private delegate void CompAction(EcrCtrl ecr);

        /// <summary>
        /// Definitions returned by GetParameters and used by DefaultSettings as starting values.
        /// Each Name must match the key constants above, and the log folder is shown read-only with
        /// the local application-data folder as its default.
        /// </summary>
        private static IEnumerable<Parameter> _settings = new[]
            {
                new Parameter
                    {
                        Caption = "Строка подключения",
                        Name = _snConnectionString, 
                        DefaultValue = "serial://com:1",
                        TypeValue = "String"
                    }
                , new Parameter
                    {
                        Caption = "Каталог для журналов",
                        Name = _snLogRoot, 
                        DefaultValue = Utils.LocalAppDataFolder, 
                        ReadOnly = true,
                        TypeValue = "String"
                    },
            };
    }
}
