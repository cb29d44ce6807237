// Стенд вместо аппаратуры ККТ: фискальный накопитель (ФН); ответы в раскладке протокола ФН (как их читает DataReader.ReadTo, src/fslib/FsBase.cs).
using System;
using System.IO;
using System.Text;
using Fs.Native;

namespace Stand
{
    class Fn
    {
        // Фазы жизни ФН (LifecyclePhaseType)
        public const byte ReadyToReg = 1, RegisteredPhase = 3, PostRegistred = 7, Readonly = 15;

        public byte Phase = ReadyToReg;
        public bool Registered { get { return Phase == RegisteredPhase; } }

        public bool ShiftOpened;
        public ushort ShiftNumber;
        public DateTime ShiftOpenTime;

        /// <summary>Тип открытого документа ФН (DocumentType), 0 - нет</summary>
        public byte CurrentDocType;
        public bool DocumentOpened { get { return CurrentDocType != 0; } }

        /// <summary>Номер и время последнего ФД</summary>
        public uint LastFd;
        public DateTime LastFdTime;

        /// <summary>ФД, не подтверждённые ОФД: число, первый номер и его время</summary>
        public ushort NoAckCount;
        public uint FirstNoAckFd;
        public DateTime FirstNoAckTime;

        public readonly string Id = "9999078900012345";
        public readonly string Version = "fn-stand v1.1";
        public readonly bool IsProduction = true;
        public readonly DateTime DateEnd;

        readonly Func<DateTime> _clock;

        public Fn(Func<DateTime> clock)
        {
            _clock = clock;
            DateEnd = clock().Date.AddMonths(13);
        }

        /// <summary>Команда ФН (FsCmd) и её данные -> код ответа (FsAnswer) и данные ответа</summary>
        public byte Exchange(byte fsCmd, byte[] data, out byte[] answer)
        {
            var r = new BinaryReader(new MemoryStream(data));
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            FsAnswer rc;
            try
            {
                rc = Execute((FsCmd)fsCmd, r, w);
            }
            catch (EndOfStreamException)
            {
                rc = FsAnswer.InvalidCommand;
            }
            answer = rc == FsAnswer.Success ? ms.ToArray() : new byte[0];
            return (byte)rc;
        }

        FsAnswer Execute(FsCmd cmd, BinaryReader r, BinaryWriter w)
        {
            switch (cmd)
            {
                case FsCmd.GetStatus:
                    // StatusData: фаза, тип документа, данные получены, смена открыта, предупреждения, дата-время ФД (5), номер ФН (16), номер ФД (4)
                    w.Write(Phase);
                    w.Write(CurrentDocType);
                    w.Write((byte)0);
                    w.Write((byte)(ShiftOpened ? 1 : 0));
                    w.Write((byte)0);
                    WriteDateTime(w, LastFd > 0 ? LastFdTime : (DateTime?)null);
                    WriteAscii(w, Id, 16);
                    w.Write(LastFd);
                    return FsAnswer.Success;
                case FsCmd.GetFsId:
                    WriteAscii(w, Id, 16);
                    return FsAnswer.Success;
                case FsCmd.GetDateEnd:
                    // DateEndData: дата (3)
                    WriteDate(w, DateEnd);
                    return FsAnswer.Success;
                case FsCmd.GetVersion:
                    // VersionData: версия (16), серийная (1)
                    WriteAscii(w, Version, 16);
                    w.Write((byte)(IsProduction ? 1 : 0));
                    return FsAnswer.Success;
                case FsCmd.OfdGetStatus:
                    // OfdStatus: статус обмена, статус чтения, число сообщений (2), номер первого ФД (4), его дата (3)
                    w.Write((byte)(NoAckCount > 0 ? 2 : 0));
                    w.Write((byte)0);
                    w.Write(NoAckCount);
                    w.Write(FirstNoAckFd);
                    if (NoAckCount > 0) WriteDate(w, FirstNoAckTime); else w.Write(new byte[3]);
                    return FsAnswer.Success;
                default:
                    return FsAnswer.InvalidCommand;
            }
        }

        static void WriteAscii(BinaryWriter w, string text, int length)
        {
            w.Write(Encoding.ASCII.GetBytes(text.PadRight(length).Substring(0, length)));
        }

        static void WriteDate(BinaryWriter w, DateTime dt)
        {
            w.Write(new[] { (byte)(dt.Year - 2000), (byte)dt.Month, (byte)dt.Day });
        }

        /// <summary>ГГ ММ ДД чч мм; нули - нет даты</summary>
        static void WriteDateTime(BinaryWriter w, DateTime? dt)
        {
            if (dt.HasValue)
                w.Write(new[] { (byte)(dt.Value.Year - 2000), (byte)dt.Value.Month, (byte)dt.Value.Day, (byte)dt.Value.Hour, (byte)dt.Value.Minute });
            else
                w.Write(new byte[5]);
        }
    }
}
