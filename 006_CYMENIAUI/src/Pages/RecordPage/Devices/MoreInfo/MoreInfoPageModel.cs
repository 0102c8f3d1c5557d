/*
 * Wraps a device for its detail page and lets callers await the page being closed. OkCommand pops
 * the modal and then completes the Completed task.
 */
using System;
using System.Threading.Tasks;
using CYMENIA.Data;
using CYMENIA.IO.Devices;
using CYMENIA.UI.Controls;
using CYMENIA.UI.ViewModels;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    public class MoreInfoPageModel : PageViewModel<IDevice>
    {
        private readonly TaskCompletionSource<bool> _tcs;

        public MoreInfoPageModel(IDevice device) : base(device)
        {
            // Completed is created once and can finish only once.
            _tcs = new TaskCompletionSource<bool>();

            OkCommand = new AsyncCommand(OnOkAsync);
        }

        public IBaseCommand OkCommand { get; }

        public Task Completed => _tcs.Task;

        private async Task OnOkAsync()
        {
            await NavigationUtil.PopModalAsync(Navigation);
            // TrySetResult keeps a second OK press from throwing on the already completed source.
            _tcs.TrySetResult(true);
        }
    }
}
