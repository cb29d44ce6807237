/*
 * Ex counterparts of the registration calls; they take extended data types but still return an
 * FdRequisiteBase.
 */
namespace Fs.Native
{
    public interface ILifecycle2 : ILifecycle
    {
        FsAnswer BeginRegistrationEx(RegistrationType type);
        FsAnswer EndRegistrationEx(RegistrationDataEx data, out FdRequisiteBase requisite);
        FsAnswer EndRegChangeEx(RegChangeDataEx data, out FdRequisiteBase requisite);
    }
}
