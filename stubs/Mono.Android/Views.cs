// Stand-in for Mono.Android: Android.Views / Android.Widget / Android.Graphics / Android.Text / Android.Util as the app calls them.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android
{
	public static class Resource
	{
		public static class Id
		{
			public const int Content = 16908290;
		}
	}
}

namespace Android.Views
{
	public enum MeasureSpecMode { Unspecified = 0, Exactly = 1073741824, AtMost = -2147483648 }

	public class View : Java.Lang.Object
	{
		public View(Context context) { Context = context; }

		public Context Context { get; }
		/// <summary>
		/// A new view's Id is 0 in this stub, so FindViewById(0) finds any view whose id was never
		/// set; Android starts views at NO_ID (-1) and returns null when asked for that id.
		/// </summary>
		public int Id { get; set; }
		public bool Focusable { get; set; } = true;
		public int MeasuredWidth { get; private set; }
		public int MeasuredHeight { get; private set; }

		public static class MeasureSpec
		{
			const int ModeMask = unchecked((int)0xC0000000);
			public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & ~ModeMask) | ((int)mode & ModeMask);
			public static int GetSize(int measureSpec) => measureSpec & ~ModeMask;
			public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & ModeMask);
		}

		public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

		/// <summary>
		/// An AtMost spec gives 0 in this stub, whereas Android's default onMeasure uses the spec
		/// size for AtMost just as for Exactly.
		/// </summary>
		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) =>
			SetMeasuredDimension(Resolve(0, widthMeasureSpec), Resolve(0, heightMeasureSpec));

		protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
		{
			MeasuredWidth = measuredWidth;
			MeasuredHeight = measuredHeight;
		}

		protected static int Resolve(int desired, int measureSpec)
		{
			var size = MeasureSpec.GetSize(measureSpec);
			switch (MeasureSpec.GetMode(measureSpec))
			{
				case MeasureSpecMode.Exactly: return size;
				case MeasureSpecMode.AtMost: return Math.Min(desired, size);
				default: return desired;
			}
		}

		public virtual View FindViewById(int id) => Id == id ? this : null;
	}

	public class ViewGroup : View
	{
		readonly List<View> _children = new List<View>();

		public ViewGroup(Context context) : base(context) { }

		public int ChildCount => _children.Count;
		public View GetChildAt(int index) => _children[index];
		/// <summary>
		/// No parent is tracked, so the same view can be added twice or to two groups; Android
		/// throws IllegalStateException for a child that already has a parent.
		/// </summary>
		public void AddView(View child) => _children.Add(child);
		public void RemoveView(View child) => _children.Remove(child);
		public void RemoveAllViews() => _children.Clear();

		public override View FindViewById(int id)
		{
			if (Id == id) return this;
			foreach (var c in _children)
			{
				var found = c.FindViewById(id);
				if (found != null) return found;
			}
			return null;
		}
	}
}

