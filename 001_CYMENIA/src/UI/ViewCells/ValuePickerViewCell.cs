/*
 * Declares the callback that receives a value chosen in a picker cell, typed only as object.
 */
namespace CYMENIA.UI.ViewCells
{
    public delegate void ValuePickerItemSetFunc(object value);
}
