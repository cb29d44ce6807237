namespace Draveren.Native
{
    /// <summary>Коды команд ККТ.
    /// Кадр (одинаков для serial и udp, в udp один кадр на датаграмму): STX(0x02) LEN(2, LE) DATA(LEN) CRC(1, XOR байтов DATA).
    /// DATA запроса: код команды(1) + параметры; DATA ответа: код возврата(1, 0 = успех) + данные.
    /// Параметры и данные: целые LE; str = длина(2, LE) + текст в cp866; amt = сумма в копейках (8, LE);
    /// qty = количество в тысячных (8, LE); dt = 6 байт ГГ ММ ДД чч мм сс; bytes = длина(2, LE) + байты.</summary>
    public enum EcrCommand : byte
    {
        /// <summary>-> str id, str model, u16 fwType, u16 fwBuild, u8 hwType</summary>
        GetModel = 0x01,
        /// <summary>-> u32 CmdExecutor.Status</summary>
        GetStatus = 0x02,
        /// <summary>-> dt</summary>
        GetClock = 0x03,
        /// <summary>dt -></summary>
        SetClock = 0x04,
        /// <summary>u16 ParameterCode -> str value</summary>
        GetParam = 0x05,
        /// <summary>u16 ParameterCode, str value -></summary>
        SetParam = 0x06,
        /// <summary>u8 index -> u8 TenderType, str name</summary>
        GetTender = 0x07,
        /// <summary>u8 index, u8 TenderType, str name -></summary>
        SetTender = 0x08,
        /// <summary>u16 index -> u16 value</summary>
        GetCounter = 0x09,
        /// <summary>u16 index -> amt value</summary>
        GetRegister = 0x0A,
        /// <summary>-> u8 opened, u16 number, dt, u32 lastDocNum, u16 docCounter</summary>
        GetShiftInfo = 0x0B,
        /// <summary>-> bytes итоги регистрации (Fs.Native.RegInfo в формате ФН), u8 RegModeExType, bytes TLV регистрации, str владелец, str ИНН ОФД, str адрес</summary>
        GetRegInfo = 0x0C,
        /// <summary>u8 0 = заголовок / 1 = подвал, str text -></summary>
        SetCliche = 0x0D,
        /// <summary>u8 0 = заголовок / 1 = подвал, u8 DocEndMode -></summary>
        PrintCliche = 0x0E,
        /// <summary>u8 PrintTextMode, str text (одна строка печати) -></summary>
        PrintText = 0x10,
        /// <summary>bytes ESC/POS -></summary>
        PrintBarcode = 0x11,
        /// <summary>Данные картинок (PictureUtilite.BuildPicturesData) частями подряд: u32 длина данных, u32 смещение части, bytes часть -></summary>
        LoadLogo = 0x12,
        /// <summary>u8 drawer -></summary>
        OpenDrawer = 0x13,
        /// <summary>u8 DocEndMode -></summary>
        XReport = 0x14,
        /// <summary>u8 NFDocType, u8 print, str title -></summary>
        NFDocOpen = 0x15,
        /// <summary>u8 DocEndMode -></summary>
        NFDocClose = 0x16,
        /// <summary>u8 DocEndMode -></summary>
        DocAbort = 0x17,
        /// <summary>u16 задержка, мс -></summary>
        RestartFS = 0x18,
        /// <summary>u8 Fs.Native.FsCmd, данные команды ФН -> u8 Fs.Native.FsAnswer, данные ответа ФН</summary>
        FsExchange = 0x20,
        /// <summary>Открыть чек: u8 DocBeginMode, u8 FiscalDocumentTag (3 чек / 4 БСО), u8 ReceiptKind, u8 TaxationType,
        /// str кассир, str ИНН кассира, str адрес покупателя, str адрес отправителя (пустые - не переданы) -></summary>
        DocBegin = 0x30,
        /// <summary>Позиция: str наименование, str штрихкод, amt цена, qty количество, u8 VatCodeType,
        /// amt стоимость (0 - ККТ считает цена × количество с округлением до копеек), amt скидки/наценки позиции,
        /// bytes TLV предмета расчёта (ФФД ≥ 1.05; в ФФД 1.0 пусто) -> amt стоимость, amt НДС
        /// (для Vat0 и NoVat в ФФД 1.0 - сумма расчёта по ставке)</summary>
        DocAddItem = 0x31,
        /// <summary>Сторно позиции (ФФД 1.0): параметры и ответ как у DocAddItem</summary>
        DocDelItem = 0x32,
        /// <summary>Скидка (&lt; 0) или наценка (&gt; 0) на чек: amt сумма, str наименование, bytes TLV -></summary>
        DocAddAdjustment = 0x33,
        /// <summary>Скидка (&lt; 0) или наценка (&gt; 0) на чек: amt сумма, str описание -> amt итог чека</summary>
        DocSetAdjustment = 0x34,
        /// <summary>u8 TenderCode, amt -> amt остаток к оплате (в нефискальном документе внесения/выплаты 0)</summary>
        DocAddTender = 0x35,
        /// <summary>u8 TenderCode, amt -> amt остаток к оплате (в нефискальном документе внесения/выплаты 0)</summary>
        DocDelTender = 0x36,
        /// <summary>Строка под чеком: str текст -></summary>
        SetFootLine = 0x37,
        /// <summary>Закрыть чек: u8 DocEndMode -> u32 номер ФД, u32 ФП, u16 номер документа в смене</summary>
        DocEnd = 0x38,
        /// <summary>Загрузка ПО (Remoting.Service.FwUpdate): u8 номер образа (0 = ПО, 1 = эталон), u16 fwType, u16 fwBuild,
        /// u32 длина образа, u32 смещение части, bytes часть образа -> ; части образа идут подряд, с последней ККТ проверяет длину
        /// и переходит на новое ПО</summary>
        FwUpload = 0x40,
        /// <summary>Перезапуск ККТ -></summary>
        Reset = 0x41,
    }
}
