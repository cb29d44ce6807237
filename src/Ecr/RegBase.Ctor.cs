/*
 * Constructor shared by registration reports. It picks the report title from the registration
 * type: Create gets the registration title and any other type gets the change title. It then
 * copies the current registration values from _ecrRegInfo into the report's editable fields.
 */
using Fs.Native;

namespace Draveren.Ecr
{
	public abstract partial class RegBase
	{
		protected RegBase(EcrCtrl factory, EcrOperator operat, RegistrationType regType)
			: base(factory, operat, regType == RegistrationType.Create ? "Отчет о регистрации" : "Отчет об изменении параметров регистрации")
		{
			_regType = regType;
			Mode = _ecrRegInfo.Mode;
			_ofdTaxId = _ecrRegInfo.OfdTaxId;
			_ofdName = _ecrRegInfo.OfdName;
			_ownerName = _ecrRegInfo.OwnerName;
			_location = _ecrRegInfo.Location;
			_address = _ecrRegInfo.Address;
			_taxations = _ecrRegInfo.Taxations;
			_senderAddress = _ecrRegInfo.SenderAddress;
		}
	}
}
