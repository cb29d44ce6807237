using System;
using System.ComponentModel;

namespace Draveren.Model
{
    /// <summary>
    /// TLV теги фискальных документов
    /// </summary>
    [TLVInfo(typeof(UInt16))]
    public enum TLVTag
    {        
        #region Абстрактные значения
        /// <summary> Неопределённый тег </summary>
        _Unknown = -1,

        /// <summary> Set of requisites(псевдотег для объединения реквизитов) </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("Реквизиты")]
        _Anonymous = UInt16.MaxValue, 
        #endregion

        #region Заголовки форматов внешних записей
        /// <summary> Отчет о ФД сформированного в автономном режиме (ФФД2) </summary>               
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("Отчет о ФД сформированного в автономном режиме (ФФД2)")]        
        RptFDStandalone2 = 65000 + 1,

        /// <summary> Отчет о ФД сформированного в режиме передачи данных(ФФД2) </summary>               
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("Отчет о ФД сформированного в режиме передачи данных(ФФД2)")]
        RptFD2 = 65000 + 2,

        /// <summary> Отчет о ФД сформированного в автономном режиме (ФФД3) </summary>               
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("Отчет о ФД сформированного в автономном режиме (ФФД3)")]
        RptFDStandalone3 = 65000 + 11,

        /// <summary> Отчет о ФД сформированного в режиме передачи данных(ФФД3) </summary>               
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("Отчет о ФД сформированного в режиме передачи данных(ФФД3)")]
        RptFD3 = 65000 + 12,

        #endregion

        #region Заголовки форматов ФД
        /// <summary> Отчёт о регистрации </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("Отчёт о регистрации")]
        DocReg = 1,

		/// <summary> Отчёт об изменении параметров регистрации </summary>
		[TLVTagInfo(TlvType = TLVType.STLV)]
		[Description("Отчёт об изменении параметров регистрации")]
		DocRegChange = 1 + 10,

		/// <summary> Отчёт об открытии смены </summary>
		[TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("Отчёт об открытии смены")]
        DocOpenShift = 2,

        /// <summary> Отчёт о текущем состоянии расчетов </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("Отчёт о текущем состоянии расчетов")]
        DocReport = 2 + 10 + 9,
        
        /// <summary> Кассовый чек </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("Кассовый чек")]
        DocReceipt = 3,

        /// <summary> Чек коррекции </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("Чек коррекции")]
        DocReceiptCorrection = 31,

        /// <summary> БСО </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("БСО")]
        DocForm = 4,

        /// <summary> БСО коррекции </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("БСО коррекции")]
        DocFormCorrection = 41,

        /// <summary> Отчёт о закрытии смены </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("Отчёт о закрытии смены")]
        DocCloseShift = 5,

        /// <summary> Отчёт о закрытии фискального накопителя </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("Отчёт о закрытии фискального накопителя")]
        DocRegClose = 6,

        /// <summary> Подтверждение оператора (ОФД) </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("Подтверждение оператора (ОФД)")]
        DocAck = 7,

        /// <summary> Заголовок отчета о считывании ФД. Отчёт о регистрации </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("Отчет о считывании ФД. Отчёт о регистрации")]
        RptDocReg = 101,

		/// <summary> Отчёт об изменении параметров регистрации </summary>
		[TLVTagInfo(TlvType = TLVType.STLV)]
		[Description("Отчет о считывании ФД. Отчёт об изменении параметров регистрации")]
		RptDocRegChange = 101 + 10,

		/// <summary> Заголовок отчета о считывании ФД. Отчёт об открытии смены </summary>
		[TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("Отчет о считывании ФД. Отчёт об открытии смены")]
        RptDocOpenShift = 102,

        /// <summary> Заголовок отчета о считывании ФД. Отчёт о текущем состоянии расчетов </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("Отчет о считывании ФД. Отчёт о текущем состоянии расчетов")]
        RptDocReport = 101 + 10 + 10,


        /// <summary> Заголовок отчета о считывании ФД. Кассовый чек </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("Отчет о считывании ФД. Кассовый чек")]
        RptDocReceipt = 103,

        /// <summary> Заголовок отчета о считывании ФД. Чек коррекции </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("Отчет о считывании ФД. Чек коррекции")]
        RptDocReceiptCorrection = 101 + 10 + 10 + 10,

        /// <summary> Заголовок отчета о считывании ФД. БСО </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("Отчет о считывании ФД. БСО")]
        RptDocForm = 4 + 100,

        /// <summary> Заголовок отчета о считывании ФД. БСО коррекции </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("Отчет о считывании ФД. БСО коррекции")]
        RptDocFormCorrection = 101 + 10 + 10 + 20,

        /// <summary> Заголовок отчета о считывании ФД. Отчёт о закрытии смены </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("Отчет о считывании ФД. Отчёт о закрытии смены")]
        RptDocCloseShift = 105,

        /// <summary> Заголовок отчета о считывании ФД. Отчёт о закрытии фискального накопителя </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("Отчет о считывании ФД. Отчёт о закрытии фискального накопителя")]
        RptDocRegClose = 106,

        /// <summary> Заголовок отчета о считывании ФД. Подтверждение оператора (ОФД) </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("Отчет о считывании ФД. Подтверждение оператора (ОФД)")]
        RptDocAck = 107,

        /// <summary> Заголовок отчета о считывании ФД. Фискальный признак ФПС </summary>
        [TLVTagInfo(TlvType = TLVType.Byte, ClrType = typeof(byte[]))]
        [Description("Отчет о считывании ФД. Фискальный признак ФПС")]
        Rpt301 = 301,

        /// <summary> Заголовок отчета о считывании ФД. Фискальный признак </summary>
        [TLVTagInfo(TlvType = TLVType.Byte, ClrType = typeof(byte[]))]
        [Description("Отчет о считывании ФД. Фискальный признак 304")]
        Rpt304 = 304,

        /// <summary> Заголовок отчета о считывании ФД. Фискальный признак </summary>
        [TLVTagInfo(TlvType = TLVType.Byte, ClrType = typeof(byte[]))]
        [Description("Отчет о считывании ФД. Фискальный признак 305")]
        Rpt305 = 305,
        #endregion

        #region Значения тегов
        /// <summary> Наименование документа </summary>
        [Description("Наименование документа")]
        Title = 1000,

        /// <summary> Автоматический режим </summary>
        [TLVTagInfo(TlvType = TLVType.Byte, ClrType = typeof(bool))]
        [Description("автоматический режим")]
        RegModeAutomatic = 1001,

        /// <summary> Автономный режим </summary>
        [TLVTagInfo(TlvType = TLVType.Byte, ClrType = typeof(bool))]
        [Description("автономный режим")]
        RegModeStandalone = 1002,

        /// <summary> Адрес оператора по переводу денежных средств </summary>
        [Description("адрес оператора по переводу денежных средств")]
        BankAgent_OperatorAddress = 1005,

        /// <summary> Адрес покупателя </summary>
        [Description("адрес покупателя")]
        CustomerAddress = 1008,

        /// <summary> Адрес расчётов </summary>
        [Description("адрес расчетов")]
        LocationAddress = 1009,

        /// <summary> Размер вознаграждения банковского агента (субагента) </summary>
        [Description("размер вознаграждения банковского агента (субагента)")]
        t1010 = 1010,

        /// <summary> Дата, время ФРК формирования ФД </summary>
        [TLVTagInfo(TlvType = TLVType.UnixTime)]
        [Description("дата, время")]
        DateTime = 1012,

        /// <summary> Заводской номер ККТ </summary>
        [Description("заводской номер ККТ")]        
        EcrId = 1013,

        /// <summary> ИНН оператора по переводу денежных средств </summary>
        [Description("ИНН оператора по переводу денежных средств")]
        BankAgent_OperatorTaxId = 1016,

        /// <summary> ИНН ОФД </summary>
        [Description("ИНН ОФД")]        
        OfdTaxId = 1017,

        /// <summary> ИНН пользователя </summary>
        [Description("ИНН пользователя")]
        OwnerTaxId = 1018,

        /// <summary> Информационное сообщение </summary>
        [Description("информационное cообщение (ФФД1)")]
        t1019 = 1019,

        /// <summary> ИТОГ (в кассовом чеке) </summary>
        [TLVTagInfo(TlvType = TLVType.VLN)]
        [Description("ИТОГ")]
        Total = 1020,

        /// <summary>
        /// Кассир (бухгалтер)
        /// </summary>
        [Description("кассир")]
        Operator = 1021,

        /// <summary> Код ответа ОФД </summary>
        [Description("код ответа ОФД")]
        OfdAnswerCode = 1022,

        /// <summary> Количество предмета расчёта </summary>
        [TLVTagInfo(TlvType = TLVType.FVLN)]
        [Description("количество предмета расчета")]
        Item_Quantity = 1023,

        /// <summary> Наименование оператора по переводу денежных средств </summary>
        [Description("наименование оператора по переводу денежных средств")]
        BankAgent_OperatorName = 1026,

        /// <summary> Наименование предмета расчёта </summary>
        [Description("наименование предмета расчета")]        
        Item_Name = 1030,

        /// <summary> Сумма по чеку (БСО) наличными </summary>
        [TLVTagInfo(TlvType = TLVType.VLN)]
        [Description("сумма по чеку наличными")]        
        TotalCash = 1031,

        /// <summary> Наценка (ставка) </summary>
        [TLVTagInfo(TlvType = TLVType.FVLN)]
        [Description("наценка (ставка)")]
        Surcharge_Rate = 1034,

        /// <summary> Наценка (сумма) </summary>
        [TLVTagInfo(TlvType = TLVType.VLN)]
        [Description("наценка (сумма)")]
        Surcharge_Amount = 1035,

        /// <summary> Номер автомата </summary>
        [Description("номер автомата")]
        AutomatId = 1036,

        /// <summary> Регистрационный номер ККТ </summary>
        [Description("регистрационный номер ККТ")]
        RegId = 1037,

        /// <summary> Номер смены </summary>
        [TLVTagInfo(TlvType = TLVType.Int16LE)]
        [Description("номер смены")]
        ShiftNumber = 1038,

        /// <summary> Порядковый номер фискального документа (ФД)->> 1040 </summary>
        [TLVTagInfo(TlvType = TLVType.Int32LE)]
        [Description("номер ФД")]        
        FiscalNumber = 1040,

        /// <summary> Номер ФН </summary>
        [Description("номер ФН")]
        FsId = 1041,

        /// <summary> Номер чека за смену </summary>
        [TLVTagInfo(TlvType = TLVType.Int16LE)]
        [Description("номер чека за смену")]
        DocNumber = 1042,

        /// <summary> Стоимость предмета расчёта с учётом скидок и наценок </summary>
        [TLVTagInfo(TlvType = TLVType.VLN)]
        [Description("стоимость предмета расчета с учетом скидок и наценок")]
        Item_Cost = 1043,

        /// <summary> Операция платёжного агента </summary>
        [Description("операция платежного агента")]
        AgentOperation = 1044,

        /// <summary> Наименование ОФД </summary>
        [Description("Наименование ОФД")]
        OfdName = 1046,

        /// <summary> Наименование пользователя </summary>
        [Description("наименование пользователя")]
        OwnerName = 1048,

        /// <summary> Признак исчерпания ресурса ФН </summary>
        [TLVTagInfo(TlvType = TLVType.Byte, ClrType = typeof(bool))]
        [Description("признак исчерпания ресурса ФН")]        
        AlertFsDrain = 1050,

        /// <summary> Признак необходимости срочной замены ФН </summary>
        [TLVTagInfo(TlvType = TLVType.Byte, ClrType = typeof(bool))]
        [Description("признак необходимости срочной замены ФН")]        
        AlerFsReplace = 1051,

        /// <summary> Признак заполнения памяти ФН на 90% </summary>
        [TLVTagInfo(TlvType = TLVType.Byte, ClrType = typeof(bool))]
        [Description("признак заполнения памяти ФН")]        
        AlertFsNearFull = 1052,

        /// <summary> Признак превышения времени ожидания ответа ОФД</summary>
        [TLVTagInfo(TlvType = TLVType.Byte, ClrType = typeof(bool))]
        [Description("признак превышения времени ожидания ответа ОФД")]
        AlertOfdAck = 1053,

        /// <summary> Признак расчета </summary>
        [TLVTagInfo(TlvType = TLVType.Byte, ClrType = typeof(Draveren.Model.ReceiptKind))]
        [Description("признак расчета [операция документа чек(БСО)]")]        
        Operation = 1054,

        /// <summary> Применяемая система налогообложения </summary>
        [TLVTagInfo(TlvType = TLVType.Byte, ClrType = typeof(Fs.Native.TaxationType))]
        [Description("применяемая система налогообложения")]        
        Taxation = 1055,

        /// <summary> Признак шифрования </summary>
        [TLVTagInfo(TlvType = TLVType.Byte, ClrType = typeof(bool))]
        [Description("признак шифрования")]
        RegModeCrypto = 1056,

        /// <summary> Признак платёжного агента </summary>
        [TLVTagInfo(TlvType = TLVType.Byte, ClrType = typeof(Draveren.Model.AgentType))]
        [Description("признак платежного агента")]        
        Agent_Kind = 1057,

        /// <summary> Признак платёжного агента </summary>
        [TLVTagInfo(TlvType = TLVType.Byte, ClrType = typeof(Draveren.Model.AgentType))]
        [Description("признак платежного агента")]
        Transfer_Kind = 1057,

        /// <summary> Предмет расчёта </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("предмет расчета")]
        Entries = 1059,

        /// <summary> Предмет расчёта </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("предмет расчета")]
        Entries2 = 1059,

        /// <summary> Предмет расчёта </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("предмет расчета")]
        Items = 1059,

        /// <summary> Адрес сайта ФНС </summary>
        [Description("адрес сайта ФНС")]        
        TaxAuthorityUrl = 1060,

        /// <summary> Системы налогообложения </summary>
        [TLVTagInfo(TlvType = TLVType.Byte, ClrType = typeof(Fs.Native.TaxationType))]
        [Description("системы налогообложения")]
        Taxations = 1062,

        /// <summary> Скидка (ставка) </summary>
        [TLVTagInfo(TlvType = TLVType.FVLN)]
        [Description("скидка (ставка)")]        
        Discount_Rate = 1063,

        /// <summary> Скидка (сумма) </summary>
        [TLVTagInfo(TlvType = TLVType.VLN)]
        [Description("скидка (сумма)")]
        Discount_Amount = 1064,

        /// <summary> Сообщение оператора для ККТ </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("сообщение оператора для ККТ")]
        OfdMessageEcr = 1067,

        /// <summary> Сообщение оператора для ФН </summary>
        [Description("сообщение оператора для ФН")]        
        OfdMessageFs = 1068,

        /// <summary> Сторно </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("сторно")]
        Storno = 1071,

        /// <summary> Телефон (банковского) платежного агента </summary>
        [Description("телефон (банковского) платежного агента")]
        AgentPhone = 1073,

        /// <summary> Телефон оператора по приему платежей </summary>
        [Description("телефон оператора по приему платежей")]
        SimpleAgent_AcceptorPhone = 1074,

        /// <summary> Телефон оператора перевода </summary>
        [Description("телефон оператора перевода")]
        BankAgent_OperatorPhone = 1075,

        /// <summary> Фискальный признак ККТ (ФПД) </summary>
        [TLVTagInfo(TlvType = TLVType.FDS)]
        [Description("ФПД")]
        FsSignature = 1077,

        /// <summary> Фискальный признак ОФД (ФПО) </summary>
        [TLVTagInfo(TlvType = TLVType.Byte, ClrType = typeof(byte[]))]
        [Description("ФПО")]
        OfdSignature = 1078,

        /// <summary> Цена за единицу предмета расчёта с учётом скидок и наценок </summary>
        [TLVTagInfo(TlvType = TLVType.VLN)]
        [Description("цена за единицу предмета расчета с учетом скидок и наценок")]        
        Item_Price = 1079,

        /// <summary> Сумма по чеку (БСО) безналичными </summary>
        [TLVTagInfo(TlvType = TLVType.VLN)]
        [Description("сумма по чеку безналичными")]        
        TotalNonCash = 1081,

        /// <summary> Дополнительный реквизит пользователя </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("дополнительный реквизит пользователя")]
        Infos = 1084,

        /// <summary> Наименование дополнительного реквизита пользователя </summary>
        [Description("наименование дополнительного реквизита пользователя")]        
        Info_Name = 1085,

        /// <summary> Значение дополнительного реквизита пользователя </summary>
        [Description("значение дополнительного реквизита пользователя")]        
        Info_Value = 1086,

        /// <summary> Количество непереданных ФД </summary>
        [TLVTagInfo(TlvType = TLVType.Int32LE)]
        [Description("количество непереданных ФД")]
        NoAckCounter = 1097,

        /// <summary> Дата и время первого из непереданных ФД </summary>
        [TLVTagInfo(TlvType = TLVType.UnixTime)]
        [Description("дата и время первого из непереданных ФД")]
        FirstNoAckDate = 1098,

        /// <summary> Код причины перерегистрации </summary>
        [TLVTagInfo(TlvType = TLVType.Byte, ClrType = typeof(Fs.Native.RegChangeReason))]
        [Description("код причины перерегистрации")]
        t1101 = 1101,

        /// <summary> Сумма НДС чека по ставке 20% </summary>
        [TLVTagInfo(TlvType = TLVType.VLN)]
        [Description("сумма НДС чека по ставке 20%")]
        VAT18 = 1102,

        /// <summary> Сумма НДС чека по ставке 10% </summary>
        [TLVTagInfo(TlvType = TLVType.VLN)]
        [Description("сумма НДС чека по ставке 10%")]
        VAT10 = 1103,

        /// <summary> Сумма расчета по чеку 0%</summary>
        [TLVTagInfo(TlvType = TLVType.VLN)]
        [Description("сумма расчета по чеку с НДС по ставке 0%")]
        VAT0 = 1104,

        /// <summary> Сумма расчета по чеку без НДС</summary>
        [TLVTagInfo(TlvType = TLVType.VLN)]
        [Description("сумма расчета по чеку без НДС")]
        VATNo = 1105,

        /// <summary> Сумма НДС чека по ставке 20/120 </summary>
        [Description("сумма НДС чека по расчетной ставке 20/120%")]
        [TLVTagInfo(TlvType = TLVType.VLN)]
        VAT18Included = 1106,

        /// <summary> Сумма НДС чека по ставке 10/110 </summary>
        [Description("сумма НДС чека по расчетной ставке 10/110%")]
        [TLVTagInfo(TlvType = TLVType.VLN)]
        VAT10Included = 1107,

        /// <summary> ККТ только для расчетов в Интернет </summary>
        [Description("признак ККТ для расчетов только в Интернет")]
        [TLVTagInfo(TlvType = TLVType.Byte, ClrType = typeof(bool))]
        RegModeInternet = 1108,

        /// <summary> Признак расчетов за услуги </summary>
        [Description("признак расчетов за услуги")]
        [TLVTagInfo(TlvType = TLVType.Byte, ClrType = typeof(bool))]
        RegModeService = 1109,

        /// <summary> Расчеты в ТСП БСО </summary>
        [Description("признак АС БСО")]
        [TLVTagInfo(TlvType = TLVType.Byte, ClrType = typeof(bool))]
        RegModeForm = 1110,

        /// <summary> Общее количество ФД за смену </summary>
        [TLVTagInfo(TlvType = TLVType.Int16LE)]
        [Description("общее количество ФД за смену")]
        t1111 = 1111,

        /// <summary> Скидка/Наценка </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("скидка/наценка")]
        Adjustments = 1112,

        /// <summary> Наименование скидки </summary>
        [Description("наименование скидки")]
        Discount_Name = 1113,

        /// <summary> Наименование наценки </summary>
        [Description("наименование наценки")]
        Surcharge_Name = 1114,

        /// <summary> Номер первого непереданного документа </summary>
        [TLVTagInfo(TlvType = TLVType.Int32LE)]
        [Description("номер первого непереданного документа")]
        FirstNoAckNumber = 1116,

        /// <summary> Адрес электронной почты отправителя чека </summary>
        [Description("адрес электронной почты отправителя чека")]        
        SenderAddress = 1117,

        /// <summary> Количество кассовых чеков за смену </summary>
        [TLVTagInfo(TlvType = TLVType.Int16LE)]
        [Description("количество кассовых чеков за смену")]        
        t1118 = 1118,

        /// <summary> ККТ для расчетов с проведением лотерей </summary>
        [Description("признак проведения лотереи")]        
        [TLVTagInfo(TlvType = TLVType.Byte, ClrType = typeof(bool))]
        RegModeLotery = 1126,

        /// <summary> Итоговые счётчики операций "Приход" </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("счетчики операций «приход»")]
        t1129 = 1129,

        /// <summary> Итоговые счётчики операций "Возврат прихода" </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("счетчики операций «возврат прихода»")]
        t1130 = 1130,

        /// <summary> Итоговые счётчики операций "Расход" </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("счетчики операций «расход»")]
        t1131 = 1131,

        /// <summary> Итоговые счётчики операций "Возврат расхода" </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("счетчики операций «возврат расхода»")]
        t1132 = 1132,

        /// <summary> Счётчики операций по чекам коррекции </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("счетчики операций по чекам коррекции")]
        t1133 = 1133,

        /// <summary> Количество чеков (БСО) со всеми признаками расчета </summary>
        [TLVTagInfo(TlvType = TLVType.Int32LE)]
        [Description("количество чеков (БСО) со всеми признаками расчетов")]        
        t1134 = 1134,

        /// <summary> Количество чеков по признаку расчёта </summary>
        [TLVTagInfo(TlvType = TLVType.Int32LE)]
        [Description("количество чеков по признаку расчетов")]        
        t1135 = 1135,

        /// <summary> Итоговая сумма в чеках (БСО) наличными </summary>
        [TLVTagInfo(TlvType = TLVType.VLN)]
        [Description("итоговая сумма в чеках (БСО) наличными")]        
        t1136 = 1136,

        /// <summary> Итоговая сумма в чеках (БСО) безналичными </summary>
        [TLVTagInfo(TlvType = TLVType.VLN)]
        [Description("итоговая сумма в чеках (БСО) безналичными")]        
        t1138 = 1138,

        /// <summary> Сумма НДС по ставке 20% </summary>
        [TLVTagInfo(TlvType = TLVType.VLN)]
        [Description("сумма НДС по ставке 20%")]
        t1139 = 1139,

        /// <summary> Сумма НДС по ставке 10%</summary>
        [TLVTagInfo(TlvType = TLVType.VLN)]
        [Description("сумма НДС по ставке 10%")]        
        t1140 = 1140,

        /// <summary> Сумма НДС по расчётной ставке 20/120</summary>
        [TLVTagInfo(TlvType = TLVType.VLN)]
        [Description("сумма НДС по расч. ставке 20/120")]
        t1141 = 1141,

        /// <summary> Сумма НДС по расчётной ставке 10/110</summary>
        [TLVTagInfo(TlvType = TLVType.VLN)]
        [Description("сумма НДС по расч. ставке 10/110")]        
        t1142 = 1142,
 
        /// <summary> Сумма расчётов с НДС по ставке 0%</summary>
        [TLVTagInfo(TlvType = TLVType.VLN)]
        [Description("сумма расчетов с НДС по ставке 0%")]        
        t1143 = 1143,

        /// <summary> Количество чеков коррекции </summary>
        [TLVTagInfo(TlvType = TLVType.VLN)]
        [Description("количество чеков коррекции")]
        t1144 = 1144,

        /// <summary> Итоговые счётчики коррекций операций "Приход" </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("счетчики коррекций «приход»")]        
        t1145 = 1145,

        /// <summary> Итоговые счётчики коррекций операций "Расход" </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("счетчики коррекций «расход»")]        
        t1146 = 1146,

        /// <summary> Количество самостоятельных корректировок </summary>
        [TLVTagInfo(TlvType = TLVType.Int32LE)]
        [Description("количество самостоятельных корректировок")]        
        t1148 = 1148,

        /// <summary> Количество корректировок по предписанию </summary>
        [TLVTagInfo(TlvType = TLVType.Int32LE)]
        [Description("количество корректировок по предписанию")]        
        t1149 = 1149,

        /// <summary> Сумма коррекций НДС по ставке 20%</summary>
        [TLVTagInfo(TlvType = TLVType.VLN)]
        [Description("сумма коррекций НДС по ставке 20%")]        
        t1151 = 1151,

        /// <summary> Сумма коррекций НДС по ставке 10%</summary>
        [TLVTagInfo(TlvType = TLVType.VLN)]
        [Description("сумма коррекций НДС по ставке 10%")]        
        t1152 = 1152,

        /// <summary> Сумма коррекций НДС по расчётной ставке 20/120</summary>
        [TLVTagInfo(TlvType = TLVType.VLN)]
        [Description("сумма коррекций НДС по расч. ставке 20/120")]        
        t1153 = 1153,

        /// <summary> Сумма коррекций НДС по расчётной ставке 10/110</summary>
        [TLVTagInfo(TlvType = TLVType.VLN)]
        [Description("сумма коррекций НДС по расч. ставке 10/110")]        
        t1154 = 1154,

        /// <summary> Сумма коррекций с НДС по ставке 0%</summary>
        [TLVTagInfo(TlvType = TLVType.VLN)]
        [Description("сумма коррекций с НДС по ставке 0%")]        
        t1155 = 1155,

        /// <summary> Счётчики итогов ФН </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("счетчики итогов ФН")]
        t1157 = 1157,

        /// <summary> Счётчики итогов непереданных ФД </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("счетчики итогов непереданных ФД")]        
        t1158 = 1158,

        /// <summary> Код товара</summary>
        [TLVTagInfo(TlvType = TLVType.Byte, ClrType = typeof(string))]
        [Description("код товара")]
        Item_Code = 1162,

        /// <summary>
        /// Телефон поставщика
        /// </summary>
        [Description("телефон поставщика")]
        Supplier_Phone = 1171,

       /// <summary> Тип коррекции </summary>
        [TLVTagInfo(TlvType = TLVType.Byte, ClrType = typeof(Model.CorrectionKind))]
        [Description("Тип коррекции")]
        CorrectionCause_Kind = 1173,

        /// <summary> Тип коррекции </summary>
        [TLVTagInfo(TlvType = TLVType.Byte, ClrType = typeof(Model.CorrectionKind))]
        [Description("Тип коррекции")]
        CauseKind = 1173,

        /// <summary> Основание для коррекции </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("Основание для коррекции")]
        CorrectionCause = 1174,

        /// <summary> Описание коррекции </summary>
        [Description("Описание коррекции")]        
        CorrectionCause_Name = 1177,

        /// <summary> Дата корректируемого рассчёта </summary>
        [TLVTagInfo(TlvType = TLVType.UnixTime)]
        [Description("Дата корректируемого рассчёта")]
        CorrectionCause_DT = 1178,

        /// <summary> Номер предписания налогового органа </summary>
        [Description("Номер предписания налогвого органа (для коррекции)")]        
        CorrectionCause_Number = 1179,

        /// <summary> Сумма расчетов без НДС </summary>
        [TLVTagInfo(TlvType = TLVType.VLN)]
        [Description("сумма расчетов без НДС")]
        t1183 = 1183,

        /// <summary> Сумма коррекций без НДС </summary>
        [TLVTagInfo(TlvType = TLVType.VLN)]
        [Description("сумма коррекций без НДС")]
        t1184 = 1184,

        /// <summary> Место расчетов </summary>
        [Description("место расчетов")]
        Location = 1187,

		/// <summary> Версия ККТ </summary>
		[Description("версия ККТ")]
		t1188 = 1188,

		/// <summary> Версия ФФД ККТ </summary>
		[Description("версия ФФД ККТ")]
        [TLVTagInfo(TlvType = TLVType.Byte)]
		t1189 = 1189,

		/// <summary> Версия ФФД ФН </summary>
		[Description("версия ФФД ФН")]
		[TLVTagInfo(TlvType = TLVType.Byte)]
		t1190 = 1190,

		/// <summary>
		/// Дополнительный реквизит предмета расчёта
		/// </summary>
		[Description("дополнительный реквизит предмета расчета")]
		Item_Requisite = 1191,

		/// <summary>
		/// Дополнительный реквизит чека (БСО)
		/// </summary>
		[Description("дополнительный реквизит чека (БСО)")]
		ReceiptRequisite = 1192,

        /// <summary>
        /// Признак проведения азартных игр
        /// </summary>
        [Description("признак проведения азартных игр")]
        [TLVTagInfo(TlvType = TLVType.Byte, ClrType = typeof(bool))]
        RegModeGambling = 1193,

        /// <summary>
        /// Счётчики итогов смены
        /// </summary>
        [Description("счетчики итогов смены")]
        [TLVTagInfo(TlvType = TLVType.STLV)]
        t1194 = 1194,

        /// <summary> Единица измерения предмета расчета </summary>
        [Description("единица измерения предмета расчета")]
        Item_Measure = 1197,

        /// <summary> Размер НДС за еденицу предмета расчета </summary>
        [Description("размер НДС за единицу предмета расчета")]
        [TLVTagInfo(TlvType = TLVType.VLN)]
        Item_VatAmountUnit = 1198,

        /// <summary> Ставка НДС </summary>
        [Description("ставка НДС ")]
        [TLVTagInfo(TlvType = TLVType.Byte, ClrType = typeof(Draveren.Model.VatCode))]
        Item_VatRate = 1199,

        /// <summary> Сумма НДС за предмет расчета </summary>
        [Description("сумма НДС за предмет расчета")]
        [TLVTagInfo(TlvType = TLVType.VLN)]
        Item_VatAmount = 1200,

        /// <summary> Общая итоговая сумма в чеках (БСО) </summary>
        [TLVTagInfo(TlvType = TLVType.VLN)]
        [Description("общая итоговая сумма в чеках (БСО)")]
        t1201 = 1201,

		/// <summary> ИНН кассира </summary>
		[Description("ИНН кассира")]
		OperatorTaxId = 1203,

        /// <summary>
        /// Коды причин изменения сведений о ККТ
        /// </summary>
        [Description("коды причин изменения сведений о ККТ")]
        [TLVTagInfo(TlvType = TLVType.Int32LE, ClrType = typeof(Fs.Native.RegChangeReasonEx))]
        t1205 = 1205,

        /// <summary> Сообщение оператора </summary>
        [Description("сообщение оператора")]
        [TLVTagInfo(TlvType = TLVType.Byte, ClrType = typeof(Draveren.Model.AckCode))]
        t1206 = 1206,

        /// <summary> ККТ для торговли подакцизными товарами</summary>
        [Description("признак торговли подакцизными товарами")]
        [TLVTagInfo(TlvType = TLVType.Byte, ClrType = typeof(bool))]
        RegModeExcise = 1207,
        
        /// <summary> Адрес сайта для получения чека </summary>
		[Description("сайт для получения чека")]
		t1208 = 1208,

		/// <summary> Версия ФФД </summary>
		[Description("версия ФФД")]
        [TLVTagInfo(TlvType = TLVType.Byte)]
		t1209 = 1209,

		/// <summary> Признак предмета расчёта </summary>
		[Description("признак предмета расчета")]
		[TLVTagInfo(TlvType = TLVType.Byte, ClrType = typeof(Draveren.Model.ItemFlags))]
		Item_Flags = 1212,

		/// <summary> Ресурс ключей ФП</summary>
		[Description("ресурс ключей ФП")]
		[TLVTagInfo(TlvType = TLVType.Int16LE)]
		t1213 = 1213,

		/// <summary> Признак способа расчёта </summary>
		[Description("признак способа расчета")]
		[TLVTagInfo(TlvType = TLVType.Byte, ClrType = typeof(Draveren.Model.ItemPaymentKind))]
		Item_PaymentKind = 1214,

		/// <summary> Сумма по чеку (БСО) предоплатой (зачётом аванса) </summary>
		[Description("сумма по чеку (БСО) предоплатой (зачетом аванса)")]
		[TLVTagInfo(TlvType = TLVType.VLN)]
		TotalAdvance = 1215,

		/// <summary> Сумма по чеку (БСО) постоплатой (в кредит) </summary>
		[Description("сумма по чеку (БСО) постоплатой (в кредит)")]
		[TLVTagInfo(TlvType = TLVType.VLN)]
		TotalCredit = 1216,

		/// <summary> Сумма по чеку (БСО) встречным предоставлением </summary>
		[Description("сумма по чеку (БСО) встречным предоставлением")]
		[TLVTagInfo(TlvType = TLVType.VLN)]
		TotalBarter = 1217,

		/// <summary> Итоговая сумма в чеках (БСО) предоплатами (авансами) </summary>
		[Description("итоговая сумма в чеках (БСО) предоплатами (авансами)")]
		[TLVTagInfo(TlvType = TLVType.VLN)]
		t1218 = 1218,

		/// <summary> Итоговая сумма в чеках (БСО) постоплатами (кредитами) </summary>
		[Description("итоговая сумма в чеках (БСО) постоплатами (кредитами)")]
		[TLVTagInfo(TlvType = TLVType.VLN)]
		t1219 = 1219,

		/// <summary> Итоговая сумма в чеках (БСО) встречными предоставлениями </summary>
		[Description("итоговая сумма в чеках (БСО) встречными предоставлениями")]
		[TLVTagInfo(TlvType = TLVType.VLN)]
		t1220 = 1220,

        /// <summary> Признак автомата </summary>
        [Description("признак установки принтера в автомате")]
        [TLVTagInfo(TlvType = TLVType.Byte, ClrType = typeof(bool))]
        AutomatRemotePrinter = 1221,

        /// <summary> Признак агента по предмету расчёта за единицу предмета расчёта </summary>
        [Description("признак агента по предмету расчета")]
        [TLVTagInfo(TlvType = TLVType.Byte, ClrType = typeof(Model.AgentType))]
        Item_Transfer_Kind= 1222,

        /// <summary> Данные агента по предмету расчёта </summary>
        [TLVTagInfo(TlvType = TLVType.STLV, ClrType = typeof(Model.Agent))]
        [Description("данные агента по предмету расчета")]
        Item_Transfer_SimpleAgent = 1223,

        /// <summary> Данные агента по предмету расчёта </summary>
        [TLVTagInfo(TlvType = TLVType.STLV, ClrType = typeof(Model.BankAgent))]
        [Description("данные агента по предмету расчета")]
        Item_Transfer_BankAgent = 1223,

        /// <summary> Данные поставщика предмета расчёта </summary>
        [TLVTagInfo(TlvType = TLVType.STLV, ClrType = typeof(Model.Supplier))]
        [Description("данные поставщика предмета расчета")]
        Item_Transfer_Supplier = 1224,

        /// <summary> Наименование поставщика предмета расчёта </summary>
		[Description("наименование поставщика предмета расчета")]
		[TLVTagInfo(TlvType = TLVType.ASCII)]
		Supplier_Name = 1225,

		/// <summary> ИНН поставщика предмета расчёта </summary>
		[Description("ИНН поставщика предмета расчета")]
		[TLVTagInfo(TlvType = TLVType.ASCII)]
		SupplierTaxId = 1226,

        /// <summary> Наименование получателя предмета расчёта </summary>
		[Description("наименование получателя предмета расчета")]
		[TLVTagInfo(TlvType = TLVType.ASCII)]
		Recipient_Name = 1227,

		/// <summary> ИНН получателя предмета расчёта </summary>
		[Description("ИНН получателя предмета расчета")]
		[TLVTagInfo(TlvType = TLVType.ASCII)]
		Recipient_TaxId = 1228,

		/// <summary> Сумма акциза, включенная в стоимость предмета расчёта </summary>
		[Description("Сумма акциза, включенная в стоимость предмета расчета")]
		[TLVTagInfo(TlvType = TLVType.VLN)]
		Item_ExciseAmount = 1229,

		/// <summary> Код страны происхождения предмета расчёта </summary>
		[Description("Код страны происхождения предмета расчета")]
		[TLVTagInfo(TlvType = TLVType.ASCII)]
		Item_OriginalOf = 1230,

		/// <summary> Номер таможенной декларации предмета расчёта </summary>
		[Description("Номер таможенной декларации предмета расчета")]
		[TLVTagInfo(TlvType = TLVType.ASCII)]
		Item_CustomsId = 1231,

        /// <summary> Счётчики по признаку «возврат прихода» </summary>
        [TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("счетчики по признаку «возврат прихода» ")]
        r1232 = 1232,

		/// <summary> Счётчики по признаку «возврат расхода» </summary>
		[TLVTagInfo(TlvType = TLVType.STLV)]
        [Description("счетчики по признаку «возврат расхода» ")]
        r1233 = 1233,
		#endregion
	}
}