namespace Android.Widget
{
	using Android.Graphics;
	using Android.Views;

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }
	}

	public class TextView : View
	{
		public enum BufferType { Normal, Spannable, Editable }

		float _textSizePx = 14 * 3f;

		public TextView(Context context) : base(context) { }

		public string Text { get; set; } = "";
		public string Hint { get; set; }
		public Typeface Typeface { get; set; } = Typeface.Default;
		public Color HintTextColor { get; private set; }
		public int MaxLines { get; private set; } = int.MaxValue;
		public Android.Text.InputTypes InputType { get; set; } = Android.Text.InputTypes.ClassText;
		public float TextSize => _textSizePx;

		public void SetText(string text, BufferType type) => Text = text ?? "";
		public void SetHintTextColor(Color color) => HintTextColor = color;
		public void SetMaxLines(int maxLines) => MaxLines = maxLines;
		public void SetRawInputType(Android.Text.InputTypes type) => InputType = type;

		public void SetTextSize(Android.Util.ComplexUnitType unit, float size)
		{
			// 3x density, font scale 1.
			switch (unit)
			{
				case Android.Util.ComplexUnitType.Px: _textSizePx = size; break;
				case Android.Util.ComplexUnitType.Pt: _textSizePx = size * 3f * 160f / 72f; break;
				// In and Mm land here and are scaled like dp, unlike Android, which converts them
				// from physical inches and millimetres using the screen's dpi.
				default: _textSizePx = size * 3f; break;
			}
		}

		/// <summary>Lays the text out in lines by word wrapping with the typeface's average glyph widths.</summary>
		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			var maxWidth = MeasureSpec.GetMode(widthMeasureSpec) == MeasureSpecMode.Unspecified ? int.MaxValue : MeasureSpec.GetSize(widthMeasureSpec);
			var lineHeight = (int)Math.Ceiling(_textSizePx * 1.17f);
			var text = string.IsNullOrEmpty(Text) ? (Hint ?? "") : Text;
			var lines = 0;
			var widest = 0.0;
			foreach (var paragraph in text.Replace("\r", "").Split('\n'))
			{
				var line = 0.0;
				lines++;
				foreach (var word in paragraph.Split(' '))
				{
					var w = Typeface.Advance(word, _textSizePx);
					var space = line > 0 ? Typeface.Advance(" ", _textSizePx) : 0;
					if (line > 0 && line + space + w > maxWidth)
					{
						widest = Math.Max(widest, line);
						lines++;
						line = w;
					}
					else line += space + w;
				}
				widest = Math.Max(widest, line);
			}
			lines = Math.Min(lines, MaxLines);
			SetMeasuredDimension(Resolve((int)Math.Ceiling(widest), widthMeasureSpec), Resolve(lines * lineHeight, heightMeasureSpec));
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { }
	}
}

namespace Android.Graphics
{
	public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

	public class Typeface : Java.Lang.Object
	{
		Typeface(string family, TypefaceStyle style) { Family = family; Style = style; }

		public static Typeface Default { get; } = new Typeface("sans-serif", TypefaceStyle.Normal);

		public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface(familyName ?? "sans-serif", style);

		public string Family { get; }
		public TypefaceStyle Style { get; }

		internal double Advance(string text, float sizePx)
		{
			double em = 0;
			foreach (var c in text)
			{
				if (c == ' ') em += 0.28;
				else if ("iljtf.,;:!'|".IndexOf(c) >= 0) em += 0.3;
				else if ("mwMW@".IndexOf(c) >= 0) em += 0.85;
				else if (char.IsUpper(c) || char.IsDigit(c)) em += 0.62;
				else em += 0.52;
			}
			if ((Style & TypefaceStyle.Bold) != 0) em *= 1.06;
			return em * sizePx;
		}
	}

	public struct Color
	{
		public Color(int r, int g, int b, int a) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }

		public byte R { get; }
		public byte G { get; }
		public byte B { get; }
		public byte A { get; }

		public int ToArgb() => (A << 24) | (R << 16) | (G << 8) | B;

		/// <summary>#RRGGBB or #AARRGGBB.</summary>
		public static Color ParseColor(string colorString)
		{
			// Color names such as "red" throw in this stub, while Android's parseColor also
			// accepts a set of named colors.
			if (colorString == null || colorString.Length < 7 || colorString[0] != '#')
				throw new ArgumentException("Unknown color: " + colorString);
			var v = Convert.ToUInt32(colorString.Substring(1), 16);
			if (colorString.Length == 7) v |= 0xFF000000;
			else if (colorString.Length != 9) throw new ArgumentException("Unknown color: " + colorString);
			return new Color((int)((v >> 16) & 0xFF), (int)((v >> 8) & 0xFF), (int)(v & 0xFF), (int)(v >> 24));
		}

		public override string ToString() => "#" + ((uint)ToArgb()).ToString("X8");
	}
}

namespace Android.Text
{
	[Flags]
	public enum InputTypes { Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, NumberFlagDecimal = 0x2000, NumberFlagSigned = 0x1000 }
}

namespace Android.Util
{
	public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }
}
