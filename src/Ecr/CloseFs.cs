/*
 * Builds the fiscal storage closing report. Complete starts a fresh CloseFsDocument, fills it with
 * the shared DocBase fields plus the registration number and current shift number, then submits it
 * through _complete inside LoggedRun.
 */
using Draveren.Model;
using Fs.Native;

namespace Draveren.Ecr
{
	public class CloseFs : DocBase<CloseFsDocument>
	{
		protected override void _fillModel()
		{
			base._fillModel();
			_model.RegId = _ecrRegInfo.RegId;
			_model.ShiftNumber = Ecr.Shift.GetInfo().Number;	
		}

		internal CloseFs(EcrCtrl factory, EcrOperator operat) :
			base(factory, operat, "Отчет о закрытии фискального накопителя")
		{
		}

		/// <summary>
		/// Формирует фискальный документ
		/// </summary>
		public override IFiscalRequisite Complete()
		{
			return LoggedRun(() =>
			{
				_model = new CloseFsDocument();
				_fillModel();
				return _complete();
			});
		}
	}
}
