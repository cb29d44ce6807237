// Стенд вместо аппаратуры ККТ: состояние ККТ и её ответы на команды EcrCommand (раскладка данных - в src/Native/EcrCommand.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Draveren.Native;

namespace Stand
{
    /// <summary>Коды возврата ККТ (0 - успех)</summary>
    enum Rc : byte
    {
        Ok = 0,
        UnknownCommand = 0x01,
        InvalidParams = 0x02,
        WrongState = 0x03,
        NoCash = 0x04,
    }

    class DeviceException : Exception
    {
        public readonly Rc Code;
        public DeviceException(Rc code) : base(code.ToString()) { Code = code; }
    }

    partial class Device
    {
        static readonly Encoding Cp866 = Encoding.GetEncoding(866);
        const int LineWidth = 48;   // лента 80 мм

        // Модель (HwType 9 - лента 80 мм)
        public readonly string SerialNumber = "049100012345";
        public readonly string Model = "FP510-Ф";
        public ushort FwType = 12;     // меняются загрузкой ПО (Firmware.cs)
        public ushort FwBuild = 205;
        public readonly byte HwType = 9;

        TimeSpan _clockShift = TimeSpan.Zero;
        public DateTime Clock { get { return DateTime.Now + _clockShift; } }

        // Биты состояния (CmdExecutor.Status)
        const uint ClockSet = 32, IdSet = 64, Registred = 128, ShiftOpened = 256, ShiftOver = 512, FDocOpened = 1024, NDocOpened = 2048;

        // Параметры (CmdExecutor.ParameterCode: 1 FfdVersion, 2 FpdCheckUrl, 3 Vat_1102_1106)
        const ushort FfdVersion = 1;
        readonly Dictionary<ushort, string> _params = new Dictionary<ushort, string>
        {
            { FfdVersion, "2" },
            { 2, "www.nalog.gov.ru" },
            { 3, "1" },
        };

        // Платёжные средства 0..7: тип (CmdExecutor.TenderType: 0 Cash, 1 NonCash, 2 Advance, 3 Credit, 4 Barter) и наименование
        readonly byte[] _tenderTypes = { 0, 1, 1, 1, 1, 2, 3, 4 };
        readonly string[] _tenderNames = { "НАЛИЧНЫЕ", "БЕЗНАЛИЧНЫЕ", "ПЛАТЕЖ 2", "ПЛАТЕЖ 3", "ПЛАТЕЖ 4", "ПРЕДОПЛАТА", "ПОСТОПЛАТА", "ВСТРЕЧНОЕ ПРЕДОСТАВЛЕНИЕ" };

        // Регистры (суммы) и счётчики; регистры и счётчики чеков - в Receipt.cs
        public const int CashRegister = 0, CashInRegister = 1, CashOutRegister = 2;
        public const int CashInCounter = 0, CashOutCounter = 1, NonFiscalCounter = 2;
        public readonly decimal[] Registers = new decimal[64];
        public readonly ushort[] Counters = new ushort[16];
        /// <summary>Чеки, внесения и выплаты за смену</summary>
        public ushort ShiftDocCounter;

        string _header = string.Empty;
        string _footer = string.Empty;
        byte[] _pictures;
        /// <summary>Принимаемые части данных картинок (LoadLogo)</summary>
        MemoryStream _picturesReceived;

        /// <summary>Открытый нефискальный документ (CmdExecutor.NFDocType: 0 ServiceDoc, 1 Income, 2 Outcome, 3 Report)</summary>
        class NfDoc
        {
            public byte Type;
            public bool Print;
            public decimal Sum;
        }
        NfDoc _doc;

        public Fn Fn { get; private set; }
        /// <summary>Регистрация ККТ: итоги последней регистрации в ФН (сохраняются и после замены ФН)</summary>
        Fn.Registration _registration;

        public Device()
        {
            Fn = new Fn(() => Clock, "9999078900012345");
        }

        /// <summary>Замена ФН оператором: новый ФН, готовый к регистрации</summary>
        public void ReplaceFn()
        {
            Fn = new Fn(() => Clock, (long.Parse(Fn.Id) + 1).ToString());
            Console.Error.WriteLine("Установлен ФН № {0}", Fn.Id);
        }

