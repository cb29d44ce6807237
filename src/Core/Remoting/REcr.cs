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

        internal EcrCtrl Ecr
        {
            get { return _ecr; }
        }

        public string GetParameter(uint index)
        {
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

        /// <summary>Повторное подключение тем же экземпляром настроек (после обновления ПО)</summary>
        public void Reconnect()
        {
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
