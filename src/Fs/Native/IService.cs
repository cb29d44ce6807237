/*
 * Status and identity queries, each returning an FsAnswer with its data in out parameters.
 */
using System;

namespace Fs.Native
{
    public interface IService
    {
        FsAnswer GetStatus(out StatusData status);
        FsAnswer GetFsId(out string fsId);
        FsAnswer GetDateEnd(out DateTime date);
        FsAnswer GetVersion(out VersionData version);
        FsAnswer GetErrorDetails(out byte[] details);
        FsAnswer GetRegStat(out RegStat regStat);
    }
}
