/*
 * Android picker renderer for CustomPicker. It shows the element's Placeholder as the native hint
 * and colours that hint with TitleColor. The placeholder is applied when an element is attached,
 * when the Placeholder property changes, and whenever the base renderer would refresh its own
 * placeholder text.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using CYMENIA.UI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.AppCompat;
using AUri = Android.Net.Uri;
using Path = System.IO.Path;

namespace CYMENIA.Android.UI.Renderers
{
    public class CustomPickerRenderer : PickerRenderer
    {
        public CustomPickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(global::Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                var element = Element as CustomPicker;
                // A plain Picker, or a renderer with no native control yet, keeps the base
                // behaviour.
                if (element != null && Control != null)
                {
                    UpdatePickerPlaceholder();

                    if (Element.SelectedIndex <= -1)
                    {
                        UpdatePickerPlaceholder();
                    }

                    // TitleColor is turned into an Android colour through its hex string.
                    Control.SetHintTextColor(global::Android.Graphics.Color.ParseColor(element.TitleColor.ToHex()));
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            var element = Element as CustomPicker;
            if (element != null && e.PropertyName.Equals(CustomPicker.PlaceholderProperty.PropertyName))
            {
                UpdatePickerPlaceholder();
            }
        }

        /// <summary>
        /// Sends the base renderer's placeholder refresh to the Placeholder property instead.
        /// </summary>
        protected override void UpdatePlaceHolderText()
        {
            UpdatePickerPlaceholder();
        }

        private void UpdatePickerPlaceholder()
        {
            var element = Element as CustomPicker;
            // A null Placeholder leaves the current hint as it is.
            if (element != null && element.Placeholder != null && Control != null)
            {
                Control.Hint = element.Placeholder;
            }
        }
    }
}
