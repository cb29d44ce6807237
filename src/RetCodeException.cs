/*
 * Exception carrying a device command and its return code; the message shows the code in decimal
 * and in two-digit hex, e.g. 10 as "10 (0x0A)". GetObjectData and the protected serialization
 * constructor store and restore both values under the keys Command and RetCode, so they survive
 * serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Draveren
{
    [Serializable]
    public class RetCodeException : Exception
    {
        public RetCodeException(object command, int retCode)
            : base(string.Format("Команда ККТ {0} завершилась с кодом ошибки {1} (0x{1:X2})", command, retCode))
        {
            Command = command;
            RetCode = retCode;
        }

        protected RetCodeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            Command = info.GetValue("Command", typeof(object));
            RetCode = info.GetInt32("RetCode");
        }

        public object Command { get; private set; }

        public int RetCode { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Command", Command);
            info.AddValue("RetCode", RetCode);
        }
    }
}
