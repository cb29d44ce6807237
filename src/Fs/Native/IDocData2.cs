/*
 * Adds a query of the current size, returned through an out uint.
 */
namespace Fs.Native
{
    public interface IDocData2 : IDocData
    {
        FsAnswer GetCurrentSize(out uint size);
    }
}
