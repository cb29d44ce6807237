/*
 * Shared state for registration documents. Each setter stores a value only when it differs from
 * the current one, and then raises a flag for the group of parameters it belongs to. For location,
 * address and taxation, the flag chosen depends on whether Ecr.Info.FfdVersion is above 2. Mode
 * keeps an untouched original next to an editable clone, so mode edits are found by comparing the
 * two. GetRegChangeReasonsEx merges the mode differences and the flags into reason bits for format
 * version 3 and later. _completeReg submits the document and then refreshes the device's
 * registration info.
 */
using System;
using Draveren.Model;
using Fs.Native;

namespace Draveren.Ecr
{
	public abstract partial class RegBase : DocBase<RegDocument>
	{
		RegistrationType _regType;
		String _regId;
		String _taxId;

		protected bool _ofdModified;
		protected bool _ownerModified;
		protected bool _addressOrLocationModified;
		protected bool _taxationModified;
		protected bool _otherModified;

		protected String _ofdTaxId;
		protected String _ofdName;
		protected String _ownerName;
		protected String _location;
		protected String _address;

		RegOptions _modeOriginal;
		RegOptions _mode;
		protected TaxationType _taxations;
		protected String _senderAddress;

		public RegistrationType RegType { get { return _regType; } }
        public String RegId { get { return _regId; } set { _regId = value; } }
		public String TaxId { get { return _taxId; } set { _taxId = value; } }

		// Помещает параметры в модель документа
		protected override void _fillModel()
		{
			base._fillModel();
			_model.OfdTaxId = OfdTaxId;
			_model.OfdName = OfdName;
			_model.OwnerName = OwnerName;
			_model.Location = Location;
			_model.LocationAddress = this.Address;
			_model.Taxations = Taxations;
			_model.SenderAddress = this.SenderAddress;
			// Writes the mode flags into the model, and the automat fields when SCO is set.
			Mode._fillModel(_model);
		}

		protected IFiscalRequisite _completeReg()
		{
			var res = _complete();
			// Refreshes Ecr.Info so it reflects the new registration; this step is skipped when
			// _complete throws.
			this.Ecr.Info.UpdateRegInfo();
			return res;
		}

		protected bool OtherModified
		{
			get
			{
				// Mode edits count only if the result differs from the snapshot, so switching a
				// flag on and back off is not a modification.
				return _otherModified || !Mode.Equals(_modeOriginal);
			}
		}

		public String OfdTaxId
		{
			get
			{
				return this._ofdTaxId;
			}
			set
			{
				// Uses plain Object.Equals, so a change from null to empty counts as a
				// modification, unlike the setters that use RerquisitesAreEqual.
				if (!Object.Equals(_ofdTaxId, value))
				{
					_ofdTaxId = value;
					_ofdModified = true;
				}
			}
		}
		public String OfdName
		{
			get
			{
				return this._ofdName;
			}
			set
			{
				if (!Object.Equals(_ofdName, value))
				{
					_ofdName = value;
					_otherModified = true;
				}
			}
		}
		public String OwnerName
		{
			get
			{
				return this._ownerName;
			}
			set
			{
				if (! RerquisitesAreEqual(this._ownerName,value))
				{
					_ownerName = value;
					_ownerModified = true;
				}
			}
		}
		public String Location
		{
			get
			{
				return this._location;
			}
			set
			{
				if (!RerquisitesAreEqual(this._location, value))
				{
                    _location = value;
					// From FfdVersion 3 on, location has its own flag. Older versions report it as
					// an owner change.
					if (_ecr.Info.FfdVersion > 2)
						_addressOrLocationModified = true;
					else
						_ownerModified = true;
				}				
			}
		}

		public String Address
		{
			get
			{
				return this._address;
			}
			set
			{
				if (!RerquisitesAreEqual(this._address, value))
				{
					_address = value;
					if (_ecr.Info.FfdVersion > 2)
						_addressOrLocationModified = true;
					else
						_ownerModified = true;
				}
			}
		}

		protected RegOptions ModeOriginal { 
			get
			{
				return _modeOriginal;
			} 
		}

		public RegOptions Mode
		{
			get
			{
				return _mode;
			}
			private set
			{
				_modeOriginal = value;
				// Edits made through Mode go to the clone and never touch _modeOriginal, which
				// stays the baseline for comparison.
				_mode = _modeOriginal.Clone() as RegOptions;
			}
		}

		public TaxationType Taxations
		{
			get
			{
				return _taxations;
			}
			set
			{
				// In versions above 2 a taxation change gets its own flag; older ones report it as
				// Others.
				if (_taxations != value)
				{
					_taxations = value;
					if (_ecr.Info.FfdVersion > 2)
						_taxationModified = true;
					else
						_otherModified = true;
				}
			}
		}

		public String SenderAddress
		{
			get
			{
				return _senderAddress;
			}
			set
			{
				if (!RerquisitesAreEqual(this._senderAddress, value))
				{
					_senderAddress = value;
					_otherModified = true;
				}
			}
		}

		protected RegistrationData CreateFsBaseRegData()
		{
			var info = this._ecrRegInfo;

			return new RegistrationData()
			{
				DT = DateTime.Now,
				RegId = info.RegId ?? this.RegId,
				TaxId = info.OwnerTaxId ?? this.TaxId,
				Mode = this.Mode._fsNativeMode(),
				Taxations = this.Taxations,
			};
		}

		protected RegChangeReasonEx GetRegChangeReasonsEx()
		{
			if (_ffdVersion < 3)
				throw EcrException.UnsupportedFfd(_ffdVersion);
			
			// Starts from the mode differences against the snapshot, then ORs in one reason bit
			// for each raised flag.
			var reasons = Mode.GetModifyReasonEx(ModeOriginal);

			if (_ofdModified)
				reasons |= RegChangeReasonEx.Ofd;
			if (_ownerModified)
				reasons |= RegChangeReasonEx.OwnerName;
			if (_addressOrLocationModified)
				reasons |= RegChangeReasonEx.AddressLocation;
			if (_taxationModified)
				reasons |= RegChangeReasonEx.Taxations;
			if (_otherModified)
				reasons |= RegChangeReasonEx.Others;

			return reasons;
		}

		public RegChangeReasonEx AutoReasons //  для продвинутых пользователей 
		{
			get
			{
				// Adds the Fs reason only for ChangeFs registrations; for other types it ORs in
				// NotApplicable.
				return GetRegChangeReasonsEx() | (_regType == RegistrationType.ChangeFs ? RegChangeReasonEx.Fs : RegChangeReasonEx.NotApplicable);
			}
		}

		public IFiscalRequisite Complete(RegChangeReasonEx reasons)
		{
			if (_ffdVersion < 3)
				throw EcrException.UnsupportedFfd(_ffdVersion);
			// Explicit reasons are rejected for Create registrations. Otherwise they are kept in
			// CustomReasonEx, which a subclass's Complete may prefer over AutoReasons.
			if (_regType == RegistrationType.Create)
				throw new InvalidOperationException(String.Format("Не действительный тип документа {0} для операции", _regType));
            CustomReasonEx = reasons;
            return Complete();
		}

		protected RegChangeReasonEx CustomReasonEx { get; private set; }
	}
}
