/*
 * Byte-backed read state: Idle (0, the default) or Reading (1).
 */
namespace Fs.Native
{
    public enum MessageReadStatusType : byte
    {
        Idle, Reading
    }
}
