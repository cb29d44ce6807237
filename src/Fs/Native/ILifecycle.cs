/*
 * Registration and closing are Begin/End pairs. Each End call takes the data and returns the
 * resulting requisite through an out parameter.
 */
namespace Fs.Native
{
    public enum RegistrationType : byte { Create, ChangeFs, Change }

    public interface ILifecycle
    {
        FsAnswer BeginRegistration(RegistrationType type);
        FsAnswer EndRegistration(RegistrationData data, out FdRequisiteBase requisite);
        FsAnswer EndRegChange(RegChangeData data, out FdRequisiteBase requisite);

        FsAnswer BeginClose();
        FsAnswer EndClose(CloseData data, out FdRequisiteBase requisite);
    }
}
