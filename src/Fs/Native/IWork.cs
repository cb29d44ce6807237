/*
 * Shift, receipt, correction and report operations, each split into a Begin call that takes a
 * DateTime and an End call that returns requisites.
 */
using System;

namespace Fs.Native
{
    public interface IWork
    {
        FsAnswer GetShiftData(out ShiftData data);

        FsAnswer BeginOpenShift(DateTime dt);
        FsAnswer EndOpenShift(out FdRequisite data);

        FsAnswer BeginCloseShift(DateTime dt);
        FsAnswer EndCloseShift(out FdRequisite data);

        FsAnswer BeginReceipt(DateTime dt);
        FsAnswer BeginCorrection(DateTime dt);
        /// <summary>
        /// BeginReceipt and BeginCorrection are both finished by this one EndReceipt.
        /// </summary>
        FsAnswer EndReceipt(ReceiptData data, out FdRequisite requisite);

        FsAnswer BeginReport(DateTime dt);
        FsAnswer EndReport(out ReportRequisite data);
    }
}
