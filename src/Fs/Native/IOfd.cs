/*
 * OFD exchange: status, a connection flag, a message read that gives the length first and then
 * chunks by offset and length, and acknowledgement submission.
 */
using System;

namespace Fs.Native
{
    public interface IOfd
    {
        FsAnswer GetStatus(out OfdStatus status);
        FsAnswer SetConnected(bool connected);
        FsAnswer BeginRead(out UInt16 messageLength);
        FsAnswer NextRead(UInt16 offset, UInt16 length, out byte[] data);
        FsAnswer AbortRead();
        FsAnswer EndRead();
        FsAnswer PutAcknowledge(byte[] data, out AcknowledgeResult result);
    }
}
