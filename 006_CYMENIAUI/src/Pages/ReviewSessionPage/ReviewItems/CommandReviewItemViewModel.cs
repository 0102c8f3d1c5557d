/*
 * Backs a review row with a label and a font icon whose command runs a synchronous action; loading
 * has nothing to fetch.
 */
using System;
using System.Threading.Tasks;
using Humanizer;
using CYMENIA.Common.Data;
using CYMENIA.Data;
using CYMENIA.Threading;
using CYMENIA.Util;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems
{
    public class CommandReviewItemViewModel : ReviewItemViewModel
    {
        public CommandReviewItemViewModel(Session session, string label, string iconGlyph, Action action)
            : base(session)
        {
            Label = label;
            // Without a glyph a fallback glyph is used, and the color is read from the current
            // theme once at construction, so a later theme change does not recolor this icon.
            Icon = new FontImageSource
            {
                FontFamily = "FA-S",
                Glyph = iconGlyph ?? "\uf15b",
                Color = VO2Application.Current.Theme.ButtonTextColor
            };

            Command = new BaseCommand(action);
        }

        public string Label { get; }

        public FontImageSource Icon { get; }

        public IBaseCommand Command { get; }

        protected override async Task OnLoadAsync()
        {
            await NoOp.Task();
        }
    }
}
