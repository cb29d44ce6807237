/*
 * Encodes the receipt commands: opening a document, adding and removing items, adjustments,
 * tenders, and closing. Each method writes its arguments through Run with a BinaryWriter callback,
 * and most of them parse an amount or result from the reply. Strings, amounts and byte blocks go
 * through the shared helpers WriteStr, WriteAmt and WriteBytes. Item results are applied back to
 * the entry objects.
 */
using System;
using System.IO;
using Draveren.Model;
using Fs.Native;

namespace Draveren.Native
{
    public partial class CmdExecutor
    {
        public void CmdDocBegin(ReceiptDocument model)
        {
            // Addresses are sent only when they are non-empty, and the flags below are set only
            // after Run has returned.
            bool customer = !string.IsNullOrEmpty(model.CustomerAddress);
            bool sender = !string.IsNullOrEmpty(model.SenderAddress);
            Run(EcrCommand.DocBegin, w =>
            {
                // The field order is fixed: mode, document tag, operation and taxation as single
                // bytes, then four strings.
                w.Write((byte)model._beginFdMode);
                w.Write((byte)model.DocTag);
                w.Write((byte)model.Operation);
                w.Write((byte)model.Taxation);
                WriteStr(w, model.Operator ?? string.Empty);
                WriteStr(w, model.OperatorTaxId ?? string.Empty);
                WriteStr(w, customer ? model.CustomerAddress : string.Empty);
                WriteStr(w, sender ? model.SenderAddress : string.Empty);
            });
            model.IsCustmerAddressAdded = customer;
            model.IsSenderAddressAdded = sender;
        }

        public void CmdSetFootLine(FootLineData fld)
        {
            Run(EcrCommand.SetFootLine, w => WriteStr(w, fld.Text ?? string.Empty));
        }

        public decimal CmdDocAddItem(ReceiptItemEntry item)
        {
            // Returns the cost as computed by the device, not the cost that was sent.
            DocAddItemResult result = DocItem(EcrCommand.DocAddItem, item);
            item.Apply(result);
            return result.Cost;
        }

        public decimal CmdDocAddItem(ReceiptItemEntry2 item)
        {
            DocAddItemResult result = DocItem(EcrCommand.DocAddItem, w =>
            {
                // Unlike the other overload, this one sends a zero adjustment and appends the
                // item's serialized TLV block.
                WriteItem(w, item.Name, item.Barcode, item.Price, item.Quantity, item.VatCodeCmdExecutor, item.Cost, 0);
                WriteBytes(w, TLVSerializer.Serialize(item, null));
            });
            item.Apply(result);
            return result.Cost;
        }

        public decimal CmdDocDelItem(ReceiptItemEntry item)
        {
            DocAddItemResult result = DocItem(EcrCommand.DocDelItem, item);
            item.Apply(result);
            return result.Cost;
        }

        public void CmdDocAddAdjustment(byte[] tlv, DiscountSurcharge adjustment)
        {
            // The name comes from Surcharge when it is set, otherwise from Discount, and is empty
            // when both are null.
            RatedAmount ra = adjustment.Surcharge ?? adjustment.Discount;
            Run(EcrCommand.DocAddAdjustment, w => { WriteAmt(w, adjustment.Amount); WriteStr(w, ra?.Name ?? string.Empty); WriteBytes(w, tlv); });
        }

        public decimal CmdDocSetAdjustment(decimal delta, string description)
        {
            return ReadAmt(Run(EcrCommand.DocSetAdjustment, w => { WriteAmt(w, delta); WriteStr(w, description ?? string.Empty); }));
        }

        public decimal CmdDocAddTender(Tender tender)
        {
            return ReadAmt(Run(EcrCommand.DocAddTender, w => { w.Write((byte)tender.Code); WriteAmt(w, tender.Amount); }));
        }
        public decimal CmdDocDelTender(Tender tender)
        {
            return ReadAmt(Run(EcrCommand.DocDelTender, w => { w.Write((byte)tender.Code); WriteAmt(w, tender.Amount); }));
        }

        public DocEndRetuns CmdDocEnd(ReceiptDocument model, DocEndMode mode)
        {
            // Reply layout: a uint32 fiscal number, a uint32 fiscal signature, then a uint16
            // document number.
            BinaryReader r = Run(EcrCommand.DocEnd, w => w.Write((byte)mode));
            var freq = new FdRequisite();
            freq.Fd.FiscalNumber = r.ReadUInt32();
            freq.Fd.FiscalSignature = r.ReadUInt32();
            freq.Number = r.ReadUInt16();
            return new DocEndRetuns { Freq = freq };
        }

        private DocAddItemResult DocItem(EcrCommand cmd, ReceiptItemEntry item)
        {
            decimal adjustment = 0;
            // All adjustments are summed into one amount; for example -5.00 and +2.00 are sent as
            // -3.00.
            foreach (DiscountSurcharge ds in item.Adjustments)
            {
                adjustment += ds.Amount;
            }
            return DocItem(cmd, w =>
            {
                WriteItem(w, item.Name, item.Barcode, item.Price, item.Quantity, item.VatCode, item.Cost, adjustment);
                // The empty byte block keeps the same argument layout as the TLV overload.
                WriteBytes(w, new byte[0]);
            });
        }

        private DocAddItemResult DocItem(EcrCommand cmd, Action<BinaryWriter> args)
        {
            BinaryReader r = Run(cmd, args);
            // The reply holds the cost first, then the tax.
            return new DocAddItemResult { Cost = ReadAmt(r), Tax = ReadAmt(r) };
        }

        private static void WriteItem(BinaryWriter w, string name, string barcode, decimal price, decimal quantity, VatCodeType vat, decimal cost, decimal adjustment)
        {
            WriteStr(w, name ?? string.Empty);
            WriteStr(w, barcode ?? string.Empty);
            WriteAmt(w, price);
            // Quantity is sent in thousandths and rounded to even: 2 becomes 2000, and 1.2345
            // becomes 1234.5, which rounds to 1234.
            w.Write((long)Math.Round(quantity * 1000));
            w.Write((byte)vat);
            WriteAmt(w, cost);
            WriteAmt(w, adjustment);
        }
    }
}
