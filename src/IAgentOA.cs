/*
 * COM-visible, settable agent details reached through ITransferOA.Agent. Kind is an AgentType
 * flags value, so several kinds can be combined; the other members are free strings.
 */
using Draveren.Model;
using System;
using System.Runtime.InteropServices;

namespace Draveren
{
    [ComVisible(true)]
    public interface IAgentOA
    {
        AgentType Kind { get; set; }
        String Phones { get; set; }
        String Operation { get; set; }
        String AcceptorPhones { get; set; }

        String OperatorName { get; set; }
        String OperatorTaxId { get; set; }
        String OperatorAddress { get; set; }
        String OperatorPhones { get; set; }
    }
}
