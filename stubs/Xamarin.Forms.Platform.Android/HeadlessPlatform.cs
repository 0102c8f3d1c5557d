// Stand-in for Xamarin.Forms.Platform.Android: the platform side of a loaded Application (pages enabled, appearing/disappearing as pages show).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
	/// <summary>
	/// Does what the Android platform does for the app's pages without drawing them: enables each
	/// element as it joins the tree (so alerts and pending actions go through), measures through
	/// the platform services, and sends Appearing/Disappearing as pages become visible or hidden
	/// (main page, navigation pushes and pops, tab changes, flyout, modal pages).
	/// </summary>
	sealed class HeadlessPlatform : IPlatform
	{
		readonly Application _application;
		readonly ConditionalWeakTable<Element, object> _hooked = new ConditionalWeakTable<Element, object>();
		readonly ConditionalWeakTable<Element, object> _roots = new ConditionalWeakTable<Element, object>();
		List<Page> _visible = new List<Page>();
		bool _shown;

		public HeadlessPlatform(Application application)
		{
			_application = application;
			application.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) { Attach(application.MainPage); Refresh(); } };
			application.ModalPushing += (s, e) => Attach(e.Modal);
			application.ModalPushed += (s, e) => Refresh();
			application.ModalPopped += (s, e) => Refresh();
			Attach(application.MainPage);
		}

		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
			Device.PlatformServices.GetNativeSize(view, widthConstraint, heightConstraint);

		/// <summary>The activity is visible (true) or stopped (false).</summary>
		public void SetShown(bool shown)
		{
			_shown = shown;
			Refresh();
		}

		void Attach(Element root)
		{
			if (root == null) return;
			if (root.Platform != this) root.Platform = this;
			Enable(root);
			if (!_roots.TryGetValue(root, out _))
			{
				_roots.Add(root, null);
				root.DescendantAdded += (s, e) => Enable(e.Element);
			}
		}

		void Enable(Element element)
		{
			if (element is VisualElement ve && !ve.IsPlatformEnabled) ve.IsPlatformEnabled = true;
			if (element is Page page && !_hooked.TryGetValue(page, out _))
			{
				_hooked.Add(page, null);
				page.PropertyChanged += OnPagePropertyChanged;
			}
			foreach (var child in ((IElementController)element).LogicalChildren.ToList()) Enable(child);
		}

		void OnPagePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "CurrentPage":
				case "Detail":
				case "Flyout":
				case "IsPresented":
					Refresh();
					break;
			}
		}

		void Refresh()
		{
			var now = new List<Page>();
			if (_shown)
			{
				var modal = _application.NavigationProxy?.ModalStack;
				var root = modal != null && modal.Count > 0 ? modal[modal.Count - 1] : _application.MainPage;
				Collect(root, now);
			}
			foreach (var page in _visible.Where(p => !now.Contains(p)).Reverse()) page.SendDisappearing();
			foreach (var page in now) page.SendAppearing();
			_visible = now;
		}

		static void Collect(Page page, List<Page> into)
		{
			if (page == null || into.Contains(page)) return;
			into.Add(page);
			switch (page)
			{
				case FlyoutPage flyout:
					if (flyout.IsPresented) Collect(flyout.Flyout, into);
					Collect(flyout.Detail, into);
					break;
				case IPageContainer<Page> container:
					Collect(container.CurrentPage, into);
					break;
			}
		}
	}
}
