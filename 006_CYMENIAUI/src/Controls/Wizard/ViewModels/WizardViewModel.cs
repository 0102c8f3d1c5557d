/*
 * Drives a sequence of WizardItemViewModel steps, moving forward or back one step at a time. Each
 * step can veto being hidden or shown, and CompletionTask reports the outcome. Every move goes
 * through ChangeItemAsync under the busy flag, so an overlapping move is rejected rather than
 * queued. Running past the last step completes the task with true, while going back from the first
 * step or cancelling cancels it. The three commands wrap these methods and refresh can-execute
 * state and CanGoBack around each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.UI.ViewModels;

namespace CYMENIA.UI.Controls.Wizard.ViewModels
{
    public class WizardViewModel : ViewModel
    {
        private int _currentItemIndex;
        private List<WizardItemViewModel> _items;
        private WizardItemViewModel _currentItem;
        /// <summary>
        /// Completed at most once; later TrySet calls are ignored, so the first finish or cancel
        /// wins.
        /// </summary>
        private readonly TaskCompletionSource<bool> _completion = new TaskCompletionSource<bool>();

        public WizardViewModel(params WizardItemViewModel[] items)
        {
            _items = new List<WizardItemViewModel>(items);
            _currentItem = null;
            // -1 means no step has been shown yet; the first forward move lands on index 0.
            _currentItemIndex = -1;
            NextCommand = new AsyncCommand(OnNextCommandAsync);
            BackCommand = new AsyncCommand(OnBackCommandAsync);
            CancelCommand = new AsyncCommand(OnCancelCommandAsync);
        }

        public IBaseCommand NextCommand { get; }
        public IBaseCommand BackCommand { get; }
        public IBaseCommand CancelCommand { get; }

        public List<WizardItemViewModel> Items
        {
            get => _items;
            private set => SetProperty(ref _items, value);
        }

        public WizardItemViewModel CurrentItem 
        { 
            get => _currentItem;
            private set => SetProperty(ref _currentItem, value);
        }

        /// <summary>
        /// False on the first step and when there is only one step.
        /// </summary>
        public bool CanGoBack => _currentItemIndex > 0 && Items.Count > 1;

        public Task<bool> CompletionTask => _completion.Task;


        public async Task<bool> NextItemAsync()
        {
            return await ChangeItemAsync(1);
        }

        public async Task<bool> PreviousItemAsync()
        {
            if (CanGoBack)
            {
                return await ChangeItemAsync(-1);
            }

            return await CancelItemAsync();
        }

        public async Task<bool> CancelItemAsync()
        {
            // Awaiting CompletionTask after this throws a cancellation exception instead of
            // returning a value.
            _completion.TrySetCanceled();

            return await Task.FromResult(true);
        }


        /// <summary>
        /// Returns false when nothing moves: a zero direction, a disposed wizard, a move already in
        /// progress, or a current step that refuses to hide. Otherwise it returns true, including
        /// when the move ends the wizard.
        /// </summary>
        public async Task<bool> ChangeItemAsync(int direction= 1)
        {
            WizardItemViewModel next = null;
            WizardItemViewModel current = CurrentItem;

            if(direction == 0)
            {
                return false;
            }

            if (IsDisposed)
            {
                return false;
            }

            if (IsBusy)
            {
                return false;
            }

            using (BeginBusy())
            {
                if (current != null)
                {
                    // The current step can veto leaving; the index and the shown step then stay
                    // unchanged.
                    if (!await current.PrepareToHideAsync(direction < 0))
                    {
                        return false;
                    }
                }

                int newIndex = _currentItemIndex;
                do
                {
                    next = null;

                    // From the start index of -1 the first step is index 0: forward gives max(0,
                    // 0) = 0 and backward gives max(0, -2) = 0.
                    newIndex = newIndex < 0 ? Math.Max(0, newIndex + direction) : newIndex + direction;

                    if (newIndex <0 || newIndex >= Items.Count)
                    {
                        break;
                    }

                    next = Items[newIndex];
                    // Null entries and steps whose PrepareToShowAsync returns false are skipped,
                    // and the search goes on in the same direction. For example, with steps A, B,
                    // C and A shown, a declining B means C is shown.
                    if (next != null)
                    {
                        if (!await next.PrepareToShowAsync(this))
                        {
                            next = null;
                        }
                    }
                }
                while (next == null);


                if (next != null)
                {
                    // The index and CurrentItem change before the old step is hidden and the new
                    // one shown.
                    _currentItemIndex = newIndex;
                    CurrentItem = next;

                    if (current != null)
                    {
                        await current.HideAsyc();
                    }
                    await next.ShowAsync();
                }
                else if (direction < 0)
                {
                    // Ran past the first item: going back from the first item cancels, as
                    // PreviousItemAsync does when it can't go back.
                    _completion.TrySetCanceled();
                }
                else
                {
                    // Running past the last step hides the final step and completes the wizard
                    // with true, while that step stays as CurrentItem.
                    if (current != null)
                    {
                        await current.HideAsyc();
                    }
                    _completion.TrySetResult(true);
                }

                RaisePropertyChanged(nameof(CanGoBack));

                return true;
            }
        }


        private async Task<bool> OnNextCommandAsync(object parameter)
        {
            if (IsDisposed)
            {
                return false;
            }

            // Commands are invalidated before and after the move so bound controls re-query their
            // state while busy and after it ends.
            InvalidateCommands();

            var result = await NextItemAsync();

            InvalidateCommands();
            return result;
        }


        private async Task<bool> OnBackCommandAsync(object parameter)
        {
            if (IsDisposed)
            {
                return false;
            }

            InvalidateCommands();

            var result = await PreviousItemAsync();

            InvalidateCommands();

            return result;
        }


        private async Task<bool> OnCancelCommandAsync(object parameter)
        {
            if (IsDisposed)
            {
                return false;
            }

            InvalidateCommands();

            var result = await CancelItemAsync();

            InvalidateCommands();

            return result;
        }


        private void InvalidateCommands()
        {
            NextCommand.ChangeCanExecute();
            BackCommand.ChangeCanExecute();
            CancelCommand.ChangeCanExecute();
            RaisePropertyChanged(nameof(CanGoBack));
        }


        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);
            // Each step is disposed with the wizard, then the list is emptied and the position
            // reset to before the first step.
            foreach (var item in Items)
            {
                item?.Dispose();
            }
            Items.Clear();
            CurrentItem = null;
            _currentItemIndex = -1;
        }
    }
}
