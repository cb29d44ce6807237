/*
 * Describes one receipt item as fields marked with TLVAttribute, where each attribute fixes the
 * field's TLV type, length and whether it is required. The internal VatCodeCmdExecutor setter
 * keeps VatRate in step with the executor's VAT code. Apply then overwrites Cost and VatAmount
 * with the values returned for the item, so those two fields hold what the device computed rather
 * than what the caller supplied.
 */
using System;
using System.ComponentModel;
using VatCodeCmdExecutor = Draveren.Native.CmdExecutor.VatCodeType;

namespace Draveren.Model
{
    public class ReceiptItemEntry2
    {
        /// <summary>
        /// Barcode is the only public data field here with no TLVAttribute.
        /// </summary>
        public String Barcode;

        [TLVAttribute]
        public ItemPaymentKind PaymentKind;

        [TLVAttribute]
        public ItemFlags Flags;

        [TLVAttribute(Length = 128)]
        public String Name;

        [TLVAttribute]
        public TransferData Transfer;

        /// <summary>
        /// Измерение предмета расчета
        /// </summary>
        [TLVAttribute(Length = 16, IsRequired = false)]
        public String Measure;

        /// <summary>
        /// Unlike the other strings, Code has a fixed length of 32 and the Byte TLV type rather
        /// than a text type.
        /// </summary>
        [TLVAttribute(LengthType = TLVLength.Fixed, Length = 32,
            IsRequired = false, Type = TLVType.Byte)]
        public String Code;

        [TLVAttribute(Type = TLVType.VLN)]
        public Decimal Price;

        [TLVAttribute(Type = TLVType.VLN)]
        public Decimal VatAmountUnit;

        /// <summary>
        /// Количество предмета расчета – количество товара, используемое при 
        /// расчете стоимости товаров/услуг (с учетом дробной части)
        /// </summary>
        [TLVAttribute(Type = TLVType.FVLN)]
        public decimal Quantity;

        [TLVAttribute]
        public VatCode VatRate;

        [TLVAttribute(Type = TLVType.VLN)]
        public decimal VatAmount;

        /// <summary>
        /// Стоимость предмета расчета с учетом скидок и наценок
        /// </summary>
        /// <remarks>реальная стоимость товара, рассчитанная ККТ</remarks>
        [TLVAttribute(Type = TLVType.VLN)]
        public decimal Cost;

        /// <summary>
        /// Шаблон для печати на чековой ленте ПРЕДМЕТА РАСЧЕТА по формуле
        /// (РеквизитПредметаРасчета)
        /// </summary>
        [TLVAttribute(Length = 64, IsRequired = false)]
        public String Requisite;

        [TLVAttribute(Type = TLVType.VLN, IsRequired = false)]
        public decimal ExciseAmount;

        [TLVAttribute(Length = 3, IsRequired = false)]
        public String OriginalOf;

        [TLVAttribute(Length = 32, IsRequired = false)]
        public String CustomsId;

        /// <summary>
        /// Backing store for VatCodeCmdExecutor; VatRate is derived from it whenever it is
        /// assigned.
        /// </summary>
        private VatCodeCmdExecutor _vatCodeCmdExecutor;

        public VatCodeCmdExecutor VatCodeCmdExecutor
        {
            get { return _vatCodeCmdExecutor; }
            // Only code in this assembly can assign it. Each assignment also overwrites VatRate,
            // so a VatRate set directly is replaced by the next assignment here.
            internal set
            {
                _vatCodeCmdExecutor = value;
                VatRate = MapVatCode(value);
            }
        }

        /// <summary>
        /// Translates the executor's six VAT codes one to one into VatCode. Any other value throws
        /// InvalidEnumArgumentException with its numeric value, and the setter then leaves VatRate
        /// unchanged.
        /// </summary>
        private static VatCode MapVatCode(VatCodeCmdExecutor vatCode)
        {
            switch (vatCode)
            {
                case VatCodeCmdExecutor.Vat18:
                    return VatCode.Vat18;
                case VatCodeCmdExecutor.Vat10:
                    return VatCode.Vat10;
                case VatCodeCmdExecutor.Vat0:
                    return VatCode.Vat0;
                case VatCodeCmdExecutor.NoVat:
                    return VatCode.NoVat;
                case VatCodeCmdExecutor.Vat18Included:
                    return VatCode.Vat18Included;
                case VatCodeCmdExecutor.Vat10Included:
                    return VatCode.Vat10Included;
                default:
                    throw new InvalidEnumArgumentException("vatCode", (int) vatCode, typeof (VatCodeCmdExecutor));
            }
        }

        /// <summary>
        /// Copies only the cost and tax from the result. Price, Quantity and the other fields keep
        /// whatever the caller set.
        /// </summary>
        internal void Apply(Native.CmdExecutor.DocAddItemResult result)
        {
            Cost = result.Cost;
            VatAmount = result.Tax;
        }
    }
}
