/*
 * Creates the translations provider used for reports.
 */
using CYMENIA.Common.Translation;

namespace CYMENIA.Common.Reporting
{
    public interface IReportTranslationsProviderFactory
    {
        ITranslationsProvider Create();
    }
}
