/*
 * Byte correction kinds, Self (0) or by Request (1), each with display text.
 */
namespace Draveren.Model
{
    public enum CorrectionKind : byte
    {
        [DescriptionSL("Самостоятельно")]
        Self = 0,

        [DescriptionSL("По предписанию")]
        Request = 1
    }
}
