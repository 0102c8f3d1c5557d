namespace CYMENIA.PDF
{
    /// <summary>
    /// Pen's functionalities.
    /// It is basically a context for drawing lines and defining its width.
    /// </summary>
    public class PdfPen
    {
        /// <summary>
        /// When creating a new pen, sets its color.
        /// </summary>
        /// <param name="color">The PDF pen color.</param>
        public PdfPen(PdfColor color, double thickness = 1)
        {
            Color = color;
            // Thickness defaults to one unit; zero or negative values are not rejected here.
            Thickness = thickness;
        }

        #region Attributes

        /// <summary>
        /// PDF pen color in which this pen will draw.
        /// </summary>
        public PdfColor Color { get; set; }

        /// <summary>
        /// Thickness of the pen.
        /// </summary>
        public double Thickness { get; set; }

        #endregion

        #region Auxiliar methods

        public override int GetHashCode()
        {
            // Multiplying by the prime 397 before XOR keeps pens that swap equal colour and
            // thickness hashes from colliding as often.
            return Color.GetHashCode() * 397 ^ Thickness.GetHashCode();
        }

        #endregion
    }
}
