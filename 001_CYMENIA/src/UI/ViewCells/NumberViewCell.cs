/*
 * Declares getter and setter callbacks through which a cell reads and writes a float.
 */
namespace CYMENIA.UI.ViewCells
{
    public delegate float NumberViewCellGetFunc();
    public delegate void NumberViewCellSetFunc(float value);
}
