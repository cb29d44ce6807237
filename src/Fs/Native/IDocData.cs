/*
 * Aborts the data or appends a serialized TLV byte list; each call returns an FsAnswer status.
 */
namespace Fs.Native
{
    public interface IDocData
    {
        FsAnswer Abort();
        FsAnswer Add(byte[] tlvList);
    }
}
