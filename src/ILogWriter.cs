/*
 * Logging contract with overloads for exceptions, XML-serializable objects, text at a LogLevel
 * (general by default), byte buffers with an optional timestamp, and streams. Mutex exposes a lock
 * object.
 */
using System;
using System.IO;

namespace Draveren
{
    public interface ILogWriter
	{
		void Trace(Exception ex);
		void TraceAsXml(object xmlSerializable, string description, EcrCtrlConfig.LogLevel level);
		void Trace(string text, EcrCtrlConfig.LogLevel entryLevel = EcrCtrlConfig.LogLevel.general);
		void Trace (byte [] data, string description);
		void Trace(DateTime dt, byte[] data, String description);

		void Trace(Stream stream, String description);
        Object Mutex { get; }
    }
}
