/*
 * Extends the item wrapper with properties that read and write the wrapped entry directly, plus
 * agent and supplier data gathered in a separate proxy. The proxy holds its own agent and supplier
 * objects, which callers fill through the Transfer property. Nothing reaches the entry until
 * ApplyTransferInfo copies them, and Receipt.AddEntry calls it just before adding the entry.
 */
using Draveren.Ecr;
using Draveren.Model;

namespace Draveren.OA
{
    public class DocItemEx : DocItem, IFiscalDocItemExOA
    {
        /// <summary>
        /// Created once per item, so values set through Transfer build up until the item is added.
        /// </summary>
        readonly TransferInfoProxy _transferProxy;
        internal DocItemEx(ReceiptEntry entry) : base(entry) 
        {
            _transferProxy = new TransferInfoProxy();
        }

        public ItemPaymentKind Payment
        {
            get { return _entry.PaymentKind; }
            set { _entry.PaymentKind = value; }
        }

        public ItemFlags Kind
        {
            get { return _entry.Kind; }
            set { _entry.Kind = value; }
        }
        public string Measure
        {
            get { return _entry.Measure; }
            set { _entry.Measure = value; }
        }
        public string Code
        {
            get { return _entry.Code; }
            set { _entry.Code = value; }
        }
        public string OriginalOf
        {
            get { return _entry.OriginalOf; }
            set { _entry.OriginalOf = value; }
        }
        public string CustomsId
        {
            get { return _entry.CustomsId; }
            set { _entry.CustomsId = value; }
        }
        /// <summary>
        /// Exposed as double and converted to and from the entry's decimal, so a value that double
        /// cannot hold exactly may shift slightly.
        /// </summary>
        public double ExciseAmount
        {
            get { return (double)_entry.ExciseAmount; }
            set { _entry.ExciseAmount = (decimal)value; }
        }
        public ITransferOA Transfer
        {
            get { return _transferProxy; }
        }

        internal void ApplyTransferInfo()
        {
            // An unspecified agent kind means there is no transfer data, and the entry's Transfer
            // is left as it was.
            if (_transferProxy?.Agent?.Kind == AgentType.Unspecified)
                return;

            // At most one agent branch is filled, chosen by kind. For example, Kind = Payment
            // fills Agent with operation and phones and leaves BankAgent null, and Kind = Bank
            // does the reverse with operator details. Other kinds leave both null, and Supplier is
            // built in every case.
            _entry.Transfer = new TransferInfo()
            {
                Kind = _transferProxy.Agent.Kind,
                BankAgent = (_transferProxy.Agent.Kind == AgentType.Bank || _transferProxy.Agent.Kind == AgentType.BankSub)
                    ?
                    new TransferInfo.BankAgentInfo()
                    {
                        Operation = _transferProxy.Agent.Operation,
                        Phones = _transferProxy.Agent.Phones,
                        Operator = new TransferInfo.TransferOperator()
                        {
                            Address = _transferProxy.Agent.OperatorAddress,
                            Name = _transferProxy.Agent.OperatorName,
                            Phones = _transferProxy.Agent.OperatorPhones,
                            TaxId = _transferProxy.Agent.OperatorTaxId,
                        },
                    }
                    : null
                ,
                Agent = (_transferProxy.Agent.Kind == AgentType.Payment || _transferProxy.Agent.Kind == AgentType.PaymentSub)
                    ?
                    new TransferInfo.AgentInfo()
                    {
                        Operation = _transferProxy.Agent.Operation,
                        Phones = _transferProxy.Agent.Phones,
                        AcceptorPhones = _transferProxy.Agent.AcceptorPhones,
                    }
                    : null
                ,
                Supplier = new TransferInfo.SupplierInfo()
                {
                    Name = _transferProxy.Supplier.Name,
                    TaxId = _transferProxy.Supplier.TaxId,
                    Phones = _transferProxy.Supplier.Phones,
                },
            };
        }
    }

    /// <summary>
    /// Callers see this as Transfer; Agent and Supplier return the same two instances each time, so
    /// callers fill them in place.
    /// </summary>
    public class TransferInfoProxy : ITransferOA
    {
        private readonly AgentInfo _agent;
        private readonly SupplierInfo _supplier;
        internal TransferInfoProxy()
        {
            _agent = new AgentInfo();
            _supplier = new SupplierInfo();
        }
        public IAgentOA Agent
        {
            get { return _agent; }
        }

        public ISupplierOA Supplier
        {
            get { return _supplier; }
        }

        /// <summary>
        /// Flat holder for every agent field; ApplyTransferInfo picks which ones to copy according
        /// to Kind.
        /// </summary>
        private class AgentInfo : IAgentOA
        {
            public AgentType Kind { get; set; }
            public string Phones { get; set; }
            public string Operation { get; set; }
            public string AcceptorPhones { get; set; }

            public string OperatorName { get; set; }
            public string OperatorTaxId { get; set; }
            public string OperatorAddress { get; set; }
            public string OperatorPhones { get; set; }

        }
        /// <summary>
        /// These fields are copied into every applied transfer, whatever the agent kind.
        /// </summary>
        private class SupplierInfo : ISupplierOA
        {
            public string Name { get; set; }
            public string TaxId { get; set; }
            public string Phones { get; set; }
        }
    }
}
