// Стенд вместо аппаратуры ККТ: фискальный накопитель (ФН); ответы в раскладке протокола ФН (как их читает DataReader.ReadTo, src/Fs/Native/FsBase.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Fs.Native;

namespace Stand
{
    class Fn
    {
        static readonly Encoding Cp866 = Encoding.GetEncoding(866);

        // Фазы жизни ФН (LifecyclePhaseType)
        public const byte ReadyToReg = 1, RegisteredPhase = 3, PostRegistred = 7, Readonly = 15;

        // Типы документов ФН (DocumentType)
        const byte DocReg = 1, DocOpenShift = 2, DocReceipt = 4, DocCloseShift = 8, DocCloseReg = 16, DocForm = 17,
            DocRegChangeWithFs = 18, DocRegChange = 19, DocReceiptCorrection = 20, DocFormCorrection = 21, DocReport = 23;

        // Теги ФД в архиве (FiscalDocumentTag)
        const byte TagRegistration = 1, TagOpenShift = 2, TagReceipt = 3, TagForm = 4, TagCloseShift = 5, TagCloseFs = 6,
            TagRegChange = 11, TagFsReport = 21, TagReceiptCorrection = 31, TagFormCorrection = 41;

        // Теги TLV регистрации, из которых ККТ берёт свои данные
        const ushort TlvAddress = 1009, TlvOfdTaxId = 1017, TlvOwnerName = 1048, TlvLotery = 1126, TlvGambling = 1193, TlvExcise = 1207, TlvRemotePrinter = 1221;

        const byte RegModeForm = 1 << 4;
        const int RegistrationsMax = 12;

        /// <summary>ФД в архиве ФН</summary>
        class Doc
        {
            public byte Tag;
            public DateTime Time;
            public uint Number;
            public uint Sign;
            /// <summary>Данные архива после DT, номера и ФП</summary>
            public byte[] Data;
            public byte[] Tlv;
            public bool Acknowledged;
            public DateTime AckTime;
        }

        /// <summary>Итоги регистрации (перерегистрации) в ФН</summary>
        public class Registration
        {
            /// <summary>RegistrationData: DT (5), ИНН (12), РН ККТ (20), СНО (1), режим (1)</summary>
            public byte[] Data;
            /// <summary>RegChangeReason</summary>
            public byte Reason;
            public uint Number;
            public uint Sign;
            /// <summary>TLV регистрации (с учётом прежних при перерегистрации без замены ФН)</summary>
            public byte[] Tlv;

            public string TaxId { get { return Cp866.GetString(Data, 5, 12); } }
            public string RegId { get { return Cp866.GetString(Data, 17, 20); } }
            public byte Mode { get { return Data[38]; } }
        }

        public byte Phase = ReadyToReg;
        public bool Registered { get { return Phase == RegisteredPhase; } }

        public bool ShiftOpened;
        public ushort ShiftNumber;
        public DateTime ShiftOpenTime;
        /// <summary>Чеков за смену</summary>
        ushort _receiptCounter;

        /// <summary>Тип открытого документа ФН (DocumentType), 0 - нет</summary>
        public byte CurrentDocType;
        public bool DocumentOpened { get { return CurrentDocType != 0; } }
        DateTime _docTime;
        byte _regType;
        MemoryStream _docTlv = new MemoryStream();

        /// <summary>Номер и время последнего ФД</summary>
        public uint LastFd;
        public DateTime LastFdTime;

        /// <summary>Транспортное соединение с ОФД; сообщение для ОФД, которое читает ККТ (null - не читается)</summary>
        bool _ofdConnected;
        byte[] _ofdMessage;

        readonly List<Doc> _archive = new List<Doc>();
        readonly List<Registration> _registrations = new List<Registration>();
        /// <summary>Действующая регистрация этого ФН, null - не было</summary>
        public Registration Current { get { return _registrations.LastOrDefault(); } }

        public readonly string Id;
        /// <summary>
        /// Both values are fixed: GetVersion always answers with this version string and reports a
        /// production (serial) unit; a real ФН reports its own firmware version and whether it is a
        /// serial or a test unit.
        /// </summary>
        public readonly string Version = "fn-stand v1.1";
        public readonly bool IsProduction = true;
        public readonly DateTime DateEnd;

