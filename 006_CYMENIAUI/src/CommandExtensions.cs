/*
 * Runs a command only when it exists and its CanExecute accepts the parameter; a null command is
 * silently skipped.
 */
using System.Windows.Input;
using CYMENIA.Common.Diagnostics;

namespace CYMENIA.UI
{
    public static class CommandExtensions
    {
        public static void TryExecute(this ICommand command, object parameter = null)
        {
            if(command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }
}
