/*
 * Holds a byte array together with an arbitrary source object.
 */
namespace Draveren
{
    public class TlvAndSource
    {
        public byte[] Bytes;
        public object Source;
    }
}
