/*
 * Builds the current settlement status report. Complete creates a fresh ReportDocument, fills the
 * shared DocBase fields and submits it through _complete inside LoggedRun.
 */
using Draveren.Model;
using Fs.Native;

namespace Draveren.Ecr
{
	public class ReportFs : DocBase<ReportDocument>
	{
		internal ReportFs(EcrCtrl factory, EcrOperator operat) :
			base(factory, operat, "Отчёт о текущем состоянии расчетов")
		{
		}

		/// <summary>
		/// Формирует фискальный документ
		/// </summary>
		public override IFiscalRequisite Complete()
		{
			return LoggedRun(() =>
			{
				_model = new ReportDocument();
				_fillModel();
				return _complete();
			});
		}
	}
}
