// Stand-in for the report engine host: the report definition API (reports, sections and items as
// a designer writes them). The host's step in ProcessingBuilder.cs turns a definition into its
// processing tree.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using Telerik.Reporting.Drawing;

namespace Telerik.Reporting
{
	public abstract class ReportItemBase
	{
		string name;
		string styleName;
		bool visible = true;
		ReportItemBase parent;
		readonly Style style = new Style();
		readonly ReportItemCollection items;

		protected ReportItemBase() { this.items = new ReportItemCollection(this); }

		public string Name { get { return this.name; } set { this.name = value; } }
		public string StyleName { get { return this.styleName; } set { this.styleName = value; } }
		public bool Visible { get { return this.visible; } set { this.visible = value; } }
		public Style Style { get { return this.style; } }
		public ReportItemCollection Items { get { return this.items; } }
		public ReportItemBase Parent { get { return this.parent; } internal set { this.parent = value; } }
	}

	/// <summary>
	/// Child items; adding an item makes this collection's owner its parent.
	/// </summary>
	public class ReportItemCollection : Collection<ReportItemBase>
	{
		readonly ReportItemBase owner;

		internal ReportItemCollection(ReportItemBase owner) { this.owner = owner; }

		public void AddRange(ReportItemBase[] items)
		{
			foreach (ReportItemBase item in items)
				Add(item);
		}

		protected override void InsertItem(int index, ReportItemBase item)
		{
			item.Parent = this.owner;
			base.InsertItem(index, item);
		}
	}

	/// <summary>
	/// An item placed by location and size inside its parent.
	/// </summary>
	public class ReportItem : ReportItemBase
	{
		PointU location;
		SizeU size;

		public PointU Location { get { return this.location; } set { this.location = value; } }
		public SizeU Size { get { return this.size; } set { this.size = value; } }
	}

	public class TextBox : ReportItem
	{
		object value;
		bool multiline = true;
		bool textWrap = true;
		bool canGrow = true;
		bool canShrink;

		public object Value { get { return this.value; } set { this.value = value; } }
		public bool Multiline { get { return this.multiline; } set { this.multiline = value; } }
		public bool TextWrap { get { return this.textWrap; } set { this.textWrap = value; } }
		public bool CanGrow { get { return this.canGrow; } set { this.canGrow = value; } }
		public bool CanShrink { get { return this.canShrink; } set { this.canShrink = value; } }
	}

	public class Panel : ReportItem { }

	public class Table : ReportItem { }

	/// <summary>
	/// A band of the report, as wide as the report.
	/// </summary>
	public abstract class ReportSectionBase : ReportItemBase
	{
		Unit height;

		public Unit Height { get { return this.height; } set { this.height = value; } }
	}

	public class DetailSection : ReportSectionBase { }

	public class ReportHeaderSection : ReportSectionBase { }

	public class ReportFooterSection : ReportSectionBase { }

	public class PageHeaderSection : ReportSectionBase { }

	public class PageFooterSection : ReportSectionBase { }

	public class MarginsU
	{
		Unit top;
		Unit bottom;
		Unit left;
		Unit right;

		public Unit Top { get { return this.top; } set { this.top = value; } }
		public Unit Bottom { get { return this.bottom; } set { this.bottom = value; } }
		public Unit Left { get { return this.left; } set { this.left = value; } }
		public Unit Right { get { return this.right; } set { this.right = value; } }
	}

	/// <summary>
	/// Paper and margins of a report's pages; PaperSize is the portrait size of the paper kind
	/// (set it for a custom kind).
	/// </summary>
	public class PageSettings
	{
		bool landscape;
		PaperKind paperKind = PaperKind.A4;
		SizeU customSize;
		readonly MarginsU margins = new MarginsU();

		public bool Landscape { get { return this.landscape; } set { this.landscape = value; } }
		public MarginsU Margins { get { return this.margins; } }
		public PaperKind PaperKind { get { return this.paperKind; } set { this.paperKind = value; } }

		public SizeU PaperSize
		{
			get
			{
				switch (this.paperKind)
				{
					case PaperKind.A3: return new SizeU(Unit.Mm(297), Unit.Mm(420));
					case PaperKind.A4: return new SizeU(Unit.Mm(210), Unit.Mm(297));
					case PaperKind.A5: return new SizeU(Unit.Mm(148), Unit.Mm(210));
					case PaperKind.Letter: return new SizeU(new Unit(8.5, UnitType.Inch), new Unit(11, UnitType.Inch));
					case PaperKind.Legal: return new SizeU(new Unit(8.5, UnitType.Inch), new Unit(14, UnitType.Inch));
					case PaperKind.Custom: return this.customSize;
					default: throw new NotSupportedException("Paper kind " + this.paperKind);
				}
			}
			set
			{
				this.paperKind = PaperKind.Custom;
				this.customSize = value;
			}
		}
	}

	/// <summary>
	/// A report definition: its sections are its items; the style sheet styles items by selector.
	/// </summary>
	public class Report : ReportItemBase, ISupportInitialize
	{
		Unit width;
		readonly PageSettings pageSettings = new PageSettings();
		readonly StyleSheet styleSheet = new StyleSheet();

		public Unit Width { get { return this.width; } set { this.width = value; } }
		public PageSettings PageSettings { get { return this.pageSettings; } }
		public StyleSheet StyleSheet { get { return this.styleSheet; } }

		void ISupportInitialize.BeginInit() { }
		void ISupportInitialize.EndInit() { }
	}

	public class StyleSheet : Collection<StyleRule>
	{
		public void AddRange(StyleRule[] rules)
		{
			foreach (StyleRule rule in rules)
				Add(rule);
		}
	}
}
