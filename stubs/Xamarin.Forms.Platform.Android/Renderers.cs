// Stand-in for Xamarin.Forms.Platform.Android: the renderer base classes (element <-> native control binding) the app's renderers derive from.
using System;
using System.ComponentModel;
using Android.Content;

namespace Xamarin.Forms.Platform.Android
{
	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement)
		{
			OldElement = oldElement;
			NewElement = newElement;
		}

		public TElement OldElement { get; }
		public TElement NewElement { get; }
	}

	public interface IVisualElementRenderer : IDisposable
	{
		VisualElement Element { get; }
		global::Android.Views.View View { get; }
		void SetElement(VisualElement element);
	}

	public abstract class VisualElementRenderer<TElement> : global::Android.Widget.FrameLayout, IVisualElementRenderer where TElement : VisualElement
	{
		protected VisualElementRenderer(Context context) : base(context) { }

		public TElement Element { get; private set; }

		VisualElement IVisualElementRenderer.Element => Element;

		public global::Android.Views.View View => this;

		public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;

		void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

		/// <summary>Binds the renderer to element: OnElementChanged, then OnElementPropertyChanged on every change.</summary>
		public void SetElement(TElement element)
		{
			var old = Element;
			if (old != null) old.PropertyChanged -= HandlePropertyChanged;
			Element = element;
			if (element != null) element.PropertyChanged += HandlePropertyChanged;
			OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
		}

		void HandlePropertyChanged(object sender, PropertyChangedEventArgs e) => OnElementPropertyChanged(sender, e);

		protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) => ElementChanged?.Invoke(this, e);

		protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

		protected override void Dispose(bool disposing)
		{
			if (disposing && Element != null) SetElement(null);
			base.Dispose(disposing);
		}
	}

	public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
		where TView : View where TNativeView : global::Android.Views.View
	{
		protected ViewRenderer(Context context) : base(context) { }

		public TNativeView Control { get; private set; }

		protected virtual TNativeView CreateNativeControl() => null;

		protected void SetNativeControl(TNativeView control)
		{
			if (Control != null) RemoveView(Control);
			Control = control;
			if (control != null) AddView(control);
		}
	}
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
	using global::Android.Widget;

	/// <summary>Shows the picker as a non-editable text field: the selected item, or the title as hint.</summary>
	public class PickerRenderer : ViewRenderer<Picker, EditText>
	{
		public PickerRenderer(Context context) : base(context) { }

		/// <summary>
		/// Nothing here handles a tap on the field, so in this stub a tap offers no choice of item,
		/// unlike the Xamarin.Forms AppCompat PickerRenderer, which opens a dialog listing the
		/// items.
		/// </summary>
		protected override EditText CreateNativeControl() => new EditText(Context) { Focusable = false };

		protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
		{
			if (e.NewElement != null)
			{
				if (Control == null) SetNativeControl(CreateNativeControl());
				UpdatePicker();
			}
			base.OnElementChanged(e);
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (e.PropertyName == Picker.TitleProperty.PropertyName) UpdatePlaceHolderText();
			else if (e.PropertyName == Picker.SelectedIndexProperty.PropertyName || e.PropertyName == Picker.ItemsSourceProperty.PropertyName) UpdatePicker();
		}

		protected virtual void UpdatePlaceHolderText()
		{
			if (Control != null) Control.Hint = Element?.Title;
		}

		void UpdatePicker()
		{
			if (Control == null || Element == null) return;
			UpdatePlaceHolderText();
			var index = Element.SelectedIndex;
			Control.Text = index >= 0 && index < Element.Items.Count ? Element.Items[index] : "";
		}
	}
}
