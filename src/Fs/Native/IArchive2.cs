/*
 * Extends IArchive with Ex variants that return extended record types for registrations and
 * documents.
 */
namespace Fs.Native
{
    public interface IArchive2 : IArchive
    {
        FsAnswer GetRegistrationEx(out RegInfoEx reg);
        FsAnswer GetRegistrationEx(byte regNum, out RegChangeInfoEx reg);
        FsAnswer GetDocumentEx(uint number, out ArchiveDocEx doc);
    }
}
