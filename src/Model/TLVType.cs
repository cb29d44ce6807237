/*
 * Value encodings numbered 0 to 9, with Auto as the zero default.
 */
namespace Draveren.Model
{
    public enum TLVType
    {
        Auto = 0,
        Byte = 1,
        ASCII = 2,
        Int16LE = 3,
        Int32LE = 4,
        UnixTime = 5,
        VLN = 6,
        FVLN = 7,
        STLV = 8,
        FDS = 9,
    }
}
