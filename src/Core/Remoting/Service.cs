using System;
using System.Collections.Generic;
using System.IO;
using Draveren.Native;

namespace Draveren.Remoting
{
    /// <summary>Служба удалённого доступа к ККТ: публикуется как tcp://host:RemoteConfig.TcpPort/Fw16RemoteService</summary>
    public class Service : MarshalByRefObject
    {
        private readonly Dictionary<string, REcr> _instances;

        /// <param name="instances">ККТ службы по именам экземпляров настроек</param>
        public Service(Dictionary<string, REcr> instances)
        {
            _instances = instances;
        }

        public string[] GetInstanceKeys()
        {
            return new List<string>(_instances.Keys).ToArray();
        }

        public REcr[] GetInstances()
        {
            return new List<REcr>(_instances.Values).ToArray();
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>Обновление ПО ККТ из пакета; checkMajor - только тот же тип ПО, checkMinor - не старее текущей сборки</summary>
        public static void FwUpdate(REcr ecr, string fileName, bool checkMajor, bool checkMinor, string password)
        {
            var fw = new FwPackage(File.ReadAllBytes(fileName));
            EcrCtrl ecrCtrl = ecr.Ecr;
            FactoryVersion fv = ecrCtrl.Draveren.FV;

            if (fw.Board != fv.HwType)
                throw new EcrException(string.Format("Пакет обновления предназначен для платы {0}, плата ККТ {1}", fw.Board, fv.HwType));
            if (checkMajor && fw.Type != fv.FwType)
                throw new EcrException(string.Format("Тип ПО пакета {0} не совпадает с типом ПО ККТ {1}", fw.Type, fv.FwType));
            if (checkMinor && fw.Build < fv.FwBuild)
                throw new EcrException(string.Format("Сборка ПО пакета {0} ниже сборки ПО ККТ {1}", fw.Build, fv.FwBuild));
            if (fw.Serials.Count > 0 && !fw.Serials.Contains(ecr.ConnectionId))
                throw new EcrException(string.Format("Пакет обновления не предназначен для ККТ с заводским номером {0}", ecr.ConnectionId));
            if (!fw.CheckPassword(password))
                throw new EcrException(password == null ? "Пакет обновления защищён паролем: укажите пароль" : "Неверный пароль пакета обновления");

            ecrCtrl.Context.LoggedRun(() =>
            {
                ecrCtrl.Trace(string.Format("Обновление ПО: плата {0}, тип {1}, сборка {2}, автор [{3}]", fw.Board, fw.Type, fw.Build, fw.Creator));
                for (int i = 0; i < fw.FirmwaresCount; i++)
                {
                    byte[] image = fw.Firmwares[i];
                    for (int offset = 0; offset < image.Length; offset += CmdExecutor.FwChunkSize)
                        ecrCtrl.Commands.CmdFwUpload((byte)i, fw.Type, fw.Build, image, offset, Math.Min(CmdExecutor.FwChunkSize, image.Length - offset));
                }
                if (fw.ResetRequired)
                    ecrCtrl.Commands.CmdReset();
            });
        }
    }
}
