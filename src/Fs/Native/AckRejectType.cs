/*
 * Byte codes for why an acknowledgement from the fiscal data operator was refused; 0 means it was
 * accepted or the check does not apply.
 */
using System.ComponentModel;

namespace Fs.Native
{
    public enum AckRejectType : byte
    {
        [Description("Квитанция принята или 'не применимо'")]
        Accepted = 0,
        [Description("Неверный фискальный признак")]
        Signature = 1,
        [Description("Неверный формат квитанции")]
        Format = 2,
        [Description("Неверный номер ФД")]
        FiscalNumber = 3,
        [Description("Неверный номер ФН")]
        FsId = 4,
        [Description("Неверный CRC")]
        CRC = 5,
        [Description("Неверный ИНН ОФД")]
        OfdTaxId = 6,
    }
}
