/*
 * Registration report for a new registration or for a registration changed because the fiscal
 * storage was replaced. Complete builds the document model, fills it and finishes the registration
 * inside LoggedRun.
 */
using Draveren.Model;
using Fs.Native;

namespace Draveren.Ecr
{
	public class Register : RegBase
	{
		internal Register(EcrCtrl factory, EcrOperator operat, RegistrationType regType)
			: base(factory, operat, regType)
		{
		}

		// Формирует ФД регистрации (или перерегистрации с заменой ФН)
		public override IFiscalRequisite Complete()
		{
			return LoggedRun(() =>
			{
				// A fiscal storage change with an FFD version above 2 uses extended reasons, and
				// the Fs flag is always added to them. AutoReasons is used when CustomReasonEx is
				// NotApplicable.
				if (RegType == RegistrationType.ChangeFs && Ecr.Info.FfdVersion > 2)
				{
					var reasonsEx = CustomReasonEx == RegChangeReasonEx.NotApplicable ? AutoReasons : CustomReasonEx;
					_model = new RegDocument(reasonsEx | RegChangeReasonEx.Fs, CreateFsBaseRegData());
				}
				else
				{
					_model = new RegDocument(RegType, CreateFsBaseRegData());
				}
				// _fillModel and _completeReg both work on _model, so _model has to be assigned
				// before them.
				_fillModel();

				return _completeReg();
			});
		}
	}
}
