/*
 * Platform hook that prints the contents of a Xamarin.Forms WebView.
 */
using Xamarin.Forms;

namespace CYMENIA.Services
{
    public interface IPrintService
    {
        void Print(WebView viewToPrint);
    }
}
