/*
 * Detail level of an emailed report; Simple is the zero default.
 */
namespace CYMENIA.Data.Email
{
    public enum EmailReportStyle
    {
        Simple,
        Detailed
    }
}
