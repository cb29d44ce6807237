/*
 * Builds the fiscal documents for opening a shift, closing a shift and taking payments, all on top
 * of DocBase<T>. Shift opening and shift closing set their model's begin mode from a print flag;
 * their Complete issues an FS restart, fills the model and finishes through _complete. Payment
 * documents collect tenders through AddTender. Their _fillModel later sorts each tender amount
 * into per-type totals, using the tender table read from the device.
 */
using System.Collections.Generic;
using Fs.Native;
using Draveren.Model;
using Draveren.Native;

namespace Draveren.Ecr
{
    public abstract class ShiftDoc<T> : DocBase<T> where T : Model.FiscalDocumentWithTotal
	{
        /// <summary>Объект смены, по которому был открыт документ</summary>
        public Shift Shift;

        internal ShiftDoc(EcrCtrl factory, Shift shift, EcrOperator operat, string title) : base(factory, operat, title)
		{
		}
    }

	internal class ShiftOpen : DocBase<ShiftOpenDocument>
	{
		internal ShiftOpen(EcrCtrl factory, EcrOperator operat, bool print):base(factory, operat, "Отчёт об открытии смены")
		{
            // The print flag becomes the model's begin mode, choosing Print or NoPrint when the
            // document starts on the device.
            _model = new ShiftOpenDocument{ _beginFdMode = print ? CmdExecutor.DocBeginMode.Print : CmdExecutor.DocBeginMode.NoPrint };
		}
        public override IFiscalRequisite Complete()
        {
            // The restart comes first, so filling the model and completing the document both
            // happen after the reset.
            Ecr.Commands.CmdRestartFS(1500); //Warm reset для подстраховки от кривой прошивки
            _fillModel();
            return _complete();
        }
	}

	internal class ShiftClose : DocBase<ShiftCloseDocument>
	{
		internal ShiftClose(EcrCtrl factory, EcrOperator operat, bool print):base(factory, operat, "Отчёт об закрытии смены")
		{
            _model = new ShiftCloseDocument { _beginFdMode = print ? CmdExecutor.DocBeginMode.Print : CmdExecutor.DocBeginMode.NoPrint };
		}
        public override IFiscalRequisite Complete()
        {
            // Same order as shift opening: restart, then fill, then complete.
            Ecr.Commands.CmdRestartFS(1500); //Warm reset для подстраховки от кривой прошивки
            _fillModel();
            return _complete();
        }
    }

	/// <summary>Базовый класс для операции выполняющей расчёт в кассу</summary>
	public abstract class DocWithTotal<T> : ShiftDoc<T> where T : FiscalDocumentWithTotal
	{
		/// <summary>Сумма всех предварительных платежей</summary>
		protected decimal			_totalPaid = 0;

		public DocWithTotal(EcrCtrl factory, Shift shift, EcrOperator operat, string title) : base(factory, shift, operat, title)
		{
		}

		///<summary>Суммирование с сохранением NULL для несуществующих достоинств</summary>
		protected void SmartAdd(ref decimal ? taregt , decimal addon)
		{
			// A zero amount leaves the target untouched, so a total stays null until a non-zero
			// amount arrives. For example, null plus 0 stays null, null plus 150 becomes 150, and
			// 150 plus 50 becomes 200.
			if(addon == 0)
				return;

			if(!taregt.HasValue)
				taregt = 0;

			taregt += addon;
		}
		///<summary>Добавление платежа(аванса,кредита,барта)</summary>
		protected decimal AddTender(Tender td)
		{
			_model.Tenders.Add(td);
			// Returns the running total after this tender; tenders of 100 and then 40 return 100
			// and then 140.
			return _totalPaid += td.Amount;
		}
		/// <summary>Отданный аванс покупателя</summary>
		public decimal TotalaPaid { get { return _totalPaid; } }

		/// <summary>Prepairing all calulations in the Model before printing and closing document</summary>
		protected override void _fillModel()
		{
			base._fillModel();
			// Total and Totals are reset before summing, so a repeated call recomputes from the
			// tender list instead of adding the amounts twice.
			_model.Total = default(decimal);
			_model.Totals = new DocTotals();
            IEnumerable<CmdExecutor.TenderInfo> tenders_info = Ecr.Info.GetTendersList(); //Необходимо знать платёжные типы ККТ
            // The device sequence is copied into a List so it can be indexed by tender code.
            var tenders = new List<CmdExecutor.TenderInfo>(tenders_info);
  
			foreach(Tender td in _model.Tenders)
			{
				// The tender code, cast to byte, indexes the device tender table, and a code at or
				// past its count is rejected.
				if((byte)(td.Code) >= tenders.Count)
					throw new EcrException(string.Format("не поддерживаемый индекс [{0}] платежного средства" , td.Code));
				
				CmdExecutor.TenderInfo tdi = tenders[(byte)(td.Code)];
				// Under FFD version 1, a tender coded TenderCode.Max is booked as Advance whatever
				// its device mode; otherwise the device-configured mode picks the bucket.
				switch(_ffdVersion == 1 && td.Code == CmdExecutor.TenderCode.Max ? CmdExecutor.TenderType.Advance : tdi.Mode)
				{
					case CmdExecutor.TenderType.Cash:
						SmartAdd(ref _model.Totals.TotalCash , td.Amount);
						break;
					case CmdExecutor.TenderType.NonCash:
						SmartAdd(ref _model.Totals.TotalNonCash , td.Amount);
						break;
					case CmdExecutor.TenderType.Advance:
						SmartAdd(ref _model.Totals.TotalAdvance , td.Amount);
						break;
					case CmdExecutor.TenderType.Credit:
						SmartAdd(ref _model.Totals.TotalCredit , td.Amount);
						break;
					case CmdExecutor.TenderType.Barter:
						SmartAdd(ref _model.Totals.TotalBarter , td.Amount);
						break;
                    default:
						// A mode outside the five handled types stops the fill with an exception.
						throw new System.ComponentModel.InvalidEnumArgumentException("tdi.Mode" , (byte)(tdi.Mode) , typeof(CmdExecutor.TenderType));
				}
				// Total adds every amount, including the zero amounts SmartAdd skips, so it equals
				// the sum of the non-null bucket totals.
				_model.Total += td.Amount;
			}
		}
	}
} //end of namespace Draveren.Ecr
