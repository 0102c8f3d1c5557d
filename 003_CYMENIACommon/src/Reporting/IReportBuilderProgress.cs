/*
 * A progress sink for report building that receives current-of-total counts and exposes a
 * Cancelled flag.
 */
namespace CYMENIA.Common.Reporting
{
    public interface IReportBuilderProgress
    {
        bool Cancelled { get; }
        void OnProgress(int current, int total);
    }
}
