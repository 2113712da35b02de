/*
 * Reads the report's page geometry and the renderer's device-info options once, at construction,
 * into fields that are then only read through properties. Sizes are kept in millimetres.
 * UnitConverter turns millimetres into points for drawing, at 72 points per 25.4 mm.
 */
using System;
using System.Collections;
using System.Globalization;

using Telerik.Reporting.Drawing;

namespace Telerik.Reporting.ImageRendering
{
	/// <summary>
	/// Page geometry from the report's page settings (millimetres, landscape applied) and the
	/// device info: OutputFormat (a FormatEncoding name), StartPage and EndPage (0 = all pages),
	/// DpiX and DpiY (DpiY defaults to DpiX, DpiX to 96). A range with only one end set runs from
	/// page 1 or to the last page.
	/// </summary>
	internal class CompositionContext
	{
		float paperWidth;
		float paperHeight;
		float marginLeft;
		float marginTop;
		float marginRight;
		float marginBottom;
		/// <summary>
		/// Both left at 0 means no page range was asked for.
		/// </summary>
		int startPage;
		int endPage;
		float dpiX;
		float dpiY;
		string outputFormat;

		internal CompositionContext(Telerik.Reporting.Processing.Report report, Hashtable deviceInfo)
		{
			PageSettings settings = report.PageSettings;
			SizeU paper = settings.PaperSize;
			paperWidth = (float)paper.Width.ToMillimeters();
			paperHeight = (float)paper.Height.ToMillimeters();
			if (settings.Landscape)
			{
				float width = paperWidth;
				paperWidth = paperHeight;
				paperHeight = width;
			}
			marginLeft = (float)settings.Margins.Left.ToMillimeters();
			marginTop = (float)settings.Margins.Top.ToMillimeters();
			marginRight = (float)settings.Margins.Right.ToMillimeters();
			marginBottom = (float)settings.Margins.Bottom.ToMillimeters();

			startPage = GetInt(deviceInfo, "StartPage", 0);
			endPage = GetInt(deviceInfo, "EndPage", 0);
			// A range is completed only when one end is positive. For example, StartPage 3 alone
			// gives 3 to int.MaxValue, and EndPage 5 alone gives 1 to 5. Negative values with no
			// positive end are kept as they are.
			if (0 < startPage || 0 < endPage)
			{
				startPage = Math.Max(1, startPage);
				endPage = 0 < endPage ? endPage : int.MaxValue;
			}
			dpiX = GetFloat(deviceInfo, "DpiX", 96);
			// dpiX must already be set, because it is the default for DpiY.
			dpiY = GetFloat(deviceInfo, "DpiY", dpiX);
			object format = null == deviceInfo ? null : deviceInfo["OutputFormat"];
			// For example, " png " becomes "PNG". A missing key or a null table gives "PNG".
			outputFormat = null == format ? "PNG" : format.ToString().Trim().ToUpperInvariant();
		}

		internal float PaperWidth
		{
			get { return paperWidth; }
		}

		internal float PaperHeight
		{
			get { return paperHeight; }
		}

		internal float MarginLeft
		{
			get { return marginLeft; }
		}

		internal float MarginTop
		{
			get { return marginTop; }
		}

		/// <summary>
		/// Width and height inside the margins.
		/// </summary>
		internal float PageWidth
		{
			// No check is made, so margins wider than the paper give a negative width.
			get { return paperWidth - marginLeft - marginRight; }
		}

		internal float PageHeight
		{
			get { return paperHeight - marginTop - marginBottom; }
		}

		internal int StartPage
		{
			get { return startPage; }
		}

		internal int EndPage
		{
			get { return endPage; }
		}

		internal float DpiX
		{
			get { return dpiX; }
		}

		internal float DpiY
		{
			get { return dpiY; }
		}

		internal string OutputFormat
		{
			get { return outputFormat; }
		}

		static int GetInt(Hashtable deviceInfo, string key, int defaultValue)
		{
			object value = null == deviceInfo ? null : deviceInfo[key];
			// Converts with the invariant culture. A string such as "3" parses, text that is not a
			// number throws FormatException, and a double is rounded to the nearest integer, ties
			// to even.
			return null == value ? defaultValue : Convert.ToInt32(value, CultureInfo.InvariantCulture);
		}

		static float GetFloat(Hashtable deviceInfo, string key, float defaultValue)
		{
			object value = null == deviceInfo ? null : deviceInfo[key];
			return null == value ? defaultValue : Convert.ToSingle(value, CultureInfo.InvariantCulture);
		}
	}

	internal class UnitConverter
	{
		internal float ToMillimeters(Unit unit)
		{
			return (float)unit.ToMillimeters();
		}

		internal float MillimetersToPoints(float millimeters)
		{
			// 72 points per inch over 25.4 mm per inch. For example, 25.4 mm gives 72 pt and 210
			// mm gives about 595.3 pt.
			return millimeters * 72f / 25.4f;
		}

		internal System.Drawing.RectangleF MillimetersToPoints(System.Drawing.RectangleF rectangle)
		{
			return new System.Drawing.RectangleF(MillimetersToPoints(rectangle.X), MillimetersToPoints(rectangle.Y),
				MillimetersToPoints(rectangle.Width), MillimetersToPoints(rectangle.Height));
		}
	}
}
