/*
 * Pairs one session command with a bindable label and visibility for a button. The command's
 * CanExecuteChanged becomes a change notification for IsEnabled. ChangeCanExecute asks the command
 * to re-evaluate, which raises CanExecuteChanged so bindings re-read IsEnabled.
 */
using CYMENIA.BaseTypes;

namespace CYMENIA.UI.Pages.RecordPage
{
    public class SessionCommandViewModel : BaseObservableObject
    {
        private string _label;
        private bool _visible;

        public SessionCommandViewModel(string label, IBaseCommand command)
        {
            Label = label;
            Command = command;
            IsVisible = true;

            Command.CanExecuteChanged += Command_CanExecuteChanged;
        }

        public IBaseCommand Command { get; }

        /// <summary>
        /// Recomputed on every read with a null parameter.
        /// </summary>
        public bool IsEnabled => Command.CanExecute(null);

        public bool IsVisible
        {
            get => _visible;
            set => this.SetProperty(ref _visible, value);
        }

        public string Label
        {
            get => _label;
            set => this.SetProperty(ref _label, value);
        }

        public void ChangeCanExecute()
        {
            Command.ChangeCanExecute();
        }

        private void InvalidateEnabled()
        {
            this.RaisePropertyChanged(nameof(IsEnabled));
        }

        private void Command_CanExecuteChanged(object sender, System.EventArgs e)
        {
            InvalidateEnabled();
        }
    }
}
