/*
 * ICommand that callers can tell to re-evaluate whether it can execute.
 */
using System.Windows.Input;

namespace CYMENIA.UI
{
    public interface IBaseCommand : ICommand
    {
        void ChangeCanExecute();
    }
}
