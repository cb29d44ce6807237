using System;
using System.Collections.Generic;
using Fs.Native;

namespace Draveren
{
    public interface ITlvDocument
    {
        byte[] Tlv { get; }
        UInt16 Type { get; }
        IEnumerable<TlvAndSource> TlvList { get; }

        object Essential { get; }
    }
}
