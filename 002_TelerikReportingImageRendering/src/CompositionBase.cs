using System;
using System.Collections;
using System.Drawing;

using Telerik.Reporting.Processing;

namespace Telerik.Reporting.ImageRendering
{
	/// <summary>
	/// Cuts the laid-out report into physical pages. The layout is in millimetres in report
	/// coordinates: the body of each vertical page is the band CurrentTop..CurrentBottom, of each
	/// horizontal page CurrentLeft..CurrentRight, and the page header and footer get bands of their
	/// own just above and below the body band. Every page reserves room for the page header and
	/// footer. An output derives from this class and implements CreateCanvas (its canvas),
	/// BeginPhysicalPage (start drawing a page of Context.PaperWidth x Context.PaperHeight mm) and
	/// EndPhysicalPage (finish the page and, when told to, send it through CreateStreamCallback);
	/// End finishes the document.
	/// </summary>
	internal abstract class CompositionBase
	{
		internal enum Orientation
		{
			Vertical,
			Horizontal
		}

		internal enum PageArea
		{
			Header,
			Body,
			Footer
		}

		Telerik.Reporting.Processing.Report report;
		CreateStream createStreamCallback;
		CompositionContext context;
		UnitConverter unitConverter = new UnitConverter();
		CanvasBase canvas;
		Report renderingReport;
		bool graphicsStreamed = true;
		PageArea currentPageArea = PageArea.Body;
		int pageNumber;
		int pageCount;
		bool verticalStarted;
		bool horizontalStarted;
		bool pageOpen;
		float bodyTop;
		float bodyHeight;
		float left;
		float calculatedWidth;
		float headerHeight;
		float footerHeight;

		protected CompositionBase(Telerik.Reporting.Processing.Report report, Hashtable deviceInfo, CreateStream createStreamCallback)
		{
			this.report = report;
			this.createStreamCallback = createStreamCallback;
			this.context = new CompositionContext(report, deviceInfo);
		}

		#region properties

		internal Telerik.Reporting.Processing.Report Report
		{
			get { return report; }
		}

		internal CreateStream CreateStreamCallback
		{
			get { return createStreamCallback; }
		}

		internal CompositionContext Context
		{
			get { return context; }
		}

		internal UnitConverter UnitConverter
		{
			get { return unitConverter; }
		}

		/// <summary>
		/// Made on first use, so that text can be measured before any page is drawn.
		/// </summary>
		internal CanvasBase Canvas
		{
			get
			{
				if (null == canvas)
				{
					canvas = CreateCanvas();
				}
				return canvas;
			}
		}

		internal Report RenderingReport
		{
			get { return renderingReport; }
			set { renderingReport = value; }
		}

		/// <summary>
		/// False for the pass that only counts pages: nothing is drawn or sent then.
		/// </summary>
		internal bool GraphicsStreamed
		{
			get { return graphicsStreamed; }
			set { graphicsStreamed = value; }
		}

		/// <summary>
		/// The number of the page being laid out, from 1; the pages done so far between pages.
		/// </summary>
		internal int PageNumber
		{
			get { return pageNumber; }
		}

		/// <summary>
		/// Known once a whole pass has run; 0 before.
		/// </summary>
		internal int PageCount
		{
			get { return pageCount; }
			set { pageCount = value; }
		}

		internal PageArea CurrentPageArea
		{
			get { return currentPageArea; }
			set
			{
				currentPageArea = value;
				ClipToCurrentArea();
			}
		}

		internal float CurrentTop
		{
			get
			{
				switch (currentPageArea)
				{
					case PageArea.Header:
						return bodyTop - headerHeight;
					case PageArea.Footer:
						return bodyTop + bodyHeight;
					default:
						return bodyTop;
				}
			}
		}

		internal float CurrentBottom
		{
			get
			{
				switch (currentPageArea)
				{
					case PageArea.Header:
						return bodyTop;
					case PageArea.Footer:
						return bodyTop + bodyHeight + footerHeight;
					default:
						return bodyTop + bodyHeight;
				}
			}
		}

