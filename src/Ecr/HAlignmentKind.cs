/*
 * Int-backed horizontal alignment, with Left as zero and so the default value.
 */
namespace Draveren.Ecr
{
    public enum HAlignmentKind : int
    {
        Left = 0,
        Center = 1,
        Right = 2
    }
}
