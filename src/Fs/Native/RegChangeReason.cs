using System.ComponentModel;

namespace Fs.Native
{
    /// <summary>
    /// A single byte code, unlike the bit flags of RegChangeReasonEx, so only one reason can be
    /// held. NotApplicable (0) covers registration of a new unit.
    /// </summary>
    public enum RegChangeReason : byte
    {
        /// <summary>
        /// не применимо для данного вида документа (регистрация новой ККТ)
        /// </summary>
        [Description("не применимо для данного вида документа (регистрация новой ККТ)")]
        NotApplicable = 0,

        /// <summary>
        /// Замена ФН
        /// </summary>
        [Description("Замена ФН")]
        FS = 1,

        /// <summary>
        /// Замена ОФД
        /// </summary>
        [Description("Замена ОФД")]
        Ofd = 2,

        /// <summary>
        /// Изменение реквизитов
        /// </summary>
        [Description("Изменение реквизитов")]
        Owner = 3,

        /// <summary>
        /// Изменение настроек ККТ
        /// </summary>
        [Description("Изменение настроек ККТ")]
        Other = 4
    }
}