		internal float CurrentLeft
		{
			get { return left; }
		}

		internal float CurrentRight
		{
			get { return left + context.PageWidth; }
		}

		#endregion

		#region page stepping

		/// <summary>
		/// Moves the body band below the previous one; the next NextHorizontalPage starts the
		/// first horizontal page of it.
		/// </summary>
		internal void NewVerticalPage()
		{
			if (verticalStarted)
			{
				bodyTop += bodyHeight;
			}
			verticalStarted = true;
			headerHeight = SectionHeight(null == renderingReport ? null : renderingReport.PageHeader);
			footerHeight = SectionHeight(null == renderingReport ? null : renderingReport.PageFooter);
			// A band of at least 1 mm keeps the layout moving when the margins take the whole page.
			bodyHeight = Math.Max(1f, context.PageHeight - headerHeight - footerHeight);
			horizontalStarted = false;
			left = 0;
			calculatedWidth = 0;
			currentPageArea = PageArea.Body;
		}

		/// <summary>
		/// Starts the next page of the current vertical page: the first one, then one more for
		/// each page width the laid-out content still reaches. False when none is left.
		/// </summary>
		internal bool NextHorizontalPage()
		{
			if (!horizontalStarted)
			{
				horizontalStarted = true;
			}
			else if (CurrentRight < calculatedWidth - .01f)
			{
				left += context.PageWidth;
			}
			else
			{
				return false;
			}
			pageNumber++;
			return true;
		}

		internal void SetCalculatedWidth(float width)
		{
			calculatedWidth = width;
		}

		/// <summary>
		/// Starts drawing the current page; called before anything is drawn on it.
		/// </summary>
		internal void MarkPageNonEmpty()
		{
			if (graphicsStreamed && !pageOpen)
			{
				BeginPhysicalPage();
				pageOpen = true;
				ClipToCurrentArea();
			}
		}

		/// <summary>
		/// Finishes the current page; it is sent only when it is in the asked page range.
		/// </summary>
		internal void SendPhysicalPages()
		{
			if (pageOpen)
			{
				pageOpen = false;
				EndPhysicalPage(IsInPageRange(pageNumber));
			}
		}

		internal bool IsInPageRange(int page)
		{
			return (0 == context.StartPage || page >= context.StartPage) && (0 == context.EndPage || page <= context.EndPage);
		}

		/// <summary>
		/// Back to the state before the first page, for another pass; the page count stays.
		/// </summary>
		internal virtual void Reset()
		{
			pageNumber = 0;
			verticalStarted = false;
			horizontalStarted = false;
			pageOpen = false;
			bodyTop = 0;
			left = 0;
			calculatedWidth = 0;
			currentPageArea = PageArea.Body;
		}

		/// <summary>
		/// Finishes the output after the last page.
		/// </summary>
		internal virtual void End()
		{
		}

		#endregion

		/// <summary>
		/// Maps a layout rectangle (report coordinates, mm) to the physical page (mm from the
		/// paper's top left corner), margins and page header included.
		/// </summary>
		internal RectangleF RectangleToPhysicalPage(RectangleF rectangle)
		{
			return new RectangleF(
				context.MarginLeft + rectangle.Left - left,
				context.MarginTop + headerHeight + rectangle.Top - bodyTop,
				rectangle.Width,
				rectangle.Height);
		}

		protected abstract CanvasBase CreateCanvas();

		protected abstract void BeginPhysicalPage();

		/// <summary>
		/// Finishes the page begun last; send is false for pages outside the page range.
		/// </summary>
		protected abstract void EndPhysicalPage(bool send);

		void ClipToCurrentArea()
		{
			if (pageOpen)
			{
				Canvas.SetClip(RectangleToPhysicalPage(RectangleF.FromLTRB(CurrentLeft, CurrentTop, CurrentRight, CurrentBottom)));
			}
		}

		static float SectionHeight(PageSection section)
		{
			return null != section && section.Measurements.Visible ? section.Measurements.Height : 0;
		}
	}
}
