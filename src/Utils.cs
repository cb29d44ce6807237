/*
 * Stateless helpers: a per-user local data folder created on demand, splitting a phone list,
 * readable enum text from Description attributes, bulk dequeueing and fixed-width big-endian
 * encoding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace Draveren
{
    public static class Utils
    {
        public static string LocalAppDataFolder
        {
            get
            {
                // CreateDirectory does nothing for an existing folder, so each read returns a path
                // that exists.
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Draveren");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static List<string> ParsePhones(string phones)
        {
            var result = new List<string>();
            if (phones == null)
                return result;
            // Comma and semicolon both separate entries; e.g. "a, ;b " gives "a" and "b", since
            // the blank entry is empty after Trim.
            foreach (string phone in phones.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string trimmed = phone.Trim();
                if (trimmed.Length > 0)
                    result.Add(trimmed);
            }
            return result;
        }

        public static string EnumDescription(object enumValue)
        {
            return EnumDescription(enumValue.GetType(), enumValue, false);
        }

        public static string EnumDescription(Type enumType, object value, bool flagsAsList)
        {
            string name = Enum.GetName(enumType, value);
            if (name != null)
                return FieldDescription(enumType, name);
            if (flagsAsList && enumType.IsDefined(typeof(FlagsAttribute), false))
            {
                long bits = Convert.ToInt64(value);
                var list = new List<string>();
                foreach (object flag in Enum.GetValues(enumType))
                {
                    long flagBits = Convert.ToInt64(flag);
                    // Zero members are skipped, and a flag counts only when all its bits are set;
                    // e.g. an undefined value 5 with flags 1, 2 and 4 lists 1 and 4.
                    if (flagBits != 0 && (bits & flagBits) == flagBits)
                        list.Add(FieldDescription(enumType, Enum.GetName(enumType, flag)));
                }
                if (list.Count > 0)
                    return string.Join(", ", list.ToArray());
            }
            return value.ToString();
        }

        private static string FieldDescription(Type enumType, string name)
        {
            var attrs = enumType.GetField(name).GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attrs.Length > 0 ? ((DescriptionAttribute)attrs[0]).Description : name;
        }

        public static IEnumerable<T> Dequeue<T>(Queue<T> queue, int count)
        {
            var result = new List<T>(count);
            // Dequeue throws if the queue runs short, after earlier items were already removed.
            for (int i = 0; i < count; i++)
                result.Add(queue.Dequeue());
            return result;
        }

        public static IEnumerable<T> DequeueUntil<T>(Queue<T> queue, T terminator)
        {
            var result = new List<T>();
            while (queue.Count > 0)
            {
                T item = queue.Dequeue();
                // The terminator is consumed but not returned; e.g. 1,2,0,3 with terminator 0
                // yields 1,2 and leaves 3.
                if (EqualityComparer<T>.Default.Equals(item, terminator))
                    break;
                result.Add(item);
            }
            return result;
        }

        public static byte[] ToBigEndian(ulong value, int size)
        {
            var result = new byte[size];
            // Fills from the last byte backwards, so the most significant byte comes first; e.g.
            // 0x1234 with size 4 gives 00 00 12 34, and bytes beyond size are dropped.
            for (int i = size - 1; i >= 0; i--)
            {
                result[i] = (byte)(value & 0xFF);
                value >>= 8;
            }
            return result;
        }
    }
}
