/*
 * COM-visible, read-only FS state: id, lifecycle phase, AlertType flags, last document time and
 * number, version, production flag and expiry date.
 */
using System;
using Fs.Native;
using System.Runtime.InteropServices;

namespace Draveren
{
    [ComVisible(true)]
    public interface IFsInfoOA
    {
        string FsId { get; }
        LifecyclePhaseType Phase { get; }
        AlertType Alerts { get; }
        DateTime LastDocTime { get; }
        uint LastDocNum { get; }
        string Version { get; }
        Boolean IsProduction { get; }
        DateTime Expired { get; }
    }
}
