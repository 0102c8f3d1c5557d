// Stand-in for the Android renderers: draws the shown Xamarin.Forms pages and the open dialog as numbered text lines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Android.App;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace AndroidHost
{
	/// <summary>A ListView row (group and index as the ListView renderer reports them).</summary>
	sealed record ListRow(ListView List, int Group, int Index, Cell Cell);

	/// <summary>A CollectionView/CarouselView item.</summary>
	sealed record ItemRow(ItemsView View, object Item);

	/// <summary>A TableView row.</summary>
	sealed record TableRow(TableView Table, int Section, int Row, Cell Cell);

	/// <summary>The drawer button of a FlyoutPage.</summary>
	sealed record FlyoutToggle(FlyoutPage Page);

	/// <summary>
	/// Renders the screen: page title, tabs, toolbar items, then every visible element of the shown
	/// page, numbered in drawing order; the numbers of the last render name the targets of commands.
	/// </summary>
	sealed class TextScreen
	{
		/// <summary>
		/// At most this many rows are drawn for each list; the Android ListView and CollectionView
		/// renderers let every row be scrolled into view, so rows past this count cannot be
		/// numbered or targeted here.
		/// </summary>
		const int MaxRows = 200;
		/// <summary>
		/// Only the first this-many picker items are listed, inline on the picker's own line; on
		/// Android the picker shows nothing of its items until tapped, and then opens a dialog that
		/// lists every item.
		/// </summary>
		const int MaxPickerItems = 40;

		readonly StringBuilder _text = new StringBuilder();
		readonly List<object> _targets = new List<object>();
		readonly Dictionary<Element, object> _rowOf = new Dictionary<Element, object>();
		readonly Dictionary<ItemsView, Dictionary<object, View>> _itemViews = new Dictionary<ItemsView, Dictionary<object, View>>();

		/// <summary>The innermost TabbedPage shown, or null.</summary>
		public TabbedPage Tabs { get; private set; }

		/// <summary>The FlyoutPage shown, or null.</summary>
		public FlyoutPage Flyout { get; private set; }

		/// <summary>The page that gets the back button: the top modal page or the main page.</summary>
		public Page Top { get; private set; }

		/// <summary>What number N stood for in the last render (View, ToolbarItem, row, cell), or null.</summary>
		public object Target(int number) => number >= 1 && number <= _targets.Count ? _targets[number - 1] : null;

		/// <summary>The list row that holds element (a cell or an item view), walking up its parents, or null.</summary>
		public object RowOf(Element element)
		{
			for (var e = element; e != null && !(e is Page); e = e.Parent)
				if (_rowOf.TryGetValue(e, out var row)) return row;
			return null;
		}

		public string Render(Application app, IEnumerable<string> notes, IEnumerable<string> errors)
		{
			_text.Clear();
			_targets.Clear();
			_rowOf.Clear();
			Tabs = null;
			Flyout = null;
			Top = null;
			foreach (var note in notes) Line(0, note);
			DrawPages(app);
			DrawDialog();
			foreach (var error in errors) Line(0, "! " + error);
			return _text.ToString().TrimEnd('\n');
		}

		void DrawPages(Application app)
		{
			var main = app?.MainPage;
			if (main == null) { Line(0, "== (no page) =="); return; }
			var modal = main.Navigation.ModalStack;
			Top = modal.Count > 0 ? modal[modal.Count - 1] : main;

			var chain = new List<Page>();
			var canGoBack = modal.Count > 0;
			for (var page = Top; page != null && !chain.Contains(page);)
			{
				chain.Add(page);
				switch (page)
				{
					case NavigationPage nav: canGoBack |= nav.StackDepth > 1; page = nav.CurrentPage; break;
					case TabbedPage tabs: Tabs = tabs; page = tabs.CurrentPage; break;
					case FlyoutPage fp: Flyout = fp; page = fp.Detail; break;
					case CarouselPage carousel: page = carousel.CurrentPage; break;
					default: page = null; break;
				}
			}
			var shown = chain[chain.Count - 1];
			var title = chain.AsEnumerable().Reverse().Select(p => p.Title).FirstOrDefault(t => !string.IsNullOrEmpty(t)) ?? "(no title)";
			Line(0, "== " + title + " ==  [" + shown.GetType().Name + "]" +
				(modal.Count > 0 ? " [modal]" : "") + (canGoBack ? " [back]" : "") + (chain.Any(p => p.IsBusy) ? " [busy]" : ""));

			if (Tabs != null)
				Line(0, "tabs: " + string.Join(" | ", Tabs.Children.Select((p, i) => (i + 1) + " " + TabTitle(p) + (p == Tabs.CurrentPage ? "*" : ""))));

			var toolbar = new List<string>();
			if (Flyout != null) toolbar.Add(Number(new FlyoutToggle(Flyout)) + " menu" + (Flyout.IsPresented ? " (open)" : ""));
			foreach (var item in chain.SelectMany(p => p.ToolbarItems))
				toolbar.Add(Number(item) + " " + Q(item.Text ?? Source(item.IconImageSource)) +
					(item.Order == ToolbarItemOrder.Secondary ? " (menu)" : "") + (item.IsEnabled ? "" : " (disabled)"));
			if (toolbar.Count > 0) Line(0, "toolbar: " + string.Join(" | ", toolbar));

			if (Flyout != null && Flyout.IsPresented && Flyout.Flyout != null)
			{
				Line(0, "-- flyout --");
				DrawChildren(Flyout.Flyout, 1);
				Line(0, "-- detail --");
			}
			DrawChildren(shown, 0);
		}

		static string TabTitle(Page page)
		{
			var title = page.Title;
			if (string.IsNullOrEmpty(title) && page is NavigationPage nav) title = nav.RootPage?.Title;
			return string.IsNullOrEmpty(title) ? Source(page.IconImageSource) ?? page.GetType().Name : title;
		}

		void DrawChildren(Element element, int depth)
		{
			foreach (var child in ((IElementController)element).LogicalChildren.ToList()) Draw(child, depth);
		}

		void Draw(Element element, int depth)
		{
			if (!(element is View view) || !view.IsVisible) return;
			var flags = (view.IsEnabled ? "" : " (disabled)") + (HasTap(view) ? " (tap)" : "");
			switch (view)
			{
				case Label label:
					var text = label.FormattedText?.ToString() ?? label.Text;
					if (!string.IsNullOrEmpty(text) || HasTap(view)) Item(view, depth, "label " + Q(text) + flags);
					return;
				case Button button:
					Item(view, depth, "button " + Q(string.IsNullOrEmpty(button.Text) ? Source(button.ImageSource) : button.Text) + flags);
					return;
				case ImageButton imageButton:
					Item(view, depth, "button " + Q(Source(imageButton.Source)) + flags);
					return;
				case SearchBar search:
					Item(view, depth, "search " + Q(search.Text) + Hint(search.Placeholder) + flags);
					return;
				case Entry entry:
					Item(view, depth, "entry " + Q(entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('*', entry.Text.Length) : entry.Text) +
						Hint(entry.Placeholder) + (entry.IsReadOnly ? " (read-only)" : "") + flags);
					return;
				case Editor editor:
					Item(view, depth, "editor " + Q(editor.Text) + Hint(editor.Placeholder) + (editor.IsReadOnly ? " (read-only)" : "") + flags);
					return;
				case Switch sw:
					Item(view, depth, "switch " + OnOff(sw.IsToggled) + flags);
					return;
				case CheckBox check:
					Item(view, depth, "checkbox " + OnOff(check.IsChecked) + flags);
					return;
				case RadioButton radio:
					Item(view, depth, "radio " + Q(radio.Content?.ToString()) + " " + OnOff(radio.IsChecked) + flags);
					return;
				case Picker picker:
					var items = picker.Items.Take(MaxPickerItems).Select(i => i ?? "").ToList();
					Item(view, depth, "picker " + Q(picker.Title) + " = " + (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? Q(picker.Items[picker.SelectedIndex]) : "(none)") +
						" [" + string.Join(" | ", items) + (picker.Items.Count > MaxPickerItems ? " | ... " + (picker.Items.Count - MaxPickerItems) + " more" : "") + "]" + flags);
					return;
				case DatePicker date:
					// The date is always written as yyyy-MM-dd and DatePicker.Format is ignored,
					// unlike the Android renderer, which shows the date in that format.
					Item(view, depth, "date " + date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + flags);
					return;
				case TimePicker time:
					// The time is likewise always written as two-digit hours and minutes of the
					// day, whatever TimePicker.Format says, where Android formats it with that
					// property.
					Item(view, depth, "time " + time.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture) + flags);
					return;
				case Slider slider:
					Item(view, depth, "slider " + Num(slider.Value) + " (" + Num(slider.Minimum) + ".." + Num(slider.Maximum) + ")" + flags);
					return;
				case Stepper stepper:
					Item(view, depth, "stepper " + Num(stepper.Value) + " (" + Num(stepper.Minimum) + ".." + Num(stepper.Maximum) + ")" + flags);
					return;
				case ActivityIndicator indicator:
					if (indicator.IsRunning) Item(view, depth, "busy");
					return;
				case ProgressBar progress:
					Item(view, depth, "progress " + Math.Round(progress.Progress * 100) + "%");
					return;
				case Image image:
					// Untappable images are drawn unnumbered: what they show (a check mark, an arrow) is part of the page.
					if (HasTap(view)) Item(view, depth, "image " + Q(Source(image.Source)) + flags);
					else if (image.Source != null) Line(depth, "image " + Q(Source(image.Source)));
					return;
				// A BoxView is left out entirely and gets no number, while Android draws it as a
				// filled rectangle in its color.
				case BoxView _:
					return;
				case WebView web:
					// Only the URL, or the length of the HTML, is shown; no page is loaded or
					// drawn, as Android's WebView would do.
					Item(view, depth, "web " + Q(web.Source is UrlWebViewSource url ? url.Url : web.Source is HtmlWebViewSource html ? "html, " + (html.Html?.Length ?? 0) + " chars" : null));
					return;
				case ListView list:
					DrawListView(list, depth);
					return;
				case TableView table:
					DrawTableView(table, depth);
					return;
				case ItemsView itemsView:
					DrawItemsView(itemsView, depth);
					return;
				case OxyPlot.Xamarin.Forms.PlotView plot:
					// The chart itself is not drawn; only each visible data series' title, point
					// count and last Y value are shown.
					Item(view, depth, "<PlotView>" + Plot(plot.Model) + flags);
					return;
			}

			// A value control with its own look (e.g. a numeric up-down): its value, then its content.
			var valueProperty = view.GetType().GetProperty("Value");
			if (valueProperty?.PropertyType == typeof(double) && valueProperty.CanWrite)
			{
				Item(view, depth, "number " + Num((double)valueProperty.GetValue(view)) + flags);
				depth++;
			}
			else if (HasTap(view))
			{
				Item(view, depth, "tappable " + view.GetType().Name + (view.IsEnabled ? "" : " (disabled)") + ":");
				depth++;
			}

			var children = ((IElementController)view).LogicalChildren;
			if (children.Count == 0 && !(view is Layout))
			{
				// Drawn by its own renderer (a plot, a map, a canvas): named, so it can be found and tapped.
				if (valueProperty?.PropertyType != typeof(double)) Item(view, depth, "<" + view.GetType().Name + ">" + flags);
				return;
			}
			foreach (var child in children.ToList()) Draw(child, depth);
		}

		void DrawListView(ListView list, int depth)
		{
			Draw(list.HeaderElement, depth);
			var items = list.TemplatedItems;
			if (list.IsGroupingEnabled)
			{
				var rows = 0;
				for (var g = 0; g < items.Count && rows < MaxRows; g++)
				{
					var group = ((ITemplatedItemsList<Cell>)items).GetGroup(g);
					DrawGroupHeader(group.HeaderContent, depth);
					var cells = (IReadOnlyList<Cell>)group;
					for (var i = 0; i < cells.Count && rows < MaxRows; i++, rows++)
						DrawRow(new ListRow(list, g, i, cells[i]), cells[i], list.SelectedItem != null && Equals(list.SelectedItem, cells[i].BindingContext), depth + 1);
				}
				if (rows >= MaxRows) Line(depth, "... (more rows)");
			}
			else
			{
				for (var i = 0; i < items.Count && i < MaxRows; i++)
					DrawRow(new ListRow(list, 0, i, items[i]), items[i], list.SelectedItem != null && Equals(list.SelectedItem, items[i].BindingContext), depth);
				if (items.Count > MaxRows) Line(depth, "... " + (items.Count - MaxRows) + " more rows");
			}
			Draw(list.FooterElement, depth);
		}

		void DrawGroupHeader(Cell cell, int depth)
		{
			switch (cell)
			{
				case TextCell text: Line(depth, "group " + Q(text.Text)); break;
				case ViewCell viewCell: Line(depth, "group:"); Draw(viewCell.View, depth + 1); break;
				case null: Line(depth, "group"); break;
			}
		}

		void DrawTableView(TableView table, int depth)
		{
			var model = ((ITableViewController)table).Model;
			for (var s = 0; s < model.GetSectionCount(); s++)
			{
				var title = model.GetSectionTitle(s);
				if (!string.IsNullOrEmpty(title)) Line(depth, "section " + Q(title));
				for (var r = 0; r < model.GetRowCount(s); r++)
				{
					var cell = model.GetCell(s, r);
					DrawRow(new TableRow(table, s, r, cell), cell, false, depth + (string.IsNullOrEmpty(title) ? 0 : 1));
				}
			}
		}

		void DrawRow(object row, Cell cell, bool selected, int depth)
		{
			if (cell != null) _rowOf[cell] = row;
			var flags = (selected ? " (selected)" : "") + (cell == null || cell.IsEnabled ? "" : " (disabled)");
			switch (cell)
			{
				case TextCell text:
					Item(row, depth, "row " + Q(text.Text) + (string.IsNullOrEmpty(text.Detail) ? "" : " " + Q(text.Detail)) + flags);
					break;
				case SwitchCell sw:
					Item(cell, depth, "switch " + Q(sw.Text) + " " + OnOff(sw.On) + flags);
					break;
				case EntryCell entry:
					Item(cell, depth, "entry " + Q(entry.Label) + " " + Q(entry.Text) + Hint(entry.Placeholder) + flags);
					break;
				case ViewCell viewCell:
					Item(row, depth, "row:" + flags);
					Draw(viewCell.View, depth + 1);
					break;
				default:
					Item(row, depth, "row " + (cell?.GetType().Name ?? "") + flags);
					break;
			}
		}

		void DrawItemsView(ItemsView itemsView, int depth)
		{
			if (itemsView is StructuredItemsView structured) Draw(structured.Header as View, depth);
			var items = (itemsView.ItemsSource ?? Array.Empty<object>()).Cast<object>().ToList();
			var views = _itemViews.TryGetValue(itemsView, out var cached) ? cached : _itemViews[itemsView] = new Dictionary<object, View>();
			var grouped = itemsView is GroupableItemsView groupable && groupable.IsGrouped;
			var kept = new HashSet<object>();
			var rows = 0;

			void DrawItem(object item, int d, DataTemplate template)
			{
				if (item == null || rows++ >= MaxRows) return;
				kept.Add(item);
				if (template == null) { DrawItemRow(itemsView, item, null, d); return; }
				if (!views.TryGetValue(item, out var view))
				{
					// As the items renderer does: content from the template, the item as its binding context, a logical child of the list.
					var chosen = template is DataTemplateSelector selector ? selector.SelectTemplate(item, itemsView) : template;
					view = chosen.CreateContent() as View;
					if (view == null) return;
					view.BindingContext = item;
					itemsView.AddLogicalChild(view);
					views[item] = view;
				}
				DrawItemRow(itemsView, item, view, d);
			}

			if (items.Count == 0)
			{
				if (itemsView.EmptyView is View emptyView) Draw(emptyView, depth);
				else if (itemsView.EmptyView != null) Line(depth, "(empty) " + Q(itemsView.EmptyView.ToString()));
			}
			foreach (var item in items)
			{
				if (grouped && item is IEnumerable group && !(item is string))
				{
					var header = ((GroupableItemsView)itemsView).GroupHeaderTemplate;
					if (header == null) Line(depth, "group " + Q(item.ToString()));
					else DrawItem(item, depth, header);
					foreach (var inner in group) DrawItem(inner, depth + 1, itemsView.ItemTemplate);
				}
				else DrawItem(item, depth, itemsView.ItemTemplate);
			}
			if (rows > MaxRows) Line(depth, "... " + (rows - MaxRows) + " more rows");
			foreach (var gone in views.Keys.Where(k => !kept.Contains(k)).ToList())
			{
				itemsView.RemoveLogicalChild(views[gone]);
				views.Remove(gone);
			}
			if (itemsView is StructuredItemsView structuredFooter) Draw(structuredFooter.Footer as View, depth);
		}

		void DrawItemRow(ItemsView itemsView, object item, View view, int depth)
		{
			var row = new ItemRow(itemsView, item);
			var selectable = itemsView as SelectableItemsView;
			var selected = selectable != null && (Equals(selectable.SelectedItem, item) || (selectable.SelectedItems?.Contains(item) ?? false));
			if (view == null)
			{
				Item(row, depth, "row " + Q(item.ToString()) + (selected ? " (selected)" : ""));
				return;
			}
			_rowOf[view] = row;
			Item(row, depth, "row:" + (selected ? " (selected)" : ""));
			Draw(view, depth + 1);
		}

		void DrawDialog()
		{
			var open = DialogQueue.Open;
			if (open.Count == 0) return;
			var dialog = open[open.Count - 1];
			Line(0, "-- dialog " + Q(dialog.Title) + " --" + (open.Count > 1 ? " (" + (open.Count - 1) + " more beneath)" : ""));
			if (!string.IsNullOrEmpty(dialog.Message)) Line(0, OneLine(dialog.Message));
			if (dialog.InputText != null) Line(0, "input: " + Q(dialog.InputText));
			if (dialog.Items.Count > 0) Line(0, "items: " + string.Join(" | ", dialog.Items));
			if (dialog.Buttons.Count > 0) Line(0, "buttons: " + string.Join(" | ", dialog.Buttons));
		}

		void Item(object target, int depth, string text)
		{
			Line(depth, Number(target) + " " + text);
		}

		string Number(object target)
		{
			_targets.Add(target);
			return "[" + _targets.Count + "]";
		}

		void Line(int depth, string text) => _text.Append(' ', depth * 2).Append(text).Append('\n');

		/// <summary>What a plot shows, as its series' point counts and last values (the plot's renderer draws them).</summary>
		static string Plot(OxyPlot.PlotModel model)
		{
			if (model == null) return "";
			lock (model.SyncRoot)
				return string.Concat(model.Series.OfType<OxyPlot.Series.DataPointSeries>().Where(s => s.IsVisible).Select(s =>
				{
					var items = s.ItemsSource?.Cast<object>().ToList();
					var last = items != null ? items.LastOrDefault() as OxyPlot.DataPoint? : s.Points.Count > 0 ? s.Points[^1] : null;
					return " [" + (string.IsNullOrEmpty(s.Title) ? "" : s.Title + ": ") + (items?.Count ?? s.Points.Count) + " points" +
						(last.HasValue ? ", last " + Num(last.Value.Y) : "") + "]";
				}));
		}

		static bool HasTap(View view) => view.GestureRecognizers.Any(g => g is TapGestureRecognizer || g is ClickGestureRecognizer);

		static string Q(string text) => "\"" + OneLine(text ?? "") + "\"";

		static string OneLine(string text) => text.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", " / ");

		static string Hint(string placeholder) => string.IsNullOrEmpty(placeholder) ? "" : " hint " + Q(placeholder);

		static string OnOff(bool on) => on ? "on" : "off";

		static string Num(double value) => value.ToString("0.###", CultureInfo.InvariantCulture);

		static string Source(ImageSource source) => source switch
		{
			FileImageSource file => file.File,
			UriImageSource uri => uri.Uri?.ToString(),
			FontImageSource font => font.Glyph,
			null => null,
			_ => source.GetType().Name,
		};
	}
}
