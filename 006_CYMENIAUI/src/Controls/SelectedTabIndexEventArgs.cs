/*
 * Event data that carries the index of a newly selected tab.
 */
using System;

namespace CYMENIA.UI.Controls
{
    public class SelectedTabIndexEventArgs : EventArgs
    {
        public int SelectedTabIndex { get; set; }
    }
}
