/*
 * Wraps an async command with a label and a visibility flag so a session screen can bind a button
 * to it. Enabled state is not stored: it is re-read from the command's CanExecute, and every
 * CanExecuteChanged from the command becomes a property-change notification for IsEnabled.
 */
using System;
using System.Threading.Tasks;

using CYMENIA.BaseTypes;

using Xamarin.CommunityToolkit.ObjectModel;

namespace CYMENIA.UI.Pages.RecordPage
{
    public class SessionCommandViewModel : BaseObservableObject
    {
        private string _label;
        private bool _visible;

        public SessionCommandViewModel(
            string label,
            IAsyncCommand command)
        {
            Label = label;
            Command = command;
            IsVisible = true;

            // Subscribing first and then raising CanExecuteChanged at once sends an initial
            // IsEnabled notification, so bindings attached before construction finishes pick up
            // the command's current state. The command must be non-null here, or construction
            // throws.
            Command.CanExecuteChanged += OnCanExecuteChanged;
            Command.RaiseCanExecuteChanged();
        }

        public IAsyncCommand Command { get; }

        public bool IsExecuting => Command.IsExecuting;

        public bool IsEnabled => Command.CanExecute(null);

        public bool IsVisible { get => _visible; set => base.SetProperty(ref _visible, value); }

        public string Label { get => _label; set => base.SetProperty(ref _label, value); }

        /// <summary>
        /// Callers use this when outside state that the command's CanExecute depends on has
        /// changed; the resulting event flows back through OnCanExecuteChanged to refresh
        /// IsEnabled.
        /// </summary>
        public void ChangeCanExecute()
        {
            Command.RaiseCanExecuteChanged();
        }

        public async Task ExecuteAsync()
        {
            await Command.ExecuteAsync();
        }

        private void InvalidateEnabled()
        {
            RaisePropertyChanged("IsEnabled");
        }

        private void OnCanExecuteChanged(object sender, EventArgs e)
        {
            InvalidateEnabled();
        }
    }
}
