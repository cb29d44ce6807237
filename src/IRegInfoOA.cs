/*
 * COM-visible, read-only registration record: identifiers, date, place, OFD and owner details, one
 * Sg flag per registration mode, and SCO settings.
 */
using System;
using System.Runtime.InteropServices;

namespace Draveren
{
    [ComVisible(true)]
    public interface IRegInfoOA
    {
        string RegId { get; }
        DateTime RegDT { get; }
        String RegAddress { get; }
        String RegLocation { get; }
        String OfdTaxId { get; }
        String OfdName { get; }
        String OwnerTaxId { get; }
        String OwnerName { get; }
        Boolean SgStandalone { get; }
        Boolean SgForm { get; }
        Boolean SgEncrypted { get; }
        Boolean SgInternet { get; }
        Boolean SgExcise { get; }
        Boolean SgService { get; }
        Boolean SgGambling { get; }
        Boolean SgLotery { get; }
        String ScoId { get; }
        Boolean ScoRemotePrinter { get; }
        /// <summary>
        /// AgentType is a flags enum, so several agent kinds can be set at once.
        /// </summary>
        Draveren.Model.AgentType Agent { get; }
    }
}
