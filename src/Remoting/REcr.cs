/*
 * Exposes one device controller to remote callers, forwarding each call through the held EcrCtrl
 * to its Service, Commands, Context or Draveren members. LoadPictures and FwUpdate run their
 * device commands inside Context.LoggedRun. FwUpdate first checks the package against the device's
 * factory version, serial number and password, and throws EcrException before any upload.
 * InitializeLifetimeService returns null, so no Remoting lease expires the instance.
 */
using System;
using Draveren.Native;

namespace Draveren.Remoting
{
    /// <summary>ККТ для PowerShell и удалённых клиентов (.NET Remoting)</summary>
    public class REcr : MarshalByRefObject
    {
        internal WeakReference _wecr;
        /// <summary>Держит ККТ, пока открыта: кроме REcr её никто не держит (Fw16Getter хранит только REcr)</summary>
        private readonly EcrCtrl _ecr;
        private readonly string _id;

        public REcr(EcrCtrl ecr, string id)
        {
            _ecr = ecr;
            _wecr = new WeakReference(ecr);
            _id = id;
        }

        /// <summary>Заводской номер ККТ</summary>
        public string ConnectionId
        {
            get { return _id; }
        }

        public string GetParameter(uint index)
        {
            // The raw number is cast to ParameterCode, so a value with no named member is still
            // passed on.
            return _ecr.Service.GetParameter((CmdExecutor.ParameterCode)index);
        }

        public void SetParameter(uint index, string value)
        {
            _ecr.Service.SetParameter((CmdExecutor.ParameterCode)index, value);
        }

        /// <summary>Загрузка подготовленных данных картинок (PictureUtilite.BuildPicturesData)</summary>
        public void LoadPictures(byte[] data)
        {
            _ecr.Context.LoggedRun(() =>
            {
                _ecr.Commands.CmdLoadLogo(data);
                // Reached only if CmdLoadLogo did not throw; the cache path is chosen by the
                // device id from Info.EcrInfo.
                global::Draveren.Ecr.PicturesLoader.SaveCache(data, global::Draveren.Ecr.PicturesLoader.GetCachePath(_ecr.Info.EcrInfo.Id));
            });
        }

        public void SetClicheText(string text, bool header, bool print)
        {
            var cliche = header ? _ecr.Service.Header : _ecr.Service.Footer;
            cliche.SetText(text);
            if (print)
                cliche.Print(CmdExecutor.DocEndMode.Default);
        }

        /// <summary>Обновление ПО ККТ из пакета (данные файла .draveren); checkMajor - только тот же тип ПО, checkMinor - не старее текущей сборки</summary>
        public void FwUpdate(byte[] package, bool checkMajor, bool checkMinor, string password)
        {
            var fw = new FwPackage(package);
            FactoryVersion fv = _ecr.Draveren.FV;

            // The first failing check throws and nothing is sent. The board is always checked, the
            // type only with checkMajor and the build only with checkMinor; e.g. package build 200
            // against device build 205 fails with checkMinor and passes without it.
            if (fw.Board != fv.HwType)
                throw new EcrException(string.Format("Пакет обновления предназначен для платы {0}, плата ККТ {1}", fw.Board, fv.HwType));
            if (checkMajor && fw.Type != fv.FwType)
                throw new EcrException(string.Format("Тип ПО пакета {0} не совпадает с типом ПО ККТ {1}", fw.Type, fv.FwType));
            if (checkMinor && fw.Build < fv.FwBuild)
                throw new EcrException(string.Format("Сборка ПО пакета {0} ниже сборки ПО ККТ {1}", fw.Build, fv.FwBuild));
            // An empty serial list accepts any device; otherwise this device's connection id must
            // be listed.
            if (fw.Serials.Count > 0 && !fw.Serials.Contains(_id))
                throw new EcrException(string.Format("Пакет обновления не предназначен для ККТ с заводским номером {0}", _id));
            if (!fw.CheckPassword(password))
                throw new EcrException(password == null ? "Пакет обновления защищён паролем: укажите пароль" : "Неверный пароль пакета обновления");

            _ecr.Context.LoggedRun(() =>
            {
                _ecr.Trace(string.Format("Обновление ПО: плата {0}, тип {1}, сборка {2}, автор [{3}]", fw.Board, fw.Type, fw.Build, fw.Creator));
                for (int i = 0; i < fw.FirmwaresCount; i++)
                {
                    byte[] image = fw.Firmwares[i];
                    // Images go in slices of FwChunkSize bytes, the last one shorter, and the loop
                    // index is the image number; e.g. if the chunk were 1000, a 2500-byte image
                    // goes as offsets 0, 1000, 2000 with lengths 1000, 1000, 500.
                    for (int offset = 0; offset < image.Length; offset += CmdExecutor.FwChunkSize)
                        _ecr.Commands.CmdFwUpload((byte)i, fw.Type, fw.Build, image, offset, Math.Min(CmdExecutor.FwChunkSize, image.Length - offset));
                }
                if (fw.ResetRequired)
                    _ecr.Commands.CmdReset();
            });
        }

        /// <summary>Повторное подключение тем же экземпляром настроек (после обновления ПО)</summary>
        public void Reconnect()
        {
            // Reopens with the controller's own Instance, so the same settings are reused.
            _ecr.Open(_ecr.Instance);
        }

        /// <summary>Объект живёт, пока жив процесс (без аренды Remoting)</summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public override string ToString()
        {
            return "ККТ " + _id;
        }
    }
}
