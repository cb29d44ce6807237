using Draveren.Native;
using Draveren.Model;
using Fs.Native;

namespace Draveren.Ecr
{
    /// <summary>Работа со сменой ФР</summary>
	public class Shift : EcrContext
	{
        /// <summary>Структура для описания состояния смены в ФР</summary>
        public class Info
        {
            /// <summary>Флаг, обозначающий состояние смены</summary>
            public bool Opened;
            /// <summary>Номер текущей смены</summary>
            public ushort Number;
            /// <summary>Текущая дата и время в ФР</summary>
            public System.DateTime DT;
            /// <summary>Наибольший достигнутый номер ФД за текущую смену</summary>
            public uint LastDocNum;
            /// <summary>Количество приходов, расходов, возвратов прихода и возвратов расхода, а также выплат и внесений, занесённых в буфер</summary>
            public ushort DocCounter;
        }

        internal Shift(EcrCtrl factory) : base(factory) { }

        /// <summary>Информация о текущем состоянии смены</summary>
        public Info GetInfo() { return LoggedRun<Info>(delegate { return Ecr.Commands.CmdGetShiftInfo(); }); }
        /// <summary>Открытие смены</summary>
        public void Open(string operatorName) 
        {
            LoggedRun(delegate
            {
                // This overload always prints.
                new Draveren.Ecr.ShiftOpen(Ecr, new EcrOperator(operatorName), true).Complete();
            });
        }
        /// <summary>Открытие смены с печатью</summary>
        public void Open(EcrOperator operat) 
        {
            LoggedRun(delegate
            {
                new Draveren.Ecr.ShiftOpen(Ecr, operat, true).Complete();
            });
        }
        /// <summary>Открытие смены</summary>
        public void Open(EcrOperator operat , bool print) 
        {
            LoggedRun(delegate
            {
                new Draveren.Ecr.ShiftOpen(Ecr, operat, print).Complete();
            });
        }
        /// <summary>Начало чека #!НЕОБХОДИМО указывать установленную для ККТ/пользователя по умолчанию систему налогообложения, или задеть её отдельно</summary>
        public Receipt BeginReceipt(string userName, ReceiptKind operation, object optionalRequisites = null)
        {
            // A user name is wrapped in an EcrOperator and passed on.
            return LoggedRun<Receipt>(delegate { return BeginReceipt(new EcrOperator(userName), operation, optionalRequisites); });
        }
        /// <summary>Начало чека #!НЕОБХОДИМО указывать установленную для ККТ/пользователя по умолчанию систему налогообложения, или задеть её отдельно</summary>
        public Receipt BeginReceipt(EcrOperator operat, ReceiptKind operation, object optionalRequisites = null)
        {
            return LoggedRun<Receipt>(delegate
            {
                // BeginInfo reads the optional requisites, including Taxation.
                Receipt.BeginInfo        beginInfo = new Receipt.BeginInfo(optionalRequisites, Ecr.LogPos);

                // Only a value equal to one declared TaxationType member passes; a combined or
                // undefined value throws.
                foreach(object o in System.Enum.GetValues(typeof(TaxationType)))
                    if(o.Equals(beginInfo.Taxation))
                        return new Receipt(Ecr, this, operat, operation, beginInfo);

                throw new EcrException(string.Format("Для чека должна быть задана одна система налогообложения. Задано[{0}]" , beginInfo.Taxation));
            });
        }
        /// <summary>Начать документ</summary>
        public Receipt BeginReceipt(EcrOperator operat , ReceiptKind operation , TaxationType taxation , bool print)
        {
            return LoggedRun<Receipt>(delegate
            {
                // The anonymous object passes Taxation and Mode by property name to BeginInfo.
                return BeginReceipt(operat , operation , new { Taxation = taxation , Mode = print ? CmdExecutor.DocBeginMode.Print : CmdExecutor.DocBeginMode.NoPrint });
            });
        }
        /// <summary>Начать документ</summary>
        public Receipt BeginReceipt(EcrOperator operat , ReceiptKind operation , TaxationType taxation , CmdExecutor.DocBeginMode receiptMode)
        {
            return LoggedRun<Receipt>(delegate
            {
                return BeginReceipt(operat , operation , new { Taxation = taxation , Mode = receiptMode });
            });
        }

