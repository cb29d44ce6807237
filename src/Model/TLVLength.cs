/*
 * Int-backed length mode: Auto (0, the default), Variable (1) or Fixed (2).
 */
namespace Draveren.Model
{
    public enum TLVLength : int
    {
        Auto = 0,

        Variable = 1,

        Fixed = 2
    }
}
