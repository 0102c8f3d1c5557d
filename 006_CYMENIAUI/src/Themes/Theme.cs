/*
 * Publishes a theme's values as application resources. Subclasses fill the protected setters.
 * Apply reads every public instance property declared on Theme through reflection and writes each
 * non-null value into Application.Current.Resources under the property's name; Unapply removes the
 * same keys. Because Apply overwrites keys and skips null values, a theme whose AxislineColor or
 * image source is null keeps the value an earlier theme left there, unless that theme was
 * unapplied first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace CYMENIA.UI.Themes
{
    /// <summary>
    /// A set of app colours and command images. Apply puts each of them into the application's
    /// resources under its property name (what the pages' DynamicResource references read);
    /// Unapply takes them out again.
    /// </summary>
    public abstract class Theme
    {
        /// <summary>The brand colour (as the reports and the breath-state colours use it).</summary>
        public static readonly Color VmColor = Color.FromRgb(27, 130, 201);

        /// <summary>
        /// Each property becomes a resource under the same key, e.g. PageBackgroundColor, so after
        /// a rename a reference to the old key no longer finds it.
        /// </summary>
        public Color ViewBackgroundColor { get; protected set; }
        public Color PageBackgroundColor { get; protected set; }
        public Color NavigationBarBackgroundColor { get; protected set; }
        public Color NavigationBarTextColor { get; protected set; }
        public Color CalibrationBarBackgroundColor { get; protected set; }
        public Color TabBarBackgroundColor { get; protected set; }
        public Color TabBarItemSelectedColor { get; protected set; }
        public Color TabBarItemUnselectedColor { get; protected set; }
        public Color LabelTextColor { get; protected set; }
        public Color SecondaryLabelTextColor { get; protected set; }
        public Color EntryTextColor { get; protected set; }
        public Color EntryBackgroundColor { get; protected set; }
        public Color EntryPlaceholderColor { get; protected set; }
        public Color ButtonTextColor { get; protected set; }
        public Color ButtonBackgroundColor { get; protected set; }
        public Color ImageButtonColor { get; protected set; }
        public Color RecordButtonColor { get; protected set; }
        public Color DataTileBackgroundColor { get; protected set; }
        public Color DataTileTextColor { get; protected set; }
        public Color DataTileSecondaryTextColor { get; protected set; }
        public Color IconTintColor { get; protected set; }
        public Color CommandPanelBackgroundColor { get; protected set; }
        /// <summary>Plot axis colour; null keeps the plot's default.</summary>
        public Color? AxislineColor { get; protected set; }
        public Color ListGroupHeaderColor { get; protected set; }
        public Color ListGroupHeaderTextColor { get; protected set; }
        public Color ListItemColor { get; protected set; }
        public string NextButtonImageSource { get; protected set; }
        public string PreviousButtonImageSource { get; protected set; }
        public string PauseButtonImageSource { get; protected set; }
        public string FinishButtonImageSource { get; protected set; }

        public void Apply()
        {
            // Without a running application there are no resources to change, so Apply does
            // nothing.
            var resources = Application.Current?.Resources;
            if (resources == null)
            {
                return;
            }

            foreach (var entry in GetEntries())
            {
                resources[entry.Key] = entry.Value;
            }
        }

        public void Unapply()
        {
            var resources = Application.Current?.Resources;
            if (resources == null)
            {
                return;
            }

            foreach (var entry in GetEntries())
            {
                // The key is removed even if another theme has applied it since.
                resources.Remove(entry.Key);
            }
        }

        private IEnumerable<KeyValuePair<string, object>> GetEntries()
        {
            // Using typeof(Theme) rather than GetType() means properties a subclass declares are
            // not published. The static VmColor field is not a property and is not published
            // either. Color values are never null; AxislineColor without a value and null image
            // sources are left out.
            return typeof(Theme).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Select(p => new KeyValuePair<string, object>(p.Name, p.GetValue(this)))
                .Where(x => x.Value != null);
        }
    }
}
