using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

using Telerik.Reporting.Drawing;

namespace Telerik.Reporting.ImageRendering
{
	/// <summary>
	/// GDI+ canvas in millimetres: the page unit stays Pixel and a scale transform maps millimetres
	/// to pixels, with fonts made in world units (libgdiplus lays text out wrongly with a
	/// millimetre page unit and point fonts). Text is measured on a small bitmap of the same
	/// resolution when no page is open.
	/// </summary>
	internal class CanvasGdi : CanvasBase
	{
		const string FallbackFamily = "DejaVu Sans";
		static HashSet<string> installedFamilies;

		Graphics measureGraphics;
		Graphics pageGraphics;
		Dictionary<string, System.Drawing.Font> fonts = new Dictionary<string, System.Drawing.Font>();

		internal CanvasGdi(CompositionBase composition)
			: base(composition)
		{
			Bitmap bitmap = new Bitmap(1, 1);
			bitmap.SetResolution(composition.Context.DpiX, composition.Context.DpiY);
			measureGraphics = Graphics.FromImage(bitmap);
			Prepare(measureGraphics);
		}

		/// <summary>
		/// The graphics that text is measured on when no page is open.
		/// </summary>
		internal Graphics MeasureGraphics
		{
			get { return measureGraphics; }
		}

		/// <summary>
		/// The graphics of the open page, or null between pages.
		/// </summary>
		internal Graphics PageGraphics
		{
			get { return pageGraphics; }
			set
			{
				pageGraphics = value;
				if (null != value)
				{
					Prepare(value);
				}
			}
		}

		void Prepare(Graphics graphics)
		{
			graphics.PageUnit = GraphicsUnit.Pixel;
			graphics.ScaleTransform(composition.Context.DpiX / 25.4f, composition.Context.DpiY / 25.4f);
			graphics.SmoothingMode = SmoothingMode.AntiAlias;
			graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
		}

		internal override SizeF MeasureString(string text, Font font, SizeF layoutArea)
		{
			// Keeps the layout height finite for GDI+.
			SizeF area = new SizeF(layoutArea.Width, Math.Min(layoutArea.Height, 100000f));
			using (StringFormat format = CreateFormat(font))
			{
				return (pageGraphics ?? measureGraphics).MeasureString(text, GetFont(font), area, format);
			}
		}

		protected override void DrawString(string text, Font font, RectangleF pageRectangle)
		{
			using (StringFormat format = CreateFormat(font))
			using (Brush brush = new SolidBrush(font.Color))
			{
				pageGraphics.DrawString(text, GetFont(font), brush, pageRectangle, format);
			}
		}

		protected override void DrawImage(Image image, RectangleF destination, RectangleF clip)
		{
			GraphicsState state = pageGraphics.Save();
			pageGraphics.IntersectClip(clip);
			pageGraphics.DrawImage(image, destination);
			pageGraphics.Restore(state);
		}

		protected override void FillRectangle(Color color, RectangleF pageRectangle)
		{
			using (Brush brush = new SolidBrush(color))
			{
				pageGraphics.FillRectangle(brush, pageRectangle);
			}
		}

		protected override void DrawLine(Color color, float width, BorderType style, PointF from, PointF to)
		{
			using (Pen pen = new Pen(color, width))
			{
				if (BorderType.Dashed == style)
					pen.DashStyle = DashStyle.Dash;
				else if (BorderType.Dotted == style)
					pen.DashStyle = DashStyle.Dot;
				pageGraphics.DrawLine(pen, from, to);
			}
		}

		internal override void DrawPath(Pen pen, Brush brush, GraphicsPath path)
		{
			pageGraphics.FillPath(brush, path);
			pageGraphics.DrawPath(pen, path);
		}

		internal override void SetClip(RectangleF pageRectangle)
		{
			pageGraphics.SetClip(pageRectangle);
		}

		static StringFormat CreateFormat(Font font)
		{
			StringFormat format = new StringFormat();
			format.Alignment = HorizontalAlign.Center == font.TextAlign ? StringAlignment.Center :
				HorizontalAlign.Right == font.TextAlign ? StringAlignment.Far : StringAlignment.Near;
			format.LineAlignment = VerticalAlign.Middle == font.VerticalAlign ? StringAlignment.Center :
				VerticalAlign.Bottom == font.VerticalAlign ? StringAlignment.Far : StringAlignment.Near;
			if (!font.WordWrap)
			{
				format.FormatFlags |= StringFormatFlags.NoWrap;
			}
			return format;
		}

		/// <summary>
		/// The GDI+ font in world units (millimetres); a family that is not installed falls back
		/// to DejaVu Sans.
		/// </summary>
		internal System.Drawing.Font GetFont(Font font)
		{
			string key = font.Name + "|" + font.Size + "|" + (int)font.Style;
			System.Drawing.Font gdiFont;
			if (!fonts.TryGetValue(key, out gdiFont))
			{
				string family = IsInstalled(font.Name) ? font.Name : FallbackFamily;
				gdiFont = new System.Drawing.Font(family, font.Size * 25.4f / 72f, font.Style, GraphicsUnit.World);
				fonts.Add(key, gdiFont);
			}
			return gdiFont;
		}

		static bool IsInstalled(string family)
		{
			if (null == installedFamilies)
			{
				HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				using (InstalledFontCollection collection = new InstalledFontCollection())
				{
					foreach (FontFamily installed in collection.Families)
						names.Add(installed.Name);
				}
				installedFamilies = names;
			}
			return null != family && installedFamilies.Contains(family);
		}
	}
}
