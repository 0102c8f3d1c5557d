using CYMENIA.Common.Reporting.Model;

namespace CYMENIA.Common.Reporting
{
    public interface IReportBuilder
    {
        /// <summary>
        /// Create a report
        /// </summary>
        Report Create(IReportBuilderProgress progress);
    }
}
