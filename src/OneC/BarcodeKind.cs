namespace Draveren.OneC
{
    /// <summary>
    /// Вид штрихкода пакета 1С (имена совпадают с Draveren.Ecr.CodeSymbology)
    /// </summary>
    public enum BarcodeKind
    {
        EAN13 = 0,
        EAN8 = 1,
        UPCA = 2,
        UPCE = 3,
        Code39 = 4,
        Code128 = 5,
        QR = 6,
    }
}
