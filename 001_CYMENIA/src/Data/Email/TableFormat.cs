/*
 * Table file formats for exported data; CSV is the zero default.
 */
namespace CYMENIA.Data.Email
{
    public enum TableFormat
    {
        CSV,
        XLSX
        
    }
}
