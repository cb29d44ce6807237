/*
 * Tender codes 0, 1, 5, 6 and 7, the same values as CmdExecutor.TenderCode without its Max.
 */
namespace Draveren.Model
{
    public enum TenderCode
    {
        Cash = 0,
        NonCash1 = 1,
        PrePaid = 5,
        PostPaid = 6,
        Other = 7,
    }
}
