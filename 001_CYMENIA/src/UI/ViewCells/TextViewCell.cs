/*
 * Declares getter and setter callbacks through which a cell reads and writes a string.
 */
namespace CYMENIA.UI.ViewCells
{
    public delegate string TextViewCellGetFunc();
    public delegate void TextViewCellSetFunc(string value);
}
