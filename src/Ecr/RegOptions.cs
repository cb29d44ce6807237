/*
 * Registration mode options of a device. One constructor reads them from the stored registration
 * record and its TLV set. _fillModel writes them into a registration document, and _fsNativeMode
 * packs a subset into the native mode bits. GetModifyReasonEx compares an edited copy against the
 * original and turns each difference into a re-registration reason bit. Clone and Equals back
 * RegBase's pattern of a snapshot plus an editable copy.
 */
using System;
using Draveren.Model;
using Fs.Native; using Draveren.Native;

namespace Draveren.Ecr
{
	public class RegOptions : ICloneable
	{
		public bool Standalone { get; set; }
		public bool Form { get; set; }
		public bool Encrypted { get; set; }
		public bool Internet { get; set; }
		public bool Excise { get; set; }
		public bool Service { get; set; }
		public bool Gambling { get; set; }
		public bool Lotery { get; set; }
		private AgentType _agent;
		public AgentType Agent
		{
			get
			{
				return _agent;
			}
			set
			{
				_agent = value;
			}
		}
		public SCOptions SCO { get; set; }

		internal RegOptions()
		{            
		}

		internal RegOptions(CmdExecutor.RegInfo ri, TLVWrapper<TLVTag> tlvs)
		{
			var mode = ri.ArchiveReg.Data.Mode;

			// Basic flags come from the archived mode bits, while excise, gambling and lottery
			// come from the ModeExt extension bits.
			this.Encrypted = (mode & RegModeType.Crypto) != 0;
			this.Standalone = (mode & RegModeType.Standalone) != 0;
			this.Form = (mode & RegModeType.FormMode) != 0;
			this.Service = (mode & RegModeType.Service) != 0;
			this.Internet = (mode & RegModeType.Internet) != 0;
			this.Excise = (ri.ModeExt & RegModeExType.Excise) != 0;
			this.Gambling = (ri.ModeExt & RegModeExType.Gambling) != 0;
			this.Lotery = (ri.ModeExt & RegModeExType.Lotery) != 0;

			// SCO is created only when the Automatic bit is set, so SCO being non-null means
			// automatic mode everywhere else in this class.
			if ((mode & RegModeType.Automatic) != 0)
			{
				string id;
				tlvs.Find(TLVTag.AutomatId, out id);
				// remote starts from the ModeExt bit and is passed by ref to TryFind for the
				// matching TLV tag.
				var remote = (ri.ModeExt & RegModeExType.AutomatRemotePrinter) != 0;
				tlvs.TryFind(TLVTag.AutomatRemotePrinter, ref remote, false);
				this.SCO = new SCOptions
				{
					RemotePrinter = remote,
					ScoId = id,
				};
			}
			// Preset to Unspecified before TryFind, which receives the field by ref.
			this._agent = AgentType.Unspecified;
			tlvs.TryFind(TLVTag.Agent_Kind, ref _agent, false);
		}

		internal void _fillModel(RegDocument _model)
		{
			_model.RegModeCrypto = this.Encrypted;
			_model.RegModeStandalone = this.Standalone;
			// Automatic mode is not stored as its own flag; it is true exactly when SCO is
			// non-null.
			_model.RegModeAutomatic = this.SCO != null;
			_model.RegModeService = this.Service;
			_model.RegModeForm = this.Form;
			_model.RegModeInternet = this.Internet;
			_model.RegModeExcise = this.Excise;
			_model.RegModeGambling = this.Gambling;
			_model.RegModeLotery = this.Lotery;
			_model.Agent_Kind = this._agent;

			if (_model.RegModeAutomatic)
			{
				_model.AutomatId = this.SCO.ScoId;
				_model.AutomatRemotePrinter = this.SCO.RemotePrinter;
			}
		}

		public RegModeType _fsNativeMode()
		{
			// Only six options map to native bits; Excise, Gambling, Lotery and Agent are not
			// included. For example, Encrypted and Internet both set give Crypto | Internet.
			RegModeType res = 0;
			if (SCO != null)
				res |= RegModeType.Automatic;
			if (Encrypted)
				res |= RegModeType.Crypto;
			if (Form)
				res |= RegModeType.FormMode;
			if (Service)
				res |= RegModeType.Service;
			if (Standalone)
				res |= RegModeType.Standalone;
			if (Internet)
				res |= RegModeType.Internet;
			return res;
		}

