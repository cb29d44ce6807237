/*
 * A document as raw TLV bytes, with a 16-bit type, enumerable TLV entries and an untyped Essential
 * object.
 */
using System;
using System.Collections.Generic;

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
