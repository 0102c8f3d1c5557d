namespace CYMENIA.Core.Message
{
    public class ShowRecordTabEvent
    {
        /// <summary>
        /// The index is not range-checked here; receivers must validate it.
        /// </summary>
        public ShowRecordTabEvent(int carouselIndex)
        {
            CarouselIndex = carouselIndex;
        }

        public int CarouselIndex { get; set; }
    }
}
