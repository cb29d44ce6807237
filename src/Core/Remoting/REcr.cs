using System;

namespace Draveren.Remoting
{
    public class REcr : MarshalByRefObject
    {
        internal WeakReference _wecr;
        private readonly string _id;

        public REcr(EcrCtrl ecr, string id)
        {
            _wecr = new WeakReference(ecr);
            _id = id;
        }

        public string ConnectionId
        {
            get { return _id; }
        }

        public string GetParameter(uint index)
        {
            throw new NotImplementedException("Step 7");
        }

        public void SetParameter(uint index, string value)
        {
            throw new NotImplementedException("Step 7");
        }

        public void LoadPictures(byte[] data)
        {
            throw new NotImplementedException("Step 7");
        }

        public void SetClicheText(string text, bool header, bool print)
        {
            throw new NotImplementedException("Step 7");
        }

        public void Reconnect()
        {
            throw new NotImplementedException("Step 7");
        }

        public override string ToString()
        {
            return "ККТ " + _id;
        }
    }
}
