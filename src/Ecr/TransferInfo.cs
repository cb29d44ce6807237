/*
 * Supplier and agent details supplied by a caller, which CreateModel converts into the model's
 * TransferData.
 */
using System;
using Draveren.Model;

namespace Draveren.Ecr
{
	public class TransferInfo
	{
		public AgentType Kind;

		/// <summary>
		/// Supplier starts out non-null and CreateModel dereferences it unconditionally, so it must
		/// not be set to null.
		/// </summary>
		public class SupplierInfo
		{
			public String Name;
			public String TaxId;
			public String Phones;
		}
		public class TransferOperator
		{
			public String Name;
			public String TaxId;
			public String Address;
			public String Phones;
		}
		/// <summary>
		/// Common phone and operation fields of the two agent variants.
		/// </summary>
		public class BaseAgent
		{
			public String Phones;
			public String Operation;
		}

		public class BankAgentInfo : BaseAgent
		{
			public TransferOperator Operator;
		}

		public class AgentInfo : BaseAgent
		{
			public String AcceptorPhones;
		}

		public SupplierInfo Supplier = new SupplierInfo();

		public BankAgentInfo BankAgent;
		public AgentInfo Agent;

		internal TransferData CreateModel()
		{

			// Each phone string goes through Utils.ParsePhones. A null BankAgent or Agent gives a
			// null part in the model. A bank agent with no Operator gets null operator name, tax
			// id and address, and a null string passed to ParsePhones for the operator phone.
			var res = new TransferData
			{
				Kind = Kind,
				SupplierTaxId = Supplier.TaxId,
				Supplier = new Supplier
				{
					Name = Supplier.Name,
					Phone = Utils.ParsePhones(Supplier.Phones),
				},
				BankAgent = BankAgent == null ? null : new BankAgent
				{
					AgentPhone = Utils.ParsePhones(BankAgent.Phones),
					AgentOperation = BankAgent.Operation,
					OperatorName = BankAgent.Operator?.Name,
					OperatorTaxId = BankAgent.Operator?.TaxId,
					OperatorAddress = BankAgent.Operator?.Address,
					OperatorPhone = Utils.ParsePhones(BankAgent.Operator?.Phones),
				},
				SimpleAgent = Agent == null ? null : new Agent
				{
					AgentPhone = Utils.ParsePhones(Agent.Phones),
					AcceptorPhone = Utils.ParsePhones(Agent.AcceptorPhones),
					AgentOperation = Agent.Operation,
				}
			};


			return res;
		}
	}
}
