using System;

namespace Draveren.Model
{
    /// <summary>
    /// Время ККТ в секундах от 01.01.1970 (без учёта часового пояса)
    /// </summary>
    public struct UnixTime
    {
        /// <summary>
        /// DateTime Kind is ignored, so no time zone conversion happens.
        /// </summary>
        private static readonly DateTime _epoch = new DateTime(1970, 1, 1);
        private readonly uint _value;

        public UnixTime(DateTime dt)
        {
            // Truncates fractional seconds. For example, one day after the epoch gives 86400.
            _value = (uint)(dt - _epoch).TotalSeconds;
        }

        public uint Value
        {
            get { return _value; }
        }
    }
}
