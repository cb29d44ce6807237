/*
 * Int values that state whether an acknowledgement is expected (1) or not (0).
 */
namespace Draveren
{
    internal enum KktFacilityEnum : int
    {
        AcknowledgeNotExpected = 0,
        AcknowledgeExpected = 1,
    }
}
