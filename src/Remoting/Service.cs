using System;
using System.Collections.Generic;
using System.IO;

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
            // Copying to an array gives remote callers a snapshot rather than the live dictionary.
            return new List<string>(_instances.Keys).ToArray();
        }

        public REcr[] GetInstances()
        {
            // The array is copied, but each REcr is a MarshalByRefObject, so callers get proxies
            // to the objects in this process.
            return new List<REcr>(_instances.Values).ToArray();
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>Обновление ПО ККТ из пакета; checkMajor - только тот же тип ПО, checkMinor - не старее текущей сборки</summary>
        public static void FwUpdate(REcr ecr, string fileName, bool checkMajor, bool checkMinor, string password)
        {
            // Static members are not remoted: the file is read in the caller's process and its
            // bytes are sent through the ecr proxy.
            ecr.FwUpdate(File.ReadAllBytes(fileName), checkMajor, checkMinor, password);
        }
    }
}
