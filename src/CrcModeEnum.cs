/*
 * Three int-backed levels of CRC checking: none (0), header only (1) or the whole (2).
 */
namespace Draveren
{
    internal enum CrcModeEnum : int
    {
        NoCheck = 0,
        CheckHeaderOnly = 1,
        CheckWhole = 2,
    }
}
