/*
 * Collects the fields sent to and read from the fiscal storage in one exchange and renders them as
 * text for the data log. CmdExecutor.FsRead fills one through DataReader.ReadTo and then logs its
 * ToString. Entries keep the order they were added in. Output entries carry a nesting level that
 * becomes indentation.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Fs.Native
{
    /// <summary>
    /// Поля, переданные в ФН и полученные из ФН за один обмен (для журнала данных)
    /// </summary>
    public class FsSessionData
    {
        /// <summary>
        /// One logged field. Level stays 0 for input parameters, and for output fields it comes
        /// from recursionCount.
        /// </summary>
        private class Entry
        {
            public string Name;
            public object Value;
            public byte[] Raw;
            public int Level;
        }

        private readonly List<Entry> _entries = new List<Entry>();

        public void AddInParam(FieldInfo field, object value, byte[] rawData)
        {
            _entries.Add(new Entry { Name = field.Name, Value = value, Raw = rawData });
        }

        public void AddOutParam(FieldInfo field, object value, byte[] rawData, int recursionCount)
        {
            _entries.Add(new Entry { Name = field.Name, Value = value, Raw = rawData, Level = recursionCount });
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (Entry e in _entries)
            {
                // The indent is two spaces per level, so level 3 gives six spaces.
                sb.Append(' ', e.Level * 2);
                sb.Append(e.Name).Append(" = ").Append(FormatValue(e.Value));
                // Raw must be non-null here, because BitConverter.ToString rejects null. Bytes
                // 0x01 and 0xAB print as "[01 AB]".
                sb.Append(" [").Append(BitConverter.ToString(e.Raw).Replace('-', ' ')).Append(']');
                sb.AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Null prints as "&lt;null&gt;" and a char array prints as its text. A byte array prints
        /// only its length, so 16 bytes becomes "16 байт".
        /// </summary>
        private static string FormatValue(object value)
        {
            if (value == null)
                return "<null>";
            if (value is char[])
                return new string((char[])value);
            if (value is byte[])
                return ((byte[])value).Length + " байт";
            return value.ToString();
        }
    }
}
