// Stand-in for the report engine host: drawing types of the definition and processing APIs
// (units, sizes, styles, style sheets and their selectors).
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Telerik.Reporting.Drawing
{
	public enum UnitType { Pixel, Point, Pica, Inch, Mm, Cm }

	public enum BorderType { None, Solid, Dashed, Dotted, Double }

	public enum LineStyle { Solid, Dashed, Dotted }

	public enum VerticalAlign { Top, Middle, Bottom }

	public enum HorizontalAlign { Left, Center, Right, Justify }

	public enum ImageSizeMode { AutoSize, Center, Stretch, ScaleProportional, Normal }

	/// <summary>
	/// A length with its unit; pixels count at 96 dpi.
	/// </summary>
	public struct Unit
	{
		double value;
		UnitType type;

		public Unit(double value, UnitType type)
		{
			this.value = value;
			this.type = type;
		}

		public double Value { get { return this.value; } }
		public UnitType Type { get { return this.type; } }
		public static Unit Zero { get { return new Unit(0, UnitType.Mm); } }

		public static Unit Mm(double value) { return new Unit(value, UnitType.Mm); }
		public static Unit Cm(double value) { return new Unit(value, UnitType.Cm); }
		public static Unit Point(double value) { return new Unit(value, UnitType.Point); }

		public double ToMillimeters()
		{
			switch (this.type)
			{
				case UnitType.Pixel: return this.value * 25.4 / 96;
				case UnitType.Point: return this.value * 25.4 / 72;
				case UnitType.Pica: return this.value * 25.4 / 6;
				case UnitType.Inch: return this.value * 25.4;
				case UnitType.Cm: return this.value * 10;
				default: return this.value;
			}
		}

		public static Unit operator +(Unit a, Unit b)
		{
			return Mm(a.ToMillimeters() + b.ToMillimeters());
		}

		public override string ToString() { return this.value + " " + this.type; }
	}

	public struct PointU
	{
		Unit x;
		Unit y;

		public PointU(Unit x, Unit y)
		{
			this.x = x;
			this.y = y;
		}

		public Unit X { get { return this.x; } set { this.x = value; } }
		public Unit Y { get { return this.y; } set { this.y = value; } }
	}

	public struct SizeU
	{
		Unit width;
		Unit height;

		public SizeU(Unit width, Unit height)
		{
			this.width = width;
			this.height = height;
		}

		public Unit Width { get { return this.width; } set { this.width = value; } }
		public Unit Height { get { return this.height; } set { this.height = value; } }
	}

	/// <summary>
	/// Style values are kept by name so that only the values that were set are merged when the
	/// host resolves an item's style from the style sheet and the item's own style.
	/// </summary>
	public class Style
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		internal T Get<T>(string name, T defaultValue)
		{
			object value;
			return this.values.TryGetValue(name, out value) ? (T)value : defaultValue;
		}

		internal void Set(string name, object value) { this.values[name] = value; }

		/// <summary>
		/// Copies the values set on the other style over this one.
		/// </summary>
		public void MergeFrom(Style other)
		{
			foreach (KeyValuePair<string, object> pair in other.values)
				this.values[pair.Key] = pair.Value;
		}

		public Color BackgroundColor { get { return Get("BackgroundColor", Color.Transparent); } set { Set("BackgroundColor", value); } }
		public Color Color { get { return Get("Color", Color.Black); } set { Set("Color", value); } }
		public bool Visible { get { return Get("Visible", true); } set { Set("Visible", value); } }
		public VerticalAlign VerticalAlign { get { return Get("VerticalAlign", VerticalAlign.Top); } set { Set("VerticalAlign", value); } }
		public HorizontalAlign TextAlign { get { return Get("TextAlign", HorizontalAlign.Left); } set { Set("TextAlign", value); } }
		public Unit LineWidth { get { return Get("LineWidth", Unit.Point(1)); } set { Set("LineWidth", value); } }
		public LineStyle LineStyle { get { return Get("LineStyle", LineStyle.Solid); } set { Set("LineStyle", value); } }
		public Sides<Color> BorderColor { get { return new Sides<Color>(this, "BorderColor", Color.Black); } }
		public Sides<BorderType> BorderStyle { get { return new Sides<BorderType>(this, "BorderStyle", BorderType.None); } }
		public Sides<Unit> BorderWidth { get { return new Sides<Unit>(this, "BorderWidth", Unit.Point(1)); } }
		public Sides<Unit> Padding { get { return new Sides<Unit>(this, "Padding", Unit.Zero); } }
		public FontInfo Font { get { return new FontInfo(this); } }
	}

	/// <summary>
	/// Per-side values of a style (borders, padding); a side not set takes Default.
	/// </summary>
	public class Sides<T>
	{
		readonly Style style;
		readonly string name;
		readonly T defaultValue;

		internal Sides(Style style, string name, T defaultValue)
		{
			this.style = style;
			this.name = name;
			this.defaultValue = defaultValue;
		}

		public T Default { get { return style.Get(name, defaultValue); } set { style.Set(name, value); } }
		public T Left { get { return style.Get(name + ".Left", Default); } set { style.Set(name + ".Left", value); } }
		public T Top { get { return style.Get(name + ".Top", Default); } set { style.Set(name + ".Top", value); } }
		public T Right { get { return style.Get(name + ".Right", Default); } set { style.Set(name + ".Right", value); } }
		public T Bottom { get { return style.Get(name + ".Bottom", Default); } set { style.Set(name + ".Bottom", value); } }
	}

	public class FontInfo
	{
		readonly Style style;

		internal FontInfo(Style style) { this.style = style; }

		public string Name { get { return style.Get("Font.Name", "Arial"); } set { style.Set("Font.Name", value); } }
		public Unit Size { get { return style.Get("Font.Size", Unit.Point(10)); } set { style.Set("Font.Size", value); } }
		public bool Bold { get { return style.Get("Font.Bold", false); } set { style.Set("Font.Bold", value); } }
		public bool Italic { get { return style.Get("Font.Italic", false); } set { style.Set("Font.Italic", value); } }
		public bool Underline { get { return style.Get("Font.Underline", false); } set { style.Set("Font.Underline", value); } }
	}

	public interface ISelector
	{
		bool Matches(ReportItemBase item);
	}

	/// <summary>
	/// Matches items of the type (or derived) whatever their style name.
	/// </summary>
	public class TypeSelector : ISelector
	{
		readonly Type type;

		public TypeSelector(Type type) { this.type = type; }

		public virtual bool Matches(ReportItemBase item)
		{
			return this.type.IsInstanceOfType(item);
		}
	}

	/// <summary>
	/// Matches items of the type whose StyleName is the given name.
	/// </summary>
	public class StyleSelector : TypeSelector
	{
		readonly string styleName;

		public StyleSelector(Type type, string styleName) : base(type) { this.styleName = styleName; }

		public override bool Matches(ReportItemBase item)
		{
			return base.Matches(item) && item.StyleName == this.styleName;
		}
	}

	/// <summary>
	/// The last selector matches the item, the ones before it match its ancestors in order.
	/// </summary>
	public class DescendantSelector : ISelector
	{
		readonly List<ISelector> selectors = new List<ISelector>();

		public List<ISelector> Selectors { get { return this.selectors; } }

		public bool Matches(ReportItemBase item)
		{
			int i = this.selectors.Count - 1;
			if (i < 0 || !this.selectors[i].Matches(item))
				return false;
			for (ReportItemBase ancestor = item.Parent; ancestor != null && i > 0; ancestor = ancestor.Parent)
			{
				if (this.selectors[i - 1].Matches(ancestor))
					--i;
			}
			return i == 0;
		}
	}

	/// <summary>
	/// A rule applies its style to the items that any of its selectors match.
	/// </summary>
	public class StyleRule
	{
		readonly List<ISelector> selectors = new List<ISelector>();
		readonly Style style = new Style();

		public List<ISelector> Selectors { get { return this.selectors; } }
		public Style Style { get { return this.style; } }

		public bool Matches(ReportItemBase item)
		{
			return this.selectors.Exists(s => s.Matches(item));
		}
	}
}