        readonly Func<DateTime> _clock;

        public Fn(Func<DateTime> clock, string id)
        {
            _clock = clock;
            Id = id;
            // The end date is always 13 months from when this object is created, for every
            // instance; a real ФН's term depends on its model.
            DateEnd = clock().Date.AddMonths(13);
        }

        IEnumerable<Doc> NoAck { get { return _archive.Where(d => !d.Acknowledged); } }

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
            catch (Exception ex) when (ex is EndOfStreamException || ex is ArgumentException)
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
                    w.Write((byte)(_docTlv.Length > 0 ? 1 : 0));
                    w.Write((byte)(ShiftOpened ? 1 : 0));
                    // The stub always reports zero in the warnings byte, whatever its term, memory
                    // or unsent documents; a real ФН sets warning flags here as its term nears its
                    // end or its memory fills.
                    w.Write((byte)0);
                    WriteDateTime(w, LastFd > 0 ? LastFdTime : (DateTime?)null);
                    WriteAscii(w, Id, 16);
                    w.Write(LastFd);
                    return FsAnswer.Success;
                case FsCmd.GetFsId:
                    WriteAscii(w, Id, 16);
                    return FsAnswer.Success;
                case FsCmd.GetDateEnd:
                    // дата (3), осталось перерегистраций (1), сделано регистраций (1)
                    WriteDate(w, DateEnd);
                    w.Write((byte)(RegistrationsMax - _registrations.Count));
                    w.Write((byte)_registrations.Count);
                    return FsAnswer.Success;
                case FsCmd.GetVersion:
                    // VersionData: версия (16), серийная (1)
                    WriteAscii(w, Version, 16);
                    w.Write((byte)(IsProduction ? 1 : 0));
                    return FsAnswer.Success;
                case FsCmd.OfdGetStatus:
                    {
                        // OfdStatus: статус обмена, статус чтения, число сообщений (2), номер первого ФД (4), его дата (3)
                        Doc first = NoAck.FirstOrDefault();
                        w.Write((byte)((_ofdConnected ? 1 : 0) | (first != null ? 2 : 0)));
                        w.Write((byte)(_ofdMessage != null ? 1 : 0));
                        w.Write((ushort)NoAck.Count());
                        w.Write(first != null ? first.Number : 0);
                        if (first != null) WriteDate(w, first.Time); else w.Write(new byte[3]);
                    }
                    return FsAnswer.Success;
                case FsCmd.OfdSetConnected:
                    _ofdConnected = r.ReadByte() != 0;
                    return FsAnswer.Success;
                case FsCmd.OfdBeginRead:
                    {
                        Doc first = NoAck.FirstOrDefault();
                        if (!_ofdConnected)
                            return FsAnswer.OfdNotConnected;
                        if (first == null)
                            return FsAnswer.NoData;
                        _ofdMessage = OfdMessage(first);
                        w.Write((ushort)_ofdMessage.Length);
                    }
                    return FsAnswer.Success;
                case FsCmd.OfdNextRead:
                    {
                        // смещение (2), длина (2) -> блок сообщения
                        ushort offset = r.ReadUInt16(), length = r.ReadUInt16();
                        if (_ofdMessage == null)
                            return FsAnswer.Unavailable;
                        if (length == 0 || offset + length > _ofdMessage.Length)
                            return FsAnswer.InvalidCommand;
                        w.Write(_ofdMessage, offset, length);
                    }
                    return FsAnswer.Success;
                case FsCmd.OfdAbortRead:
                case FsCmd.OfdEndRead:
                    if (_ofdMessage == null)
                        return FsAnswer.Unavailable;
                    _ofdMessage = null;
                    return FsAnswer.Success;
                case FsCmd.OfdPutAcknowledge:
                    return PutAcknowledge(r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position)), w);

                case FsCmd.BeginRegistration:
                case FsCmd.BeginRegistrationEx:
                    {
                        // RegistrationType: 0 регистрация, 1 замена ФН, 2 перерегистрация
                        byte type = r.ReadByte();
                        if (type > 2)
                            return FsAnswer.InvalidCommand;
                        if (DocumentOpened || (type == 2 ? !Registered || ShiftOpened : Phase != ReadyToReg))
                            return FsAnswer.Unavailable;
                        Begin(type == 0 ? DocReg : type == 1 ? DocRegChangeWithFs : DocRegChange, _clock());
                        _regType = type;
                    }
                    return FsAnswer.Success;
                case FsCmd.EndRegistration:
                case FsCmd.EndRegistrationEx:
                    return EndRegistration(cmd == FsCmd.EndRegistrationEx, r, w);
                case FsCmd.BeginClose:
                    if (!Registered || ShiftOpened || DocumentOpened)
                        return FsAnswer.Unavailable;
                    Begin(DocCloseReg, _clock());
                    return FsAnswer.Success;
                case FsCmd.EndClose:
                    {
                        // CloseData: DT (5), РН ККТ (20)
                        if (CurrentDocType != DocCloseReg)
                            return FsAnswer.Unavailable;
                        DateTime dt = ReadDateTime(r);
                        byte[] regId = ReadExactly(r, 20);
                        Doc doc = Add(TagCloseFs, dt, Cp866.GetBytes(Current.TaxId).Concat(regId).ToArray());
                        Phase = NoAck.Any() ? PostRegistred : Readonly;
                        w.Write(doc.Number);
                        w.Write(doc.Sign);
                    }
                    return FsAnswer.Success;
                case FsCmd.AbortDocument:
                    CurrentDocType = 0;
                    _docTlv = new MemoryStream();
                    return FsAnswer.Success;
                case FsCmd.AddDocument:
                    {
                        if (!DocumentOpened)
                            return FsAnswer.Unavailable;
                        byte[] tlv = r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position));
                        _docTlv.Write(tlv, 0, tlv.Length);
                    }
                    return FsAnswer.Success;

                case FsCmd.GetShiftData:
                    // ShiftData: открыта (1), номер (2), чеков за смену (2)
                    w.Write((byte)(ShiftOpened ? 1 : 0));
                    w.Write(ShiftNumber);
                    w.Write(_receiptCounter);
                    return FsAnswer.Success;
                case FsCmd.BeginOpenShift:
                    {
                        DateTime dt = ReadDateTime(r);
                        if (!Registered || ShiftOpened || DocumentOpened)
                            return FsAnswer.Unavailable;
                        Begin(DocOpenShift, dt);
                    }
                    return FsAnswer.Success;
                case FsCmd.BeginCloseShift:
                    {
                        DateTime dt = ReadDateTime(r);
                        if (!Registered || !ShiftOpened || DocumentOpened)
                            return FsAnswer.Unavailable;
                        Begin(DocCloseShift, dt);
                    }
                    return FsAnswer.Success;
                case FsCmd.EndOpenShift:
                case FsCmd.EndCloseShift:
                    {
                        // FdRequisite: номер ФД (4), ФП (4), номер смены (2)
                        bool open = cmd == FsCmd.EndOpenShift;
                        if (CurrentDocType != (open ? DocOpenShift : DocCloseShift))
                            return FsAnswer.Unavailable;
                        ushort number = open ? (ushort)(ShiftNumber + 1) : ShiftNumber;
                        Doc doc = Add(open ? TagOpenShift : TagCloseShift, _docTime, BitConverter.GetBytes(number));
                        ShiftOpened = open;
                        if (open)
                        {
                            ShiftNumber = number;
                            ShiftOpenTime = doc.Time;
                            _receiptCounter = 0;
                        }
                        w.Write(doc.Number);
                        w.Write(doc.Sign);
                        w.Write(number);
                    }
                    return FsAnswer.Success;
                case FsCmd.BeginReceipt:
                case FsCmd.BeginCorrection:
                    {
                        DateTime dt = ReadDateTime(r);
                        if (!Registered || !ShiftOpened || DocumentOpened)
                            return FsAnswer.Unavailable;
                        bool form = (Current.Mode & RegModeForm) != 0;
                        Begin(cmd == FsCmd.BeginReceipt ? (form ? DocForm : DocReceipt) : (form ? DocFormCorrection : DocReceiptCorrection), dt);
                    }
                    return FsAnswer.Success;
                case FsCmd.EndReceipt:
                    {
                        // ReceiptData: DT (5), признак расчёта (1), итог (5)
                        byte tag;
                        switch (CurrentDocType)
                        {
                            case DocReceipt: tag = TagReceipt; break;
                            case DocForm: tag = TagForm; break;
                            case DocReceiptCorrection: tag = TagReceiptCorrection; break;
                            case DocFormCorrection: tag = TagFormCorrection; break;
                            default: return FsAnswer.Unavailable;
                        }
                        DateTime dt = ReadDateTime(r);
                        byte operation = r.ReadByte();
                        byte[] total = ReadExactly(r, 5);
                        if (operation < 1 || operation > 4)
                            return FsAnswer.InvalidCommand;
                        Doc doc = Add(tag, dt, new[] { operation }.Concat(total).ToArray());
                        _receiptCounter++;
                        w.Write(doc.Number);
                        w.Write(doc.Sign);
                        w.Write(_receiptCounter);
                    }
                    return FsAnswer.Success;
                case FsCmd.BeginReport:
                    {
                        DateTime dt = ReadDateTime(r);
                        if (!Registered || DocumentOpened)
                            return FsAnswer.Unavailable;
                        Begin(DocReport, dt);
                    }
                    return FsAnswer.Success;
                case FsCmd.EndReport:
                    {
                        // ReportRequisite: номер ФД (4), ФП (4), непереданных ФД (4), дата первого из них (3)
                        if (CurrentDocType != DocReport)
                            return FsAnswer.Unavailable;
                        Doc first = NoAck.FirstOrDefault();
                        var data = new MemoryStream();
                        var dw = new BinaryWriter(data);
                        dw.Write((uint)NoAck.Count());
                        if (first != null) WriteDate(dw, first.Time); else dw.Write(new byte[3]);
                        Doc doc = Add(TagFsReport, _docTime, data.ToArray());
                        w.Write(doc.Number);
                        w.Write(doc.Sign);
                        w.Write(doc.Data);
                    }
                    return FsAnswer.Success;

                case FsCmd.GetDocument:
                    {
                        // ArchiveDoc: тег ФД (1), квитанция получена (1), DT (5), номер ФД (4), ФП (4), данные по тегу
                        uint number = r.ReadUInt32();
                        Doc doc = _archive.FirstOrDefault(d => d.Number == number);
                        if (doc == null)
                            return FsAnswer.NoData;
                        w.Write(doc.Tag);
                        w.Write((byte)(doc.Acknowledged ? 1 : 0));
                        WriteDateTime(w, doc.Time);
                        w.Write(doc.Number);
                        w.Write(doc.Sign);
                        w.Write(doc.Data);
                    }
                    return FsAnswer.Success;
                case FsCmd.GetAcknowledge:
                    {
                        // ArcAck: DT квитанции (5), номер ФД (4)
                        uint number = r.ReadUInt32();
                        Doc doc = _archive.FirstOrDefault(d => d.Number == number && d.Acknowledged);
                        if (doc == null)
                            return FsAnswer.NoData;
                        WriteDateTime(w, doc.AckTime);
                        w.Write(doc.Number);
                    }
                    return FsAnswer.Success;
                case FsCmd.GetNoAckCounter:
                    w.Write((ushort)NoAck.Count());
                    return FsAnswer.Success;
                case FsCmd.GetRegistration:
                    {
                        // RegInfo: RegistrationData (39), номер ФД (4), ФП (4); с номером регистрации - RegChangeInfo: RegistrationData, причина (1), номер ФД, ФП
                        bool byNumber = r.BaseStream.Length > 0;
                        int index = byNumber ? r.ReadByte() - 1 : _registrations.Count - 1;
                        if (index < 0 || index >= _registrations.Count)
                            return FsAnswer.NoData;
                        Registration reg = _registrations[index];
                        w.Write(reg.Data);
                        if (byNumber)
                            w.Write(reg.Reason);
                        w.Write(reg.Number);
                        w.Write(reg.Sign);
                    }
                    return FsAnswer.Success;
                default:
                    return FsAnswer.InvalidCommand;
            }
        }

        /// <summary>RegistrationData (39) [+ причина RegChangeReason (1)]; ФН-1.1: RegistrationDataEx (39 + ModeEx (1) + ИНН ОФД (12)) [+ причины RegChangeReasonEx (4)]</summary>
        FsAnswer EndRegistration(bool ex, BinaryReader r, BinaryWriter w)
        {
            if (CurrentDocType != DocReg && CurrentDocType != DocRegChangeWithFs && CurrentDocType != DocRegChange)
                return FsAnswer.Unavailable;
            byte[] data = ReadExactly(r, 39);
            byte reason = _regType == 1 ? (byte)1 : (byte)0;
            if (ex)
            {
                ReadExactly(r, 13);
                if (r.BaseStream.Position < r.BaseStream.Length)
                    reason = Reason(r.ReadUInt32());
            }
            else if (r.BaseStream.Position < r.BaseStream.Length)
                reason = r.ReadByte();
            if (r.BaseStream.Position != r.BaseStream.Length || Cp866.GetString(data, 5, 12).Trim() == "" || Cp866.GetString(data, 17, 20).Trim() == "")
                return FsAnswer.InvalidCommand;
            if (_regType == 2 && reason == 0)
                return FsAnswer.InvalidCommand;

            var dr = new BinaryReader(new MemoryStream(data));
            DateTime dt = ReadDateTime(dr);
            byte[] tlv = _docTlv.ToArray();
            if (_regType == 2)
                tlv = Merge(Current.Tlv, tlv);
            Doc doc = Add(_regType == 0 ? TagRegistration : TagRegChange, dt, _regType == 0 ? data.Skip(5).ToArray() : data.Skip(5).Concat(new[] { reason }).ToArray());
            _registrations.Add(new Registration { Data = data, Reason = reason, Number = doc.Number, Sign = doc.Sign, Tlv = tlv });
            Phase = RegisteredPhase;
            w.Write(doc.Number);
            w.Write(doc.Sign);
            return FsAnswer.Success;
        }

        // Сообщение для ОФД (формат стенда): номер ФН (16 ASCII), номер ФД (4), ФП (4), тег ФД (1), DT (5), данные ФД и его TLV.
        // Квитанция ОФД, которую стенд принимает: первые 24 байта сообщения (номер ФН, номер ФД, ФП), за ними - сообщение ОФД для ККТ (TLV, может не быть).
        byte[] OfdMessage(Doc doc)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            WriteAscii(w, Id, 16);
            w.Write(doc.Number);
            w.Write(doc.Sign);
            w.Write(doc.Tag);
            WriteDateTime(w, doc.Time);
            w.Write(doc.Data);
            w.Write(doc.Tlv);
            return ms.ToArray();
        }

        /// <summary>AcknowledgeResult: код ОФД (1), причина отказа AckRejectType (1), сообщение для ККТ</summary>
        FsAnswer PutAcknowledge(byte[] ack, BinaryWriter w)
        {
            Doc first = NoAck.FirstOrDefault();
            AckRejectType reject = AckRejectType.Accepted;
            if (ack.Length < 24)
                reject = AckRejectType.Format;
            else if (Encoding.ASCII.GetString(ack, 0, 16).Trim() != Id)
                reject = AckRejectType.FsId;
            else if (first == null || BitConverter.ToUInt32(ack, 16) != first.Number)
                reject = AckRejectType.FiscalNumber;
            else if (BitConverter.ToUInt32(ack, 20) != first.Sign)
                reject = AckRejectType.Signature;
            w.Write((byte)0);
            w.Write((byte)reject);
            if (reject != AckRejectType.Accepted)
                return FsAnswer.Success;
            first.Acknowledged = true;
            first.AckTime = _clock();
            if (Phase == PostRegistred && !NoAck.Any())
                Phase = Readonly;
            w.Write(ack.Skip(24).ToArray());
            return FsAnswer.Success;
        }

        /// <summary>Причина в раскладке RegChangeReason по причинам RegChangeReasonEx</summary>
        static byte Reason(uint reasonEx)
        {
            if ((reasonEx & 1) != 0) return 1;          // ФН
            if ((reasonEx & 2) != 0) return 2;          // ОФД
            if ((reasonEx & (4 | 8)) != 0) return 3;    // наименование, адрес
            return reasonEx != 0 ? (byte)4 : (byte)0;
        }

        void Begin(byte docType, DateTime dt)
        {
            CurrentDocType = docType;
            _docTime = dt;
            _docTlv = new MemoryStream();
        }

        /// <summary>Завершает открытый документ: следующий номер ФД, ФП - CRC32 номера ФН, номера и времени ФД, его данных и TLV</summary>
        Doc Add(byte tag, DateTime dt, byte[] data)
        {
            var doc = new Doc { Tag = tag, Time = dt, Number = LastFd + 1, Data = data, Tlv = _docTlv.ToArray() };
            var signed = new MemoryStream();
            var sw = new BinaryWriter(signed);
            sw.Write(Encoding.ASCII.GetBytes(Id));
            sw.Write(tag);
            sw.Write(doc.Number);
            WriteDateTime(sw, dt);
            sw.Write(data);
            sw.Write(doc.Tlv);
            // The fiscal sign here is only a CRC32 of the listed bytes, so anyone can recompute it
            // from the document; a real ФН computes the ФП cryptographically with keys held inside
            // it.
            doc.Sign = Crc32(signed.ToArray());
            _archive.Add(doc);
            LastFd = doc.Number;
            LastFdTime = dt;
            CurrentDocType = 0;
            _docTlv = new MemoryStream();
            return doc;
        }

        /// <summary>Данные регистрации для ККТ: ModeExt, ИНН ОФД, владелец, адрес - из TLV регистрации</summary>
        public static byte ModeExt(byte[] tlv)
        {
            byte mode = 0;
            if (Flag(tlv, TlvExcise)) mode |= 1;
            if (Flag(tlv, TlvGambling)) mode |= 2;
            if (Flag(tlv, TlvLotery)) mode |= 4;
            if (Flag(tlv, TlvRemotePrinter)) mode |= 8;
            return mode;
        }
        public static string OfdTaxId(byte[] tlv) { return Text(tlv, TlvOfdTaxId); }
        public static string OwnerName(byte[] tlv) { return Text(tlv, TlvOwnerName); }
        public static string Address(byte[] tlv) { return Text(tlv, TlvAddress); }

        static bool Flag(byte[] tlv, ushort tag)
        {
            byte[] value = Find(tlv, tag);
            return value != null && value.Length > 0 && value[0] != 0;
        }

        static string Text(byte[] tlv, ushort tag)
        {
            byte[] value = Find(tlv, tag);
            return value == null ? string.Empty : Cp866.GetString(value).Trim();
        }

        /// <summary>TLV верхнего уровня: тег (2), длина (2), значение</summary>
        static IEnumerable<KeyValuePair<ushort, byte[]>> Parse(byte[] tlv)
        {
            for (int p = 0; p + 4 <= tlv.Length; )
            {
                ushort tag = BitConverter.ToUInt16(tlv, p);
                int len = BitConverter.ToUInt16(tlv, p + 2);
                yield return new KeyValuePair<ushort, byte[]>(tag, tlv.Skip(p + 4).Take(len).ToArray());
                p += 4 + len;
            }
        }

        static byte[] Find(byte[] tlv, ushort tag)
        {
            return Parse(tlv).Where(t => t.Key == tag).Select(t => t.Value).FirstOrDefault();
        }

        /// <summary>Прежние TLV, теги которых не переданы заново, и новые</summary>
        static byte[] Merge(byte[] old, byte[] changed)
        {
            var tags = new HashSet<ushort>(Parse(changed).Select(t => t.Key));
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            foreach (var t in Parse(old).Where(t => !tags.Contains(t.Key)))
            {
                w.Write(t.Key);
                w.Write((ushort)t.Value.Length);
                w.Write(t.Value);
            }
            w.Write(changed);
            return ms.ToArray();
        }

        static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }

        static byte[] ReadExactly(BinaryReader r, int count)
        {
            byte[] b = r.ReadBytes(count);
            if (b.Length != count)
                throw new EndOfStreamException();
            return b;
        }

        static DateTime ReadDateTime(BinaryReader r)
        {
            byte[] b = ReadExactly(r, 5);
            return new DateTime(2000 + b[0], b[1], b[2], b[3], b[4], 0);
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
