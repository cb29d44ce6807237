/*
 * Sends a container for an FD number and returns the bytes that come back.
 */
using System;

namespace Draveren
{
    public interface IOfdServer
    {
        byte[] PutMessage(UInt32 fdNumber, byte[] container);
    }
}
