/*
 * Open/Close and CriticalEnter/CriticalExit are paired calls. Documents go in through AddDocument,
 * and pending containers are fetched and acknowledged by FD number.
 */
using System;
using Fs.Native;

namespace Draveren
{
    public interface IFiscalStorage
    {
        void Open();
        void Close();
		void CriticalEnter();
		void CriticalExit();

		IFiscalRequisite AddDocument(ITlvDocument document);
		Boolean GetPending(out byte[] container, out UInt32 fdNumber);
		IMessage PutAcknowledge(UInt32 fdNumber, byte[] container);

		string SerialNumber { get; }
        Boolean OfdConnected {set;}
    }
}
