using System;
using Xamarin.Forms;

namespace CYMENIA.UI.Controls
{
    /// <summary>
    /// Toolbar item built in code by a carousel view model; tapping it runs the given action.
    /// </summary>
    public class DynamicToolbarItem : ToolbarItem
    {
        public DynamicToolbarItem(string text, string icon, Action clicked, ToolbarItemOrder order = ToolbarItemOrder.Default, int priority = 0)
        {
            Text = text;
            IconImageSource = icon;
            Order = order;
            Priority = priority;
            Command = new Command(() => clicked?.Invoke());
        }
    }
}