		/// <summary>
		/// Called on the edited copy with the original as beforeEdit. Each on/off option
		/// contributes its On or Off reason only when it changed.
		/// </summary>
		internal RegChangeReasonEx GetModifyReasonEx(RegOptions beforeEdit)
		{
			var result = RegChangeReasonEx.NotApplicable;

			result |= SelectReason(this.Standalone, beforeEdit.Standalone, RegChangeReasonEx.StandaloneOn, RegChangeReasonEx.StandaloneOff);
			result |= SelectReason(this.SCO != null, beforeEdit.SCO != null, RegChangeReasonEx.ScoOn, RegChangeReasonEx.ScoOff);
			result |= SelectReason(this.Form, beforeEdit.Form, RegChangeReasonEx.FormOn, RegChangeReasonEx.FormOff);
			result |= SelectReason(this.Internet, beforeEdit.Internet, RegChangeReasonEx.InternetOn, RegChangeReasonEx.InternetOff);
			// Agent counts as on for any value other than Unspecified, so switching between two
			// specified kinds gives no reason here.
			result |= SelectReason(this.Agent != AgentType.Unspecified, beforeEdit.Agent != AgentType.Unspecified, 
				RegChangeReasonEx.AgentOn, RegChangeReasonEx.AgentOff);

			result |= SelectReason(this.Gambling, beforeEdit.Gambling, RegChangeReasonEx.GamblingOn, RegChangeReasonEx.GamblingOff);
			result |= SelectReason(this.Lotery, beforeEdit.Lotery, RegChangeReasonEx.LoteryOn, RegChangeReasonEx.LoteryOff);

			// Независимо от изменения:
			result |= SelectReason(this.Excise, beforeEdit.Excise, RegChangeReasonEx.Others, RegChangeReasonEx.Others);
			result |= SelectReason(this.Service, beforeEdit.Service, RegChangeReasonEx.Others, RegChangeReasonEx.Others);          
			result |= SelectReason(this.Encrypted, beforeEdit.Encrypted, RegChangeReasonEx.Others, RegChangeReasonEx.Others);

			// ScoId and RemotePrinter changes are checked only when SCO exists both before and
			// after. Adding or removing SCO is already covered by ScoOn or ScoOff.
			if (this.SCO != null  && beforeEdit.SCO != null && this.SCO.ScoId != beforeEdit.SCO.ScoId)
			{
				result |= RegChangeReasonEx.ScoId;
			}
			if (this.SCO != null && beforeEdit.SCO != null && this.SCO.RemotePrinter != beforeEdit.SCO.RemotePrinter)
			{
				result |= RegChangeReasonEx.Others;
			}

			return result;
		}
		
		RegChangeReasonEx SelectReason(bool newVal, bool oldVal, RegChangeReasonEx toReason, RegChangeReasonEx fromReason)
		{
			// Unchanged gives NotApplicable, turned on gives toReason, and turned off gives
			// fromReason. Two unequal booleans always have one true value, so the throw cannot be
			// reached.
			if (newVal == oldVal)
				return RegChangeReasonEx.NotApplicable;

			if (newVal)
				return toReason;
			else if (oldVal)
				return fromReason;

			throw new InvalidOperationException();
		}


		/// <summary>
		/// Deep copy: SCO gets a new SCOptions, so editing the copy's SCO leaves the original
		/// unchanged.
		/// </summary>
		public object Clone()
		{
			return
				new RegOptions
				{
					Standalone = this.Standalone,
					Form = this.Form,
					Encrypted = this.Encrypted,
					Internet = this.Internet,
					Excise = this.Excise,
					Service = this.Service,
					Gambling = this.Gambling,
					Lotery = this.Lotery,
					Agent = this.Agent,

					SCO = this.SCO == null ? null : new SCOptions
					{
						ScoId = this.SCO.ScoId,
						RemotePrinter = this.SCO.RemotePrinter,
					}
				};
		}

		/// <summary>
		/// Compares every flag, Agent, and SCO by content. A null SCO equals only a null SCO.
		/// </summary>
		public override bool Equals(object obj)
		{

			var other = obj as RegOptions;
			if (other == null) return false;
			
			if (other.Standalone != this.Standalone) return false;
			if (other.Form != this.Form) return false;
			if (other.Encrypted != this.Encrypted) return false;
			if (other.Internet != this.Internet) return false;
			if (other.Excise != this.Excise) return false;
			if (other.Service != this.Service) return false;
			if (other.Gambling != this.Gambling) return false;
			if (other.Lotery != this.Lotery) return false;
			if (other.Agent != this.Agent) return false;

			if (other.SCO == null && this.SCO != null) return false;
			if (other.SCO != null && this.SCO == null) return false;
			if (other.SCO != null && this.SCO != null)
			{
				if (other.SCO.ScoId != this.SCO.ScoId) return false;
				if (other.SCO.RemotePrinter != this.SCO.RemotePrinter) return false;
			}

			return true;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	/// <summary>
	/// Automat settings. Their presence on RegOptions marks automatic mode, and ScoId starts out
	/// empty.
	/// </summary>
	public class SCOptions
	{
		public String ScoId = String.Empty;
		public bool RemotePrinter;
	}
}
