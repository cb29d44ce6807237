/*
 * Produces a re-registration document when registration parameters change. For format versions
 * above 2, the document carries combined reason bits. These are either the caller's explicit
 * reasons or ones derived from the edits in RegBase. Older versions carry a single reason chosen
 * from the modified flags. In both cases the model is filled with the edited values and submitted
 * through _completeReg.
 */
using Draveren.Model;
using Fs.Native;

namespace Draveren.Ecr
{
	public class RegChange : RegBase
	{
		internal RegChange(EcrCtrl factory, EcrOperator operat)
			: base(factory, operat, RegistrationType.Change)
		{

		}

		// Формирует ФД с данными перерегистрации
		public override IFiscalRequisite Complete()
		{
			return LoggedRun(() =>
			{
				if (Ecr.Info.FfdVersion > 2)
				{
					// Проверяем аргументы перед вызовом ККТ
					var reasonsEx = CustomReasonEx == RegChangeReasonEx.NotApplicable ? AutoReasons : CustomReasonEx;
					if (reasonsEx == RegChangeReasonEx.NotApplicable)
						throw new EcrException("Причины перергистрации не указаны (параметры регистрации не были изменены?)");
					_model = new RegDocument(reasonsEx, CreateFsBaseRegData());               
				}
				else
				{
					// The older format holds only one reason. Later checks overwrite earlier ones,
					// so Ofd beats Other, which beats Owner. For example, changing both owner and
					// OFD reports Ofd.
					RegChangeReason reasonOfOldVersion = RegChangeReason.NotApplicable;
					if (_ownerModified)
						reasonOfOldVersion = RegChangeReason.Owner;
					if (OtherModified)
						reasonOfOldVersion = RegChangeReason.Other;
					if (_ofdModified)
						reasonOfOldVersion = RegChangeReason.Ofd;
					if (reasonOfOldVersion == RegChangeReason.NotApplicable)
						throw new EcrException("Параметры регистрации не были изменены");

					_model = new RegDocument(reasonOfOldVersion, CreateFsBaseRegData());
                }
				// Runs after the model is built from the registration data, so the edited owner,
				// address, taxation and mode values are written into it.
				_fillModel();

				return _completeReg();
			});
		}

	}
}
