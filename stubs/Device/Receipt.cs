// Стенд вместо аппаратуры ККТ: открытый чек (команды DocBegin ... DocEnd, раскладка данных - в src/Native/EcrCommand.cs).
// Чек ведёт ККТ: стоимость и НДС позиций, скидки, оплаты, остаток и сдача; закрывается чеком в ФН (Fn.cs), итоги - в регистры и счётчики.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Draveren.Native;
using Fs.Native;

namespace Stand
{
    partial class Device
    {
        // Регистры чеков: с ReceiptRegisters по каждому признаку расчёта (1 приход, 2 возврат прихода, 3 расход, 4 возврат расхода)
        // блок из 12: итог, оплаты по типам платёжных средств (TenderType 0..4), НДС по VatCodeType 1..6 (для Vat0 и NoVat - сумма расчёта).
        // Счётчики чеков: ReceiptCounters + признак расчёта - 1.
        public const int ReceiptRegisters = 3, ReceiptRegistersPerKind = 12, ReceiptCounters = 3;

        static readonly string[] KindNames = { "", "ПРИХОД", "ВОЗВРАТ ПРИХОДА", "РАСХОД", "ВОЗВРАТ РАСХОДА" };
        static readonly string[] VatNames = { "", "НДС {0}%", "НДС 10%", "НДС 0%", "БЕЗ НДС", "НДС {0}/1{0}", "НДС 10/110" };

        class Item
        {
            public string Name;
            public decimal Price, Quantity, Cost, Tax;
            public byte Vat;
            public bool Storned;
        }

        class Receipt
        {
            public bool Print;
            public byte Kind;
            public byte Taxation;
            public readonly List<Item> Items = new List<Item>();
            public decimal Adjustments;
            public readonly decimal[] Payments = new decimal[8];
            public string FootLine = string.Empty;

            public decimal Total { get { return Items.Sum(i => i.Storned ? 0 : i.Cost) + Adjustments; } }
            public decimal Paid { get { return Payments.Sum(); } }
            public decimal Remainder { get { return Math.Max(0, Total - Paid); } }
        }
        Receipt _receipt;

        void ReceiptCommand(EcrCommand cmd, BinaryReader r, BinaryWriter w)
        {
            if (cmd == EcrCommand.DocBegin)
            {
                BeginReceipt(r);
                return;
            }
            Receipt receipt = _receipt ?? throw new DeviceException(Rc.WrongState);
            switch (cmd)
            {
                case EcrCommand.DocAddItem:
                case EcrCommand.DocDelItem:
                    {
                        Item item = ReadItem(r);
                        if (cmd == EcrCommand.DocDelItem)
                        {
                            Item added = receipt.Items.FirstOrDefault(i => !i.Storned && i.Name == item.Name && i.Price == item.Price && i.Quantity == item.Quantity && i.Vat == item.Vat);
                            Check(added, i => i != null).Storned = true;
                            item = added;
                        }
                        else
                        {
                            receipt.Items.Add(item);
                        }
                        if (receipt.Print)
                        {
                            Print((cmd == EcrCommand.DocDelItem ? "СТОРНО " : "") + item.Name);
                            Print(Line(string.Format(Inv, "  {0:0.###} x {1:0.00}", item.Quantity, item.Price), Amount(item.Cost)));
                            Print(Line("  " + string.Format(VatNames[item.Vat], VatPercent), Amount(item.Tax)));
                        }
                        WriteAmt(w, item.Cost);
                        WriteAmt(w, item.Tax);
                    }
                    break;
                case EcrCommand.DocAddAdjustment:
                case EcrCommand.DocSetAdjustment:
                    {
                        decimal amount = ReadAmt(r);
                        string name = ReadStr(r);
                        if (cmd == EcrCommand.DocAddAdjustment)
                            ReadBytes(r);
                        Check(receipt, c => c.Items.Any(i => !i.Storned) && c.Total + amount >= 0);
                        receipt.Adjustments += amount;
                        if (receipt.Print)
                            Print(Line((amount < 0 ? "СКИДКА " : "НАДБАВКА ") + name, Amount(Math.Abs(amount))));
                        if (cmd == EcrCommand.DocSetAdjustment)
                            WriteAmt(w, receipt.Total);
                    }
                    break;
                case EcrCommand.DocAddTender:
                case EcrCommand.DocDelTender:
                    {
                        byte code = TenderIndex(r);
                        decimal amount = Check(ReadAmt(r), a => a > 0);
                        if (!receipt.Items.Any(i => !i.Storned))
                            throw new DeviceException(Rc.WrongState);
                        if (cmd == EcrCommand.DocAddTender)
                            receipt.Payments[code] += Check(amount, a => _tenderTypes[code] == 0 || a <= receipt.Remainder);
                        else
                            receipt.Payments[code] = Check(receipt.Payments[code] - amount, a => a >= 0);
                        WriteAmt(w, receipt.Remainder);
                    }
                    break;
                case EcrCommand.SetFootLine:
                    receipt.FootLine = ReadStr(r);
                    break;
                case EcrCommand.DocEnd:
                    r.ReadByte();
                    EndReceipt(receipt, w);
                    break;
            }
        }

