/*
 * Generic base for fiscal documents. The constructor reads the device id, registration info and
 * storage id from Ecr.Info once, so later changes there are not seen by this instance. A
 * subclass's Complete creates _model, calls _fillModel and then _complete. Subclass overrides of
 * _fillModel call the base version first. _complete hands the model to Ecr.Fdm.AddDocument and
 * marks the instance finished, so a second submission throws. Name/value pairs from AddInfo are
 * copied into the model during _fillModel, so they must be added before Complete.
 */
using System;
using System.Collections.Generic;
using Draveren.Model;
using Fs.Native;

namespace Draveren.Ecr
{
	public abstract class DocBase<T> : EcrContext
		where T : FiscalDocument
	{
		protected bool _finished;
		protected T _model;
		public string Title;
		protected EcrOperator _operator;
		protected String _ecrId;
		protected String _fsId;
		protected RegInfo _ecrRegInfo;

		protected DocBase(EcrCtrl factory, EcrOperator operat, String title)
			: base(factory)
		{
			_operator = operat;
			this.Title = title;
			var info = this.Ecr.Info;
			_ecrId = info.EcrInfo.Id;
			_ecrRegInfo = info.RegInfo;
			_fsId = info.FsId;
		}

		public abstract IFiscalRequisite Complete();

		public EcrOperator Operator
		{
            get
            {
                return _operator;
            }
		}
		public String EcrId
		{
			get
			{
				return _ecrId;
			}
		}

		public String FsId
		{
			get
			{
				return _fsId;
			}
		}

		public RegInfo RegInfo
		{
			get
			{
				return _ecrRegInfo;
			}
		}

		private List<NamedValue> _infos = new List<NamedValue>();

		protected virtual void _fillModel()
		{
			// Without the registered status bit, only a Register instance whose RegType is not
			// Change may continue. Every other document type throws here.
			var isReg = (Ecr.Info.EcrStatus & Draveren.Native.CmdExecutor.Status.Registred) != 0;

			if (!isReg)
			{
				if (!(this is Register)
					|| (this as Register).RegType == RegistrationType.Change
					)
				{
					throw new EcrException("Для формирования ФД необходимы данные регистрации ККТ");
				}
			}
			_model.DT = DateTime.Now;
			_model.Title = this.Title;
			// The CommonSettings flag picks between the plain name and the position-prefixed form
			// built by EcrOperator.NameAndPosition.
			_model.Operator = _ecr.CommonSettings.AddPositionToCashierName ? this.Operator.NameAndPosition : this.Operator.Name;
			_model.OperatorTaxId = this.Operator.TaxId;
			_model.EcrId = EcrId;
			_model.FsId = _fsId;
			// Owner and address fields are copied only for a registered device; an unregistered
			// first registration leaves them to the subclass.
			if (isReg)
			{
				_model.RegId = _ecrRegInfo.RegId;
				_model.OwnerTaxId = _ecrRegInfo.OwnerTaxId;
				_model.OwnerName = _ecrRegInfo.OwnerName;
				_model.LocationAddress = _ecrRegInfo.Address;

				if (_ecrRegInfo.Mode.SCO != null)
				{
					_model.AutomatId = _ecrRegInfo.Mode.SCO.ScoId;
					_model.AutomatRemotePrinter = _ecrRegInfo.Mode.SCO.RemotePrinter;
				}
			}

			_model.Infos.AddRange(_infos);
		}

		protected IFiscalRequisite _complete()
		{
			if (Ecr.Fdm == null)
				throw new EcrException("ФН не был доступен при нициализации ККТ");
			if (_finished)
				throw EcrException.ReceiptAlreadyFinished;

			try
			{
				var result = Ecr.Fdm.AddDocument(_model);
				// Set only after AddDocument returns, so a call that throws leaves _finished
				// false.
				_finished = true;
				return result;
			}
			catch(Exception)
			{
				throw;
			}
		}

		public void AddInfo(String name, String value)
		{
			_infos.Add(new NamedValue { Name = name, Value = value });
		}

		/// <summary>
		/// true если значения неопределёны, или оба пусты, или эквивалентны по содержимому
		/// </summary>		
		internal static bool RerquisitesAreEqual(String one, String two)
		{
			// Null and empty count as the same value, so (null, "") is equal; any other pair is
			// compared by string content.
			if (String.IsNullOrEmpty(one) && String.IsNullOrEmpty(two))
				return true;	
			return Object.Equals(one,two);
		}

	}
}
