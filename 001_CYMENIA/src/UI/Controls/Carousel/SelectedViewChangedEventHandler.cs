/*
 * Declares the handler signature for events that report a newly selected carousel view.
 */
namespace CYMENIA.UI.Controls.Carousel
{
    public delegate void SelectedViewChangedEventHandler(object sender, CarouselLayoutView selectedView);
}