        void BeginReceipt(BinaryReader r)
        {
            NoDocument();
            bool print = (r.ReadByte() & 128) == 0;
            byte tag = Check(r.ReadByte(), t => t == 3 || t == 4);
            var receipt = new Receipt
            {
                Print = print,
                Kind = Check(r.ReadByte(), k => k >= 1 && k <= 4),
                Taxation = Check(r.ReadByte(), t => _registration != null && t != 0 && (t & (t - 1)) == 0 && (t & _registration.Data[37]) != 0),
            };
            string cashier = ReadStr(r);
            string cashierTaxId = ReadStr(r);
            string customer = ReadStr(r);
            string sender = ReadStr(r);
            FnCommand(FsCmd.BeginReceipt, FnDateTime(Clock));
            _receipt = receipt;
            if (!print)
                return;
            Print(Center(tag == 3 ? "КАССОВЫЙ ЧЕК" : "БЛАНК СТРОГОЙ ОТЧЕТНОСТИ"));
            Print(Center(KindNames[receipt.Kind]));
            Print(Line("КАССИР", cashier));
            if (cashierTaxId.Length > 0)
                Print(Line("ИНН КАССИРА", cashierTaxId));
            if (customer.Length > 0)
                Print(Line("ПОКУПАТЕЛЬ", customer));
            if (sender.Length > 0)
                Print(Line("ЭЛ. АДР. ОТПРАВИТЕЛЯ", sender));
        }

        /// <summary>Позиция: стоимость = цена × количество с округлением до копеек, если не задана; плюс скидки/наценки позиции; НДС по ставке</summary>
        Item ReadItem(BinaryReader r)
        {
            var item = new Item { Name = ReadStr(r) };
            ReadStr(r);
            item.Price = Check(ReadAmt(r), p => p >= 0);
            item.Quantity = Check(r.ReadInt64() / 1000m, q => q > 0);
            item.Vat = Check(r.ReadByte(), v => v >= 1 && v <= 6);
            decimal cost = Check(ReadAmt(r), c => c >= 0);
            decimal adjustment = ReadAmt(r);
            ReadBytes(r);
            item.Cost = Check((cost != 0 ? cost : Math.Round(item.Price * item.Quantity, 2)) + adjustment, c => c >= 0);
            if (item.Price == 0)
                item.Price = Math.Round(cost / item.Quantity, 2);
            item.Tax = VatOf(item.Vat, item.Cost, _params[FfdVersion] == "1", VatPercent);
            return item;
        }

        /// <summary>НДС, входящий в сумму, по VatCodeType, как его считает драйвер (Draveren.Ecr.Correction.AddAmount); для Vat0 и NoVat в ФФД 1.0 - сумма расчёта</summary>
        static decimal VatOf(byte vat, decimal cost, bool ffd10, decimal percent)
        {
            switch (vat)
            {
                case 1:
                case 5: return Math.Round(cost * percent / (100 + percent), 2);
                case 2:
                case 6: return Math.Round(cost * 10 / 110, 2);
                default: return ffd10 ? cost : 0;
            }
        }

        /// <summary>Действующий процент НДС по параметру Vat_1102_1106, как его читает драйвер (Draveren.Ecr.Info.VatGeneralInfo)</summary>
        decimal VatPercent
        {
            get
            {
                string value = _params[3];
                byte variant;
                DateTime from;
                if (byte.TryParse(value, out variant) && variant <= 1)
                    return variant == 1 ? 20 : 18;
                if (DateTime.TryParseExact(value, "yyMMdd", Inv, System.Globalization.DateTimeStyles.None, out from))
                    return Clock >= from ? 20 : 18;
                return decimal.Parse(value.TrimEnd('%'), Inv);
            }
        }

