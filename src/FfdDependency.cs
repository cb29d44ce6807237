/*
 * Reads the device's FfdVersion parameter once and shares it. Objects built while the controller
 * has a Context store the value there, and others keep their own. Only RetCodeException is caught,
 * falling back to version 1, and _brifFfd is true only for version 1.
 */
namespace Draveren
{
    public abstract class FfdDependency
    {
        protected EcrCtrl _ecr;
        private FfdDependency _dataHolder;
        private uint __ffdVersion;
        private bool __brifFfd;

        protected FfdDependency(EcrCtrl ecr)
        {
            _ecr = ecr;
            this._dataHolder = _ecr.Context ?? this;

            // Skipped when Commands is null, leaving the version at 0 and _brifFfd false.
            if (ecr.Commands != null && _dataHolder.__ffdVersion == 0)
            {
                try
                {
                    string ver = ecr.Commands.CmdGetParam(Native.CmdExecutor.ParameterCode.FfdVersion);
                    _dataHolder.__ffdVersion = uint.Parse(ver);
                }
                catch (RetCodeException)
                {
                    _dataHolder.__ffdVersion = 1;
                }

                _dataHolder.__brifFfd = _dataHolder.__ffdVersion == 1;
            }
        }

        protected uint _ffdVersion { get { return _dataHolder.__ffdVersion; } }
        protected bool _brifFfd { get { return _dataHolder.__brifFfd; } }
    }
}