        /// <summary>Начать чек коррекции ФФД 1.05</summary>
        public Receipt BeginReceipt(EcrOperator operat, ReceiptDocument.CorrectionReason reason, ReceiptKind operation, TaxationType taxation, bool print)
        {
            return LoggedRun<Receipt>(delegate
            {
                // Unlike the other overloads, this one passes a correction reason and a Print flag
                // instead of Mode.
                return BeginReceipt(operat, operation, new { Reason = reason, Taxation = taxation, Print = print });
            });
        }
        /// <summary>Открытие чека коррекции #!НЕОБХОДИМО указывать установленную для ККТ/пользователя по умолчанию систему налогообложения, или задеть её отдельно</summary>
        public Correction BeginCorrection(string userName, ReceiptKind operation)
        {
            // This overload fixes taxation to General and always prints.
            return LoggedRun<Correction>(delegate { return new Correction(Ecr, this, new EcrOperator(userName), operation, TaxationType.General, true); });
        }
        /// <summary>Открытие чека коррекции #!НЕОБХОДИМО указывать установленную для ККТ/пользователя по умолчанию систему налогообложения, или задеть её отдельно</summary>
        public Correction BeginCorrection(EcrOperator operat, ReceiptKind operation, TaxationType taxation)
        {
            return LoggedRun<Correction>(delegate { return new Correction(Ecr, this, operat, operation, taxation, true); });
        }
        /// <summary>Открытие чека коррекции #!НЕОБХОДИМО указывать установленную для ККТ/пользователя по умолчанию систему налогообложения, или задеть её отдельно</summary>
        public Correction BeginCorrection(EcrOperator operat, ReceiptKind operation, TaxationType taxation, bool print)
        {
            return LoggedRun<Correction>(delegate { return new Correction(Ecr, this, operat, operation, taxation, print); });
        }
        /// <summary>Закрытие смены</summary>
        public void Close(string operatorName)
        {
            LoggedRun(delegate
            {
                new Draveren.Ecr.ShiftClose(Ecr, new EcrOperator(operatorName), true).Complete();
            });
        }
        /// <summary>Закрытие смены с печатью</summary>
        public void Close(EcrOperator operat)
        {
            LoggedRun(delegate
            {
                new Draveren.Ecr.ShiftClose(Ecr, operat, true).Complete();
            });
        }
        /// <summary>Закрытие смены</summary>
        public void Close(EcrOperator operat , bool print)
        {
            LoggedRun(delegate
            {
                new Draveren.Ecr.ShiftClose(Ecr, operat, print).Complete();
            });
        }
        /// <summary> Печать произвольного X-отчёта</summary>
        public void PrintXReport() 
        {
            // The X report ends with ServiceDefault, not a caller-chosen mode.
            LoggedRun(delegate { Ecr.Commands.CmdXReport(CmdExecutor.DocEndMode.ServiceDefault); });
        }
        /// <summary>Печать Бланка произвольного содержания</summary>
        public NonFiscalBase BeginNonFiscal(CmdExecutor.NFDocType nfdType, string title = null)
        {
            // This overload always prints.
            return BeginNonFiscal(nfdType, true, title);
        }
        /// <summary>Печать Бланка произвольного содержания</summary>
        public NonFiscalBase BeginNonFiscal(CmdExecutor.NFDocType nfdType , bool print, string title)
        {
            // Only Report gives a ReportDoc; every other type gives a TendersDoc that keeps the
            // type.
            return nfdType == CmdExecutor.NFDocType.Report ? (NonFiscalBase)new ReportDoc(Ecr, title, print) : new TendersDoc(Ecr, title, nfdType, print);
        }
        internal NonFiscalBase BeginNonFiscal(object optionalRequisites)
        {
            NonFiscalBase.BeginInfo bi = new NonFiscalBase.BeginInfo(optionalRequisites, Ecr.LogPos);
            // Document type, print flag and title all come from the optional requisites.
            return BeginNonFiscal(bi.DocType, bi.Print, bi.Title);
        }
	}

}
