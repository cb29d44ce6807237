using System;

namespace Draveren.Remoting
{
    public class Service : MarshalByRefObject
    {
        public string[] GetInstanceKeys()
        {
            throw new NotImplementedException("Step 8");
        }

        public REcr[] GetInstances()
        {
            throw new NotImplementedException("Step 8");
        }

        public static void FwUpdate(REcr ecr, string fileName, bool checkMajor, bool checkMinor, string password)
        {
            throw new NotImplementedException("Step 7");
        }
    }
}
