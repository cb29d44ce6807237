using System;
using Draveren.Native;
using Draveren.Model;
using Fs.Native;

namespace Draveren.Ecr
{
    /// <summary>
    /// With the parameterless constructor every property is null, DateTime.MinValue or 0, and Mode
    /// is null.
    /// </summary>
    public class RegInfo
    {
        private CmdExecutor.RegInfo _ri;
        private string _senderAddress;
        private string _ofdName;
        private string _location;
        private RegOptions _mode;

        /// <summary>Конструктор для регистрации (используется для расширенной регистрации)</summary>
        public RegInfo()
        {
        }
        /// <summary>Конструктор для использования в ECR библиотеке</summary>
        internal RegInfo(CmdExecutor.RegInfo ri)
        {
            _ri = ri;
            // With no archived registration, Mode is all-off and the TLV-based fields stay null.
            if (ri?.ArchiveReg == null)
                _mode = new RegOptions();
            else
            {
                //Разбор дополнительных TLV полей регистрации
                TLVWrapper<TLVTag> hd = new TLVWrapper<TLVTag>(ri.HData.bytes);
                // Each field is set to null first, so a missing tag leaves it null.
                _location           = null; hd.TryFind(TLVTag.Location,         ref _location);
                _ofdName            = null; hd.TryFind(TLVTag.OfdName,          ref _ofdName);
                _senderAddress      = null; hd.TryFind(TLVTag.SenderAddress,    ref _senderAddress);
               // Mode reads its flags from the same archived record and TLV set.
               _mode                = new RegOptions(ri, hd);
            }
        }
        /// <summary>Дата выполнения регистрации</summary>
        public DateTime                 DT              { get {return _ri?.ArchiveReg?.Data.DT ?? DateTime.MinValue; } }
        /// <summary>ККТ Регистрационный номер ККТ</summary>
        public string                   RegId           { get {return _ri?.ArchiveReg?.Data.RegId;} }
        /// <summary>ККТ ИНН владельца ККТ</summary>
        public string                   OwnerTaxId      { get {return _ri?.ArchiveReg?.Data.TaxId;} }
        /// <summary>ККТ Наименование владельца ККТ</summary>
        public string                   OwnerName       { get {return _ri?.OwnerName;} }
        /// <summary>ККТ Адрес отправителя чеков</summary>
        public string                   SenderAddress   { get { return _senderAddress; } }
        /// <summary>ККТ ИНН оператора ОФД</summary>
        public string                   OfdTaxId        { get {return _ri?.OfdTaxId;} }
        /// <summary>ККТ Наименование оператора ОФД</summary>
        public string                   OfdName         { get { return _ofdName; } }
        /// <summary>ККТ Место расчётов</summary>
        public string                   Location        { get { return _location; } }
        /// <summary>ККТ Адрес расчётов ККТ</summary>
        public string                   Address         { get {return _ri?.Address;} }
        /// <summary>ККТ Система налогообложения</summary>
        public TaxationType             Taxations       { get {return _ri?.ArchiveReg?.Data.Taxations??0;} }
        /// <summary>Дополнительные признаки регистрации</summary>
        public RegOptions               Mode            { get { return _mode;} }
    }

}
