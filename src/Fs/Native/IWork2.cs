/*
 * Ex versions of the shift End calls that also return AlertType flags.
 */
namespace Fs.Native
{
    public interface IWork2 : IWork
    {
        FsAnswer EndOpenShiftEx(out FdRequisite data, out AlertType Alerts);
        FsAnswer EndCloseShiftEx(out FdRequisite data, out AlertType Alerts);
    }
}
