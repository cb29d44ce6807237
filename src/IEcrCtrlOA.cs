using System;
using System.Runtime.InteropServices;
using Draveren.Ecr;

namespace Draveren
{
    /// <summary>
    /// Top-level COM object. It handles the connection, shift control and document creation, and
    /// gives access to the service and info sub-objects.
    /// </summary>
    [ComVisible(true)]
    public interface IEcrCtrlOA
    {
        /// <summary>
        /// Read-only. Operator, clock, header and footer below are writable.
        /// </summary>
        GeneralStatus Status { get; }

        string Operator
        { get; set; }

        DateTime Clock
        { get; set; }

        string Header
        { get; set; }

        string Footer
        { get; set; }

        /// <summary>
        /// Opens the link on the given port number at the given baud rate.
        /// </summary>
        void Connect(Int32 port, Int32 baudrate);
        /// <summary>
        /// Declared on the interface so COM clients, which have no using block, can call it
        /// directly.
        /// </summary>
        void Dispose();
        void OpenShift();
        void CloseShift();
        void AbortOpenedDoc();
        void XReport();
        void OfdReport();

        /// <summary>
        /// Creates new instance of IFiscalDocWithItemsOA
        /// </summary>
        /// <param name="optionalRequisites">Optional document parameters: Fs.Native.TaxationType for taxation;
		///   string for customer address; string for sender e-mail</param>
        /// <returns>Instance of IFiscalDocWithItemsOA</returns>
        IFiscalDocWithItemsOA BeginSale(Object optionalRequisites = null);

        /// <summary>
        /// Creates new instance of IFiscalDocWithItemsOA.
        /// </summary>
        /// <param name="optionalRequisites">Optional requisites for document: Fs.Native.TaxationType for taxation;
		///   string for customer address; string for sender e-mail</param>
        /// <returns>Instance of IFiscalDocWithItemsOA</returns>
        IFiscalDocWithItemsOA BeginReturn(Object optionalRequisites = null);

        /// <summary>
        /// Creates new instance of INonfiscalDocOA
        /// </summary>
        /// <param name="optionalRequisites">Optional requisites for document: CmdExecutor.NFDocType for type of document;
        /// string for document title</param>
        /// <returns>Instance of INonfiscalDocOA</returns>
        INonfiscalDocOA BeginNonfiscal(Object optionalRequisites = null);

        /// <summary>
        /// Service commands and read-only register information live on these sub-objects rather
        /// than here.
        /// </summary>
        IEcrServiceOA Service { get; }
        IEcrInfoOA Info { get; }

        /// <summary>
        /// Creates new instance of IFiscalDocWithItemsOA.
        /// </summary>
        /// <param name="reason">Corection reason</param>
        /// <param name="optionalRequisites">Optional requisites for document: Fs.Native.TaxationType for taxation;
		///   string for customer address; string for sender e-mail</param>
        /// <returns>Instance of IFiscalDocWithItemsOA</returns>
        IFiscalDocWithItemsOA BeginCorr(IBeginCorrParams reason, Object optionalRequisites = null);
    }
}
