using System;
using System.Collections.Generic;

namespace Draveren.Native
{
    public class FwPackage
    {
        public FwPackage(byte[] data)
        {
            throw new NotImplementedException("Step 7");
        }

        public int Board { get; private set; }
        public int Type { get; private set; }
        public int Build { get; private set; }
        public string Creator { get; private set; }
        public List<byte[]> Firmwares { get; private set; }
        public int FirmwaresCount { get; private set; }
        public List<string> Serials { get; private set; }
        public bool Protected { get; private set; }
        public bool ResetRequired { get; private set; }
    }
}
