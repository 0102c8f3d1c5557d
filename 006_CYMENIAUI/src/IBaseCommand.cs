/*
 * Extends ICommand with ChangeCanExecute, for re-checking whether it can run.
 */
using System.Windows.Input;

namespace CYMENIA.UI
{
	public interface IBaseCommand : ICommand
	{
		void ChangeCanExecute();
	}
}
