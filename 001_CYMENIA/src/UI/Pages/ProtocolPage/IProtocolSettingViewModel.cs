/*
 * Describes a protocol setting by group name, label and units label, with its items exposed as an
 * untyped list.
 */
using System.Collections;

namespace CYMENIA.UI.Pages.ProtocolPage
{
    public interface IProtocolSettingViewModel
    {
        string GroupName { get; }
        string Label { get; }
        string UnitsLabel { get; }
        IList Items { get; }
    }
}
