using Fs.Native;
using Draveren.Ecr;
using System.Runtime.InteropServices.ComTypes;

namespace Draveren.Automation
{
    internal delegate void LocalInitDelegate(EcrCtrl ecr);
}
