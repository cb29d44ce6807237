/*
 * Contract for reading stored documents, acknowledgements and registration data. Each method
 * returns an FsAnswer status and passes its data through out parameters, so the answer has to be
 * checked before the output is used.
 */
using Draveren.Model;

namespace Fs.Native
{
    public interface IArchive
    {
        FsAnswer GetDocument(uint number, out ArchiveDoc doc);
        FsAnswer GetAcknowledge(uint number, out ArcAck ack);
        FsAnswer GetNoAckCounter(out ushort counter);
        FsAnswer GetRegistration(out RegInfo reg);
        /// <summary>
        /// Overloads that take a byte regNum return change records such as RegChangeInfo instead of
        /// RegInfo.
        /// </summary>
        FsAnswer GetRegistration(byte regNum, out RegChangeInfo reg);
        FsAnswer GetRegParam(ushort tag, out TLV<TLVTag> data);
        FsAnswer GetRegParam(byte regNum, ushort tag, out TLV<TLVTag> data);
        /// <summary>
        /// Reading is split in two: a Begin call returns the header or sets the target, and Next
        /// calls then return further parts.
        /// </summary>
        FsAnswer BeginReadDocument(uint fiscalNumber, out TLV<TLVTag> header);
        FsAnswer NextReadDocument(out TLV<TLVTag> documentPart);
        FsAnswer BeginReadReg(byte regNum);
        FsAnswer NextReadReg(out TLV<TLVTag> req);

        FsAnswer Reset(byte code);
    }
}
