using Draveren;
using System;
using System.Runtime.InteropServices.ComTypes;

namespace Draveren
{
    public interface IOfdServer
    {
        byte[] PutMessage(UInt32 fdNumber, byte[] container);
    }
}