        void EndReceipt(Receipt receipt, BinaryWriter w)
        {
            decimal total = receipt.Total;
            if (!receipt.Items.Any(i => !i.Storned) || receipt.Remainder > 0)
                throw new DeviceException(Rc.WrongState);
            decimal change = receipt.Paid - total;
            decimal cash = receipt.Payments.Where((p, i) => _tenderTypes[i] == 0).Sum() - change;
            bool income = receipt.Kind == 1 || receipt.Kind == 4;
            if (!income && Registers[CashRegister] < cash)
                throw new DeviceException(Rc.NoCash);

            var data = new MemoryStream();
            data.Write(FnDateTime(Clock), 0, 5);
            data.WriteByte(receipt.Kind);
            data.Write(BitConverter.GetBytes((ulong)(total * 100)), 0, 5);
            var fd = new BinaryReader(new MemoryStream(FnCommand(FsCmd.EndReceipt, data.ToArray())));
            uint number = fd.ReadUInt32();
            uint sign = fd.ReadUInt32();
            ushort inShift = fd.ReadUInt16();
            ShiftDocCounter++;
            _receipt = null;

            Registers[CashRegister] += income ? cash : -cash;
            int block = ReceiptRegisters + (receipt.Kind - 1) * ReceiptRegistersPerKind;
            Registers[block] += total;
            for (int i = 0; i < receipt.Payments.Length; i++)
                Registers[block + 1 + _tenderTypes[i]] += receipt.Payments[i];
            Registers[block + 1] -= change;
            foreach (Item item in receipt.Items.Where(i => !i.Storned))
                Registers[block + 5 + item.Vat] += item.Vat == 3 || item.Vat == 4 ? item.Cost : item.Tax;
            Counters[ReceiptCounters + receipt.Kind - 1]++;

            w.Write(number);
            w.Write(sign);
            w.Write(inShift);
            if (!receipt.Print)
                return;
            Print(Line("ИТОГ", Amount(total)));
            for (int i = 0; i < receipt.Payments.Length; i++)
                if (receipt.Payments[i] > 0)
                    Print(Line(_tenderNames[i], Amount(receipt.Payments[i])));
            if (change > 0)
                Print(Line("СДАЧА", Amount(change)));
            foreach (var vat in receipt.Items.Where(i => !i.Storned).GroupBy(i => i.Vat).OrderBy(g => g.Key))
                Print(Line(string.Format(VatNames[vat.Key], VatPercent), Amount(vat.Sum(i => i.Tax))));
            Print(Line("СНО", Taxation(receipt.Taxation)));
            Print(Line("ФН " + Fn.Id, "ФД " + number));
            Print(Line("ФП " + sign, Clock.ToString("dd.MM.yy HH:mm")));
            if (receipt.FootLine.Length > 0)
                Print(receipt.FootLine);
            End();
        }

        void AbortReceipt()
        {
            if (_receipt != null && _receipt.Print)
            {
                Print(Center("ЧЕК АННУЛИРОВАН"));
                End();
            }
            _receipt = null;
            FnCommand(FsCmd.AbortDocument, new byte[0]);
        }

        /// <summary>Команда ФН от ККТ; ответ ФН с ошибкой - WrongState</summary>
        byte[] FnCommand(FsCmd cmd, byte[] data)
        {
            byte[] answer;
            if (Fn.Exchange((byte)cmd, data, out answer) != (byte)FsAnswer.Success)
                throw new DeviceException(Rc.WrongState);
            return answer;
        }

        static byte[] FnDateTime(DateTime dt)
        {
            return new[] { (byte)(dt.Year - 2000), (byte)dt.Month, (byte)dt.Day, (byte)dt.Hour, (byte)dt.Minute };
        }

        static string Taxation(byte taxation)
        {
            switch (taxation)
            {
                case 1: return "ОСН";
                case 2: return "УСН ДОХОД";
                case 4: return "УСН ДОХОД-РАСХОД";
                case 8: return "ЕНВД";
                case 16: return "ЕСХН";
                default: return "ПАТЕНТ";
            }
        }

        static readonly IFormatProvider Inv = System.Globalization.CultureInfo.InvariantCulture;
    }
}
