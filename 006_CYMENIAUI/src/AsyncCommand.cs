/*
 * Wraps an asynchronous delegate as a command that will not start again while an earlier run is
 * still awaiting. Availability comes from a private BaseCommand that only holds the can-execute
 * predicate and the CanExecuteChanged subscribers; its execute action does nothing. ExecuteAsync
 * sets a busy flag and posts a change notification to the main thread before and after the await.
 * Execute is the fire-and-forget entry point and logs exceptions instead of throwing them.
 */
using System;
using System.Threading.Tasks;
using CYMENIA.Common.Diagnostics;
using Xamarin.Forms;

namespace CYMENIA.UI
{
    public class AsyncCommand : IBaseCommand
    {
        readonly Func<object, Task> _executeMethod;
        readonly IBaseCommand _underlyingCommand;
        bool _isExecuting;

        public AsyncCommand(Func<Task> executeMethod)
            : this(_ => executeMethod(), _ => true) { }
        public AsyncCommand(Func<Task> executeMethod, Func<object, bool> canExecuteMethod)
            : this(_ => executeMethod(), canExecuteMethod) { }
        public AsyncCommand(Func<object, Task> executeMethod)
            : this(executeMethod, _ => true) { }

        public AsyncCommand(Func<object, Task> executeMethod, Func<object, bool> canExecuteMethod)
        {
            _executeMethod = executeMethod;
            // The empty action means this inner command only stores the predicate and the
            // subscribers; the real work always runs through _executeMethod.
            _underlyingCommand = new BaseCommand(x => { }, canExecuteMethod);
            _isExecuting = false;
        }
        public async Task ExecuteAsync()
        {
            await ExecuteAsync(null);
        }

        public async Task ExecuteAsync(object parameter)
        {
            // A call made while an earlier run is still awaiting returns at once and completes
            // without running the delegate. The check uses a plain field with no locking.
            if(_isExecuting)
            {
                return;
            }

            try
            {
                _isExecuting = true;
                ChangeCanExecute();
                await _executeMethod(parameter);
            }
            finally
            {
                // This sits in finally so that a throwing delegate still clears the flag; without
                // it the command would report false from CanExecute forever.
                _isExecuting = false;
                ChangeCanExecute();
            }
        }
        public bool CanExecute(object parameter)
        {
            // Both conditions must hold, so the command is unavailable during a run even when the
            // predicate would allow it.
            return !_isExecuting && _underlyingCommand.CanExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add { _underlyingCommand.CanExecuteChanged += value; }
            remove { _underlyingCommand.CanExecuteChanged -= value; }
        }

        /// <summary>
        /// An async void method cannot pass exceptions to its caller, so they are caught and logged
        /// here.
        /// </summary>
        public async void Execute(object parameter)
        {
            try
            {
                await ExecuteAsync(parameter);
            }
            catch(Exception ex)
            {
                Log.Error("Exception while executing command", ex);
            }
        }

        public void ChangeCanExecute()
        {
            // The notification is queued on the main thread, so subscribers hear of the change
            // after this call returns, not during it.
            Device.BeginInvokeOnMainThread(() =>
            {
                _underlyingCommand.ChangeCanExecute();
            });
        }
    }
}
