/*
 * Defines the minimal contract for analysis items: a read-only Name.
 */
namespace CYMENIA.Common.Analysis
{
    public interface IAnalysisItem
    {
        string Name { get; }
    }
}