        /// <summary>DATA запроса -> DATA ответа (код возврата + данные)</summary>
        public byte[] Handle(byte[] request)
        {
            var r = new BinaryReader(new MemoryStream(request, 1, request.Length - 1));
            var answer = new MemoryStream();
            var w = new BinaryWriter(answer);
            w.Write((byte)Rc.Ok);
            try
            {
                Execute((EcrCommand)request[0], r, w);
            }
            catch (DeviceException ex)
            {
                return new[] { (byte)ex.Code };
            }
            catch (Exception ex) when (ex is EndOfStreamException || ex is ArgumentException)
            {
                return new[] { (byte)Rc.InvalidParams };
            }
            return answer.ToArray();
        }

        void Execute(EcrCommand cmd, BinaryReader r, BinaryWriter w)
        {
            switch (cmd)
            {
                case EcrCommand.GetModel:
                    WriteStr(w, SerialNumber);
                    WriteStr(w, Model);
                    w.Write(FwType);
                    w.Write(FwBuild);
                    w.Write(HwType);
                    break;
                case EcrCommand.GetStatus:
                    w.Write(Status());
                    break;
                case EcrCommand.GetClock:
                    WriteDt(w, Clock);
                    break;
                case EcrCommand.SetClock:
                    _clockShift = ReadDt(r) - DateTime.Now;
                    break;
                case EcrCommand.GetParam:
                    WriteStr(w, _params[Known(_params, r.ReadUInt16())]);
                    break;
                case EcrCommand.SetParam:
                    SetParam(Known(_params, r.ReadUInt16()), ReadStr(r));
                    break;
                case EcrCommand.GetTender:
                    {
                        byte i = TenderIndex(r);
                        w.Write(_tenderTypes[i]);
                        WriteStr(w, _tenderNames[i]);
                    }
                    break;
                case EcrCommand.SetTender:
                    {
                        byte i = TenderIndex(r);
                        _tenderTypes[i] = Check(r.ReadByte(), t => t <= 4);
                        _tenderNames[i] = ReadStr(r);
                    }
                    break;
                case EcrCommand.GetCounter:
                    w.Write(Counters[Check(r.ReadUInt16(), i => i < Counters.Length)]);
                    break;
                case EcrCommand.GetRegister:
                    WriteAmt(w, Registers[Check(r.ReadUInt16(), i => i < Registers.Length)]);
                    break;
                case EcrCommand.GetShiftInfo:
                    w.Write((byte)(Fn.ShiftOpened ? 1 : 0));
                    w.Write(Fn.ShiftNumber);
                    WriteDt(w, Clock);
                    w.Write(Fn.LastFd);
                    w.Write(ShiftDocCounter);
                    break;
                case EcrCommand.SetCliche:
                    {
                        bool header = Check(r.ReadByte(), b => b <= 1) == 0;
                        string text = Check(ReadStr(r), t => t.Length <= 600);
                        if (header) _header = text; else _footer = text;
                    }
                    break;
                case EcrCommand.PrintCliche:
                    {
                        bool header = Check(r.ReadByte(), b => b <= 1) == 0;
                        r.ReadByte();
                        foreach (string line in (header ? _header : _footer).Replace("\r\n", "\n").Split('\n'))
                            Print(line);
                        End();
                    }
                    break;
                case EcrCommand.PrintText:
                    r.ReadByte();
                    {
                        string text = ReadStr(r);
                        if ((_doc == null || _doc.Print) && (_receipt == null || _receipt.Print))
                            Print(text);
                    }
                    break;
                case EcrCommand.PrintBarcode:
                    Print(Barcode(ReadBytes(r)));
                    break;
                case EcrCommand.LoadLogo:
                    {
                        uint length = r.ReadUInt32(), offset = r.ReadUInt32();
                        byte[] part = ReadBytes(r);
                        if (offset == 0)
                            _picturesReceived = new MemoryStream();
                        if (_picturesReceived == null || offset != _picturesReceived.Length || offset + part.Length > length)
                            throw new DeviceException(Rc.InvalidParams);
                        _picturesReceived.Write(part, 0, part.Length);
                        if (_picturesReceived.Length == length)
                        {
                            LoadPictures(_picturesReceived.ToArray());
                            _picturesReceived = null;
                        }
                    }
                    break;
                case EcrCommand.OpenDrawer:
                    Print(string.Format("[ДЕНЕЖНЫЙ ЯЩИК {0} ОТКРЫТ]", r.ReadByte()));
                    break;
                case EcrCommand.XReport:
                    r.ReadByte();
                    NoDocument();
                    XReport();
                    break;
                case EcrCommand.NFDocOpen:
                    {
                        NoDocument();
                        var doc = new NfDoc { Type = Check(r.ReadByte(), t => t <= 3), Print = r.ReadByte() != 0 };
                        string title = ReadStr(r);
                        _doc = doc;
                        if (doc.Print)
                            Print(Center(title.Length > 0 ? title : "НЕФИСКАЛЬНЫЙ ДОКУМЕНТ"));
                    }
                    break;
                case EcrCommand.DocBegin:
                case EcrCommand.DocAddItem:
                case EcrCommand.DocDelItem:
                case EcrCommand.DocAddAdjustment:
                case EcrCommand.DocSetAdjustment:
                case EcrCommand.SetFootLine:
                case EcrCommand.DocEnd:
                    ReceiptCommand(cmd, r, w);
                    break;
                case EcrCommand.DocAddTender:
                case EcrCommand.DocDelTender:
                    if (_receipt != null)
                    {
                        ReceiptCommand(cmd, r, w);
                        break;
                    }
                    {
                        if (_doc == null || (_doc.Type != 1 && _doc.Type != 2))
                            throw new DeviceException(Rc.WrongState);
                        byte code = Check(TenderIndex(r), i => _tenderTypes[i] == 0);
                        decimal amount = Check(ReadAmt(r), a => a > 0);
                        decimal sum = _doc.Sum + (cmd == EcrCommand.DocAddTender ? amount : -amount);
                        _doc.Sum = Check(sum, s => s >= 0);
                        WriteAmt(w, 0);
                    }
                    break;
                case EcrCommand.NFDocClose:
                    r.ReadByte();
                    CloseDocument();
                    break;
                case EcrCommand.DocAbort:
                    r.ReadByte();
                    if (_receipt != null)
                        AbortReceipt();
                    if (_doc != null)
                    {
                        if (_doc.Print)
                            Print(Center("ДОКУМЕНТ ОТМЕНЕН"));
                        End();
                        _doc = null;
                    }
                    break;
                case EcrCommand.RestartFS:
                    r.ReadUInt16();
                    break;
                case EcrCommand.FsExchange:
                    {
                        byte fsCmd = r.ReadByte();
                        byte[] answer;
                        w.Write(Fn.Exchange(fsCmd, r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position)), out answer));
                        w.Write(answer);
                        if (fsCmd == (byte)Fs.Native.FsCmd.EndOpenShift && answer.Length > 0)
                            ShiftDocCounter = 0;
                        if (Fn.Current != null)
                            _registration = Fn.Current;
                    }
                    break;
                case EcrCommand.GetRegInfo:
                    {
                        if (_registration == null)
                            throw new DeviceException(Rc.WrongState);
                        byte[] tlv = _registration.Tlv;
                        var reg = new MemoryStream();
                        reg.Write(_registration.Data, 0, _registration.Data.Length);
                        reg.Write(BitConverter.GetBytes(_registration.Number), 0, 4);
                        reg.Write(BitConverter.GetBytes(_registration.Sign), 0, 4);
                        WriteBytes(w, reg.ToArray());
                        w.Write(Fn.ModeExt(tlv));
                        WriteBytes(w, tlv);
                        WriteStr(w, Fn.OwnerName(tlv));
                        WriteStr(w, Fn.OfdTaxId(tlv));
                        WriteStr(w, Fn.Address(tlv));
                    }
                    break;
                case EcrCommand.FwUpload:
                    FwUpload(r);
                    break;
                case EcrCommand.Reset:
                    Reset();
                    break;
                default:
                    throw new DeviceException(Rc.UnknownCommand);
            }
        }

        uint Status()
        {
            uint status = ClockSet | IdSet;
            if (_registration != null) status |= Registred;
            if (Fn.ShiftOpened) status |= ShiftOpened;
            if (Fn.ShiftOpened && Clock - Fn.ShiftOpenTime > TimeSpan.FromHours(24)) status |= ShiftOver;
            if (Fn.DocumentOpened) status |= FDocOpened;
            if (_doc != null) status |= NDocOpened;
            return status;
        }

        void SetParam(ushort code, string value)
        {
            if (code == FfdVersion && value != "1" && value != "2" && value != "3")
                throw new DeviceException(Rc.InvalidParams);
            _params[code] = value;
        }

        void CloseDocument()
        {
            if (_doc == null)
                throw new DeviceException(Rc.WrongState);
            if (_doc.Type == 1 || _doc.Type == 2)
            {
                bool income = _doc.Type == 1;
                if (!income && Registers[CashRegister] < _doc.Sum)
                    throw new DeviceException(Rc.NoCash);
                Registers[CashRegister] += income ? _doc.Sum : -_doc.Sum;
                Registers[income ? CashInRegister : CashOutRegister] += _doc.Sum;
                Counters[income ? CashInCounter : CashOutCounter]++;
                ShiftDocCounter++;
                if (_doc.Print)
                    Print(Line(income ? "ВНЕСЕНИЕ" : "ВЫПЛАТА", Amount(_doc.Sum)));
            }
            Counters[NonFiscalCounter]++;
            if (_doc.Print)
                End();
            _doc = null;
        }

        void XReport()
        {
            Print(Center("X-ОТЧЕТ"));
            Print(Line("ККТ " + SerialNumber, "ФН " + Fn.Id));
            Print(Line("СМЕНА " + Fn.ShiftNumber + (Fn.ShiftOpened ? " ОТКРЫТА" : " ЗАКРЫТА"), Clock.ToString("dd.MM.yy HH:mm")));
            Print(Line("НАЛИЧНЫХ В КАССЕ", Amount(Registers[CashRegister])));
            Print(Line("ВНЕСЕНИЙ " + Counters[CashInCounter], Amount(Registers[CashInRegister])));
            Print(Line("ВЫПЛАТ " + Counters[CashOutCounter], Amount(Registers[CashOutRegister])));
            Print(Line("НЕФИСКАЛЬНЫХ ДОКУМЕНТОВ", Counters[NonFiscalCounter].ToString()));
            Print(Line("ЧЕКОВ ЗА СМЕНУ", ShiftDocCounter.ToString()));
            Print(Line("ПОСЛЕДНИЙ ФД", Fn.LastFd.ToString()));
            End();
        }

        /// <summary>Данные картинок: Int16 1, Int16 число, по каждой Int16 ширина, Int16 высота, ширина * высота / 8 байт</summary>
        void LoadPictures(byte[] data)
        {
            var r = new BinaryReader(new MemoryStream(data));
            Check(r.ReadInt16(), c => c == 1);
            int count = Check(r.ReadInt16(), c => c >= 0 && c <= 8);
            var sizes = new List<string>();
            for (int i = 0; i < count && r.BaseStream.Position < data.Length; i++)
            {
                int width = r.ReadInt16();
                int height = r.ReadInt16();
                Check(r.ReadBytes(width * height / 8), b => b.Length == width * height / 8);
                sizes.Add(width + "x" + height);
            }
            Check(r.BaseStream.Position, p => p == data.Length);
            _pictures = data;
            Print(string.Format("[ЗАГРУЖЕНЫ КАРТИНКИ: {0} шт. {1}]", sizes.Count, string.Join(", ", sizes)));
        }

        static readonly Dictionary<byte, string> Symbologies = new Dictionary<byte, string>
        {
            { 0x41, "UPCA" }, { 0x42, "UPCE" }, { 0x43, "EAN13" }, { 0x44, "EAN8" }, { 0x45, "CODE39" }, { 0x46, "ITF" }, { 0x47, "CODABAR" }, { 0x48, "CODE93" }, { 0x49, "CODE128" },
        };

        /// <summary>Команды ESC/POS: выравнивание, подпись, размеры, штрихкод GS k, QR-код GS ( k</summary>
        static string Barcode(byte[] d)
        {
            string result = null;
            string qrData = null;
            int p = 0;
            while (p < d.Length)
            {
                if (p + 2 < d.Length && ((d[p] == 0x1B && d[p + 1] == 0x61) || (d[p] == 0x1D && (d[p + 1] == 0x48 || d[p + 1] == 0x77 || d[p + 1] == 0x68))))
                {
                    p += 3;
                }
                else if (p + 3 < d.Length && d[p] == 0x1D && d[p + 1] == 0x6B && Symbologies.ContainsKey(d[p + 2]))
                {
                    int n = d[p + 3];
                    Check(p + 4 + n, end => end <= d.Length);
                    result = string.Format("[ШТРИХКОД {0}: {1}]", Symbologies[d[p + 2]], Text1D(d[p + 2], d, p + 4, n));
                    p += 4 + n;
                }
                else if (p + 7 < d.Length && d[p] == 0x1D && d[p + 1] == 0x28 && d[p + 2] == 0x6B)
                {
                    int n = d[p + 3] | (d[p + 4] << 8);
                    Check(p + 5 + n, end => end <= d.Length);
                    byte fn = d[p + 6];
                    if (fn == 0x50)
                        qrData = Encoding.UTF8.GetString(d, p + 8, n - 3);
                    else if (fn == 0x51)
                        result = string.Format("[QR: {0}]", Check(qrData, q => q != null));
                    p += 5 + n;
                }
                else
                {
                    throw new DeviceException(Rc.InvalidParams);
                }
            }
            return Check(result, s => s != null);
        }

        static string Text1D(byte symbology, byte[] d, int start, int n)
        {
            if (symbology == 0x45)
                return Encoding.ASCII.GetString(d, start, n).Trim('*');
            if (symbology != 0x49)
                return Encoding.ASCII.GetString(d, start, n);

            // CODE128: "{B" - далее символы, "{C" - далее пары цифр
            var sb = new StringBuilder();
            bool setC = false;
            for (int i = start; i < start + n; i++)
            {
                if (d[i] == (byte)'{' && i + 1 < start + n && (d[i + 1] == (byte)'B' || d[i + 1] == (byte)'C'))
                {
                    setC = d[++i] == (byte)'C';
                    continue;
                }
                sb.Append(setC ? d[i].ToString("00") : ((char)d[i]).ToString());
            }
            return sb.ToString();
        }

        void NoDocument()
        {
            if (_doc != null || Fn.DocumentOpened)
                throw new DeviceException(Rc.WrongState);
        }

        static void Print(string line)
        {
            Console.WriteLine(line);
        }

        static void End()
        {
            Print(new string('-', LineWidth));
        }

        static string Center(string text)
        {
            return text.PadLeft((LineWidth + text.Length) / 2);
        }

        static string Line(string left, string right)
        {
            return left + right.PadLeft(Math.Max(1, LineWidth - left.Length));
        }

        static string Amount(decimal value)
        {
            return "=" + value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
        }

        static T Check<T>(T value, Func<T, bool> valid)
        {
            if (!valid(value))
                throw new DeviceException(Rc.InvalidParams);
            return value;
        }

        static ushort Known<T>(Dictionary<ushort, T> table, ushort code)
        {
            return Check(code, table.ContainsKey);
        }

        byte TenderIndex(BinaryReader r)
        {
            return Check(r.ReadByte(), i => i < _tenderTypes.Length);
        }

        // Раскладка данных EcrCommand: str = длина(2) + cp866, dt = ГГ ММ ДД чч мм сс, amt = копейки (8), bytes = длина(2) + байты
        static string ReadStr(BinaryReader r) { return Cp866.GetString(ReadBytes(r)); }
        static byte[] ReadBytes(BinaryReader r) { int len = r.ReadUInt16(); return Check(r.ReadBytes(len), b => b.Length == len); }
        static void WriteStr(BinaryWriter w, string s) { WriteBytes(w, Cp866.GetBytes(s)); }
        static void WriteBytes(BinaryWriter w, byte[] b) { w.Write((ushort)b.Length); w.Write(b); }
        static decimal ReadAmt(BinaryReader r) { return r.ReadInt64() / 100m; }
        static void WriteAmt(BinaryWriter w, decimal v) { w.Write((long)(v * 100)); }

        static DateTime ReadDt(BinaryReader r)
        {
            byte[] b = r.ReadBytes(6);
            Check(b.Length, l => l == 6);
            return new DateTime(2000 + b[0], b[1], b[2], b[3], b[4], b[5]);
        }

        static void WriteDt(BinaryWriter w, DateTime dt)
        {
            w.Write(new[] { (byte)(dt.Year - 2000), (byte)dt.Month, (byte)dt.Day, (byte)dt.Hour, (byte)dt.Minute, (byte)dt.Second });
        }
    }
}
