// Stand-in for Xamarin.CommunityToolkit.ObjectModel AsyncCommand/IAsyncCommand/CommandFactory: a command that awaits its work.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.CommunityToolkit.ObjectModel
{
    public interface IAsyncCommand : ICommand
    {
        bool IsExecuting { get; }

        Task ExecuteAsync();

        void RaiseCanExecuteChanged();
    }

    public class AsyncCommand : IAsyncCommand
    {
        readonly Func<Task> _execute;
        readonly Func<object, bool> _canExecute;
        int _executions;

        public AsyncCommand(Func<Task> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute ?? (_ => true);
        }

        public event EventHandler CanExecuteChanged;

        public bool IsExecuting => _executions > 0;

        // Like the toolkit's default, a running execution does not block another.
        public bool CanExecute(object parameter) => _canExecute(parameter);

        public async Task ExecuteAsync()
        {
            _executions++;
            try
            {
                await _execute();
            }
            finally
            {
                _executions--;
            }
        }

        // Exceptions from the work surface on the caller's synchronization context, as an async event handler's would.
        async void ICommand.Execute(object parameter) => await ExecuteAsync();

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public static class CommandFactory
    {
        public static IAsyncCommand Create(Func<Task> execute, Func<object, bool> canExecute = null)
            => new AsyncCommand(execute, canExecute);
    }
}
