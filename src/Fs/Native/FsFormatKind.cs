/*
 * Enumerates two format kinds, coded 0 and 1.
 */
namespace Fs.Native
{
    public enum FsFormatKind
    {
        Fs1 = 0,
        Fs11 = 1,
    }
}
