// Stand-in for the report engine host: the processing tree that a rendering extension reads (the
// report after the host has processed its definition), the extension interface and its callbacks.
// Items are plain objects with settable members, so a host builds the tree directly; locations are
// relative to the parent item, sections start at the top of their band.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using Telerik.Reporting.Drawing;
using Telerik.Reporting.Drawing.Shapes;

namespace Telerik.Reporting
{
	public enum GroupKeepTogether { None, WholeGroup, FirstDetail, LastDetail }

	public enum PageBreak { None, Before, After, BeforeAndAfter }
}

namespace Telerik.Reporting.Interfaces.Attributes
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExtensionNameAttribute : Attribute
	{
		readonly string name;

		public ExtensionNameAttribute(string name) { this.name = name; }

		public string Name { get { return this.name; } }
	}

	/// <summary>
	/// Names the resource that holds the extension's description.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExtensionLocalizedDescriptionAttribute : Attribute
	{
		readonly string resourceName;

		public ExtensionLocalizedDescriptionAttribute(string resourceName) { this.resourceName = resourceName; }

		public string ResourceName { get { return this.resourceName; } }
	}
}

namespace Telerik.Reporting.Processing
{
	/// <summary>
	/// Gives the stream that one output part (a page, or a whole document) is written to.
	/// </summary>
	public delegate Stream CreateStream(string name, string extension, Encoding encoding, string mimeType);

	/// <summary>
	/// Lets the host set the page header and footer values for the page about to be drawn.
	/// </summary>
	public delegate void EvaluateHeaderFooterExpressions(int pageNumber, int pageCount, Report report);

	public interface IRenderingExtension
	{
		bool Render(Report report, Hashtable renderingContext, Hashtable deviceInfo,
			CreateStream createStreamCallback, EvaluateHeaderFooterExpressions evalHeaderFooterCallback);
	}

	public abstract class ReportItemBase
	{
		string name;
		bool visible = true;
		PointU location = new PointU(Unit.Zero, Unit.Zero);
		SizeU size = new SizeU(Unit.Zero, Unit.Zero);
		Style style = new Style();
		readonly List<ReportItemBase> items = new List<ReportItemBase>();

		public string Name { get { return this.name; } set { this.name = value; } }
		public bool Visible { get { return this.visible; } set { this.visible = value; } }
		public PointU Location { get { return this.location; } set { this.location = value; } }
		public SizeU Size { get { return this.size; } set { this.size = value; } }
		public Style Style { get { return this.style; } set { this.style = value; } }
		public virtual IList<ReportItemBase> Items { get { return this.items; } }

		/// <summary>
		/// Raised when rendering of the item begins; a handler may cancel it.
		/// </summary>
		public event CancelEventHandler RenderBegin;

		public event EventHandler RenderEnd;

		public virtual bool BeginRender()
		{
			CancelEventArgs e = new CancelEventArgs();
			if (this.RenderBegin != null)
				this.RenderBegin(this, e);
			return !e.Cancel;
		}

