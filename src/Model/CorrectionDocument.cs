namespace Draveren.Model
{
    /// <summary>
    /// Чек коррекции
    /// </summary>
    public class CorrectionDocument : FiscalDocumentWithTotal
    {
        /// <summary>
        /// Serialized into the correction document by its TLV attribute.
        /// </summary>
        [TLVAttribute]
        public CorrectionCause CorrectionCause;

        /// <summary>
        /// Defaults to Request unless the caller sets another kind.
        /// </summary>
        [TLVAttribute]
        public CorrectionKind CauseKind = CorrectionKind.Request;

        /// <summary>
        /// Формирует экземпляр чека коррекции
        /// </summary>
        /// <param name="notForm">
        /// Признак расчета по ФОРМАЛЬНЫМ или НЕ ФОРМАЛЬНЫМ критериям
        /// </param>
        public CorrectionDocument(bool notForm)
        {
            // notForm selects the receipt correction tag, otherwise the form correction tag.
            // _docTag is declared in FiscalDocumentWithTotal, and DocTag returns it.
            _docTag = notForm ? TLVTag.DocReceiptCorrection : TLVTag.DocFormCorrection;
        }

        public override TLVTag DocTag
        {
            get
            {
                return _docTag;
            }
        }
    }
}
