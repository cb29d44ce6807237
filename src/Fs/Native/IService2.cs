/*
 * Adds queries to IService for the format, remaining days and space, totals and counters.
 */
using System;

namespace Fs.Native
{
    public interface IService2 : IService
    {
        FsAnswer GetFsFormat(out FsFormat data);
        FsAnswer GetDaysRemainder(out UInt32 days);
        FsAnswer GetSpaceRemainder(out SpaceRemainder data);
        /// <summary>
        /// TotalsKind picks Shift or All scope. GetTotalsByKind narrows the result further by
        /// ReceiptKind.
        /// </summary>
        FsAnswer GetTotals(TotalsKind kind, out Totals totals);
        FsAnswer GetCounters(TotalsKind kind, out AllCounters counters);

        FsAnswer GetTotalsByKind(TotalsKind kind, Draveren.Model.ReceiptKind account, out TotalsByKind totals);
        FsAnswer GetTotalsWithoutAck(out CountAmountsByKind totals);
    }
}