		public virtual void EndRender()
		{
			if (this.RenderEnd != null)
				this.RenderEnd(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// An item placed by location and size inside its parent (not a section).
	/// </summary>
	public class ReportItem : ReportItemBase { }

	public class ReportSectionBase : ReportItemBase { }

	public class ReportSection : ReportSectionBase
	{
		PageBreak pageBreak;

		public PageBreak PageBreak { get { return this.pageBreak; } set { this.pageBreak = value; } }
	}

	public class PageSection : ReportSectionBase
	{
		bool printOnFirstPage = true;
		bool printOnLastPage = true;

		public bool PrintOnFirstPage { get { return this.printOnFirstPage; } set { this.printOnFirstPage = value; } }
		public bool PrintOnLastPage { get { return this.printOnLastPage; } set { this.printOnLastPage = value; } }
	}

	public class DetailSection : ReportSection { }

	public class GroupSection : ReportSection
	{
		bool printOnEveryPage;

		public bool PrintOnEveryPage { get { return this.printOnEveryPage; } set { this.printOnEveryPage = value; } }
	}

	/// <summary>
	/// One instance of a group: header, then subgroups or details, then footer.
	/// </summary>
	public class Group : ReportItemBase
	{
		GroupSection groupHeader;
		GroupSection groupFooter;
		GroupKeepTogether groupKeepTogether;
		readonly List<Group> subGroups = new List<Group>();
		readonly List<DetailSection> details = new List<DetailSection>();

		public GroupSection GroupHeader { get { return this.groupHeader; } set { this.groupHeader = value; } }
		public GroupSection GroupFooter { get { return this.groupFooter; } set { this.groupFooter = value; } }
		public GroupKeepTogether GroupKeepTogether { get { return this.groupKeepTogether; } set { this.groupKeepTogether = value; } }
		public List<Group> SubGroups { get { return this.subGroups; } }
		public List<DetailSection> Details { get { return this.details; } }
	}

	public class Report : ReportItemBase
	{
		PageSection pageHeader;
		PageSection pageFooter;
		ReportSection reportHeader;
		ReportSection reportFooter;
		readonly List<Group> groups = new List<Group>();
		PageSettings pageSettings = new PageSettings();

		public PageSection PageHeader { get { return this.pageHeader; } set { this.pageHeader = value; } }
		public PageSection PageFooter { get { return this.pageFooter; } set { this.pageFooter = value; } }
		public ReportSection ReportHeader { get { return this.reportHeader; } set { this.reportHeader = value; } }
		public ReportSection ReportFooter { get { return this.reportFooter; } set { this.reportFooter = value; } }
		public List<Group> Groups { get { return this.groups; } }
		public PageSettings PageSettings { get { return this.pageSettings; } set { this.pageSettings = value; } }

		/// <summary>
		/// The report's parts in page order: sections and groups that are set.
		/// </summary>
		public override IList<ReportItemBase> Items
		{
			get
			{
				List<ReportItemBase> parts = new List<ReportItemBase>();
				foreach (ReportItemBase part in new ReportItemBase[] { this.pageHeader, this.reportHeader })
					if (part != null)
						parts.Add(part);
				parts.AddRange(this.groups);
				foreach (ReportItemBase part in new ReportItemBase[] { this.reportFooter, this.pageFooter })
					if (part != null)
						parts.Add(part);
				return parts.AsReadOnly();
			}
		}

		/// <summary>
		/// The renderer announces each page it draws; this host keeps no page state.
		/// </summary>
		public void BeginRenderPage(int pageNumber, int pageCount)
		{
		}

		public void EndRenderPage(int pageNumber, int pageCount)
		{
		}
	}

	public class Panel : ReportItem { }

	public class TextBox : ReportItem
	{
		object value;
		string text = "";
		bool multiline = true;
		bool textWrap = true;
		bool canGrow = true;
		bool canShrink;

		/// <summary>
		/// The definition's value; Text is what is shown.
		/// </summary>
		public object Value { get { return this.value; } set { this.value = value; } }
		public string Text { get { return this.text; } set { this.text = value ?? ""; } }
		public bool Multiline { get { return this.multiline; } set { this.multiline = value; } }
		public bool TextWrap { get { return this.textWrap; } set { this.textWrap = value; } }
		public bool CanGrow { get { return this.canGrow; } set { this.canGrow = value; } }
		public bool CanShrink { get { return this.canShrink; } set { this.canShrink = value; } }
	}

	public class Shape : ReportItem
	{
		ShapeBase shapeType = new LineShape();

		public ShapeBase ShapeType { get { return this.shapeType; } set { this.shapeType = value; } }
	}

	public class PictureBox : ReportItem
	{
		Image imageData;
		ImageSizeMode sizing = ImageSizeMode.Normal;

		public Image ImageData { get { return this.imageData; } set { this.imageData = value; } }
		public ImageSizeMode Sizing { get { return this.sizing; } set { this.sizing = value; } }
	}

	/// <summary>
	/// Holds a processed report drawn inside the parent report.
	/// </summary>
	public class SubReport : ReportItem
	{
		Report report;

		public Report Report { get { return this.report; } set { this.report = value; } }

		public override IList<ReportItemBase> Items
		{
			get { return this.report == null ? new ReportItemBase[0] : new ReportItemBase[] { this.report }; }
		}
	}

	/// <summary>
	/// A bar chart of its values; the renderer asks it for a picture of the size it is drawn at.
	/// </summary>
	public class Chart : ReportItem
	{
		readonly List<double> values = new List<double>();
		Color barColor = Color.SteelBlue;

		public List<double> Values { get { return this.values; } }
		public Color BarColor { get { return this.barColor; } set { this.barColor = value; } }

		public Image GetImage(float widthMm, float heightMm, float dpi)
		{
			int width = Math.Max(1, (int)Math.Round(widthMm * dpi / 25.4f));
			int height = Math.Max(1, (int)Math.Round(heightMm * dpi / 25.4f));
			Bitmap bitmap = new Bitmap(width, height);
			bitmap.SetResolution(dpi, dpi);
			double max = 0;
			foreach (double value in this.values)
				max = Math.Max(max, value);
			using (Graphics g = Graphics.FromImage(bitmap))
			using (Brush brush = new SolidBrush(this.barColor))
			{
				g.Clear(Color.White);
				float slot = (float)width / Math.Max(1, this.values.Count);
				for (int i = 0; i < this.values.Count && max > 0; i++)
				{
					float barHeight = (float)(this.values[i] / max) * (height - 1);
					g.FillRectangle(brush, i * slot + slot * 0.15f, height - barHeight, slot * 0.7f, barHeight);
				}
				g.DrawLine(Pens.Black, 0, height - 1, width, height - 1);
			}
			return bitmap;
		}
	}
}
