/*
 * A Xamarin.Forms Command that also implements IBaseCommand; the explicit ChangeCanExecute
 * forwards to the base, so code holding only the interface can raise CanExecuteChanged.
 */
using System;
using Xamarin.Forms;

namespace CYMENIA.UI
{
    public class BaseCommand : Command, IBaseCommand
    {
        public BaseCommand(Action execute)
            : base(execute) { }

        public BaseCommand(Action<object> execute, Func<object, bool> canExecute)
            : base(execute, canExecute) { }

        public BaseCommand(Action execute, Func<bool> canExecute)
            : base(execute, canExecute) { }

        void IBaseCommand.ChangeCanExecute()
        {
            base.ChangeCanExecute();
        }
    }
}
