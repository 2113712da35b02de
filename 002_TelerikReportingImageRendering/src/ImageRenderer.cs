/*
 * Shared paging driver for image-style output, plus the IMAGE extension built on it. ProcessPages
 * measures the rendering-item tree vertically once for each vertical page. It then measures, and
 * optionally draws, each horizontal page the composition offers. It stops when the report is done
 * or the requested page range runs out. ImageReport first runs a layout-only pass, then resets the
 * composition and builds a new item tree for the drawing pass, limited to the context's page
 * range.
 */
using System;
using System.Collections;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

using Telerik.Reporting.Processing;
using Telerik.Reporting.ImageRendering;
using Telerik.Reporting.Interfaces.Attributes;
using Telerik.Reporting.Drawing;

namespace Telerik.Reporting.ImageRendering
{
    public abstract class ImageRendererBase : Telerik.Reporting.Processing.IRenderingExtension
    {
        protected abstract bool RenderReport(Processing.Report report, Hashtable deviceInfo,
            CreateStream createStreamCallback, EvaluateHeaderFooterExpressions evalHeaderFooterCallback);


        #region IRenderingExtension Members

        bool IRenderingExtension.Render(Processing.Report report,
            Hashtable renderingContext,
            Hashtable deviceInfo, 
            CreateStream createStreamCallback,
            EvaluateHeaderFooterExpressions evalHeaderFooterCallback)
        {
            return this.RenderReport(report, deviceInfo, createStreamCallback, evalHeaderFooterCallback);
        }

        #endregion

        #region ReportRendering

        internal void ProcessPages(CompositionBase composition, RenderingItemBase report, 
            CreateStream createStreamCallback, EvaluateHeaderFooterExpressions evalHeaderFooterCallback,
            int startPage, int endPage, bool render)
        {
			
            composition.RenderingReport = (Report)report;
            // The source's BeginRender is consulted only when drawing; a false result stops
            // rendering with an exception.
            if (render)
            {
                if (!report.Source.BeginRender())
                    throw new Exception("Rendering aborted by user.");
            }
            ((Report)report).EvalHeaderFooterCallback = evalHeaderFooterCallback;

            float childMaximumDistance = 0;
            float distanceToPrevious = 0;

            composition.NewVerticalPage();
            // startPage 0 means no range: endPage is then ignored and every page runs. Otherwise,
            // with endPage 3, the loop stops once PageNumber reaches 3.
            while (!report.Done && (0 == startPage || composition.PageNumber + 1 <= endPage))
            {
				composition.NextHorizontalPage();
                report.NewVerticalPage();
                // Vertical measurement happens once per vertical page; the horizontal pass below
                // repeats for each horizontal slice of it.
                report.CalculatePage(CompositionBase.Orientation.Vertical, out childMaximumDistance, out distanceToPrevious );
                do
                {
                    report.NewHorizontalPage();
					
                    report.CalculatePage(CompositionBase.Orientation.Horizontal, out childMaximumDistance, out distanceToPrevious);

                    // The slice width is the children's extent plus the distance before them.
                    composition.SetCalculatedWidth(childMaximumDistance + distanceToPrevious);

                    if (render)
                    {
                        composition.MarkPageNonEmpty();

                        report.RenderToPage(report.Measurements);

                        composition.SendPhysicalPages();
                    }
                }
                while (composition.NextHorizontalPage());

                composition.NewVerticalPage();
            }

            // PageCount is set only when the whole report was laid out, not when the page range
            // cut the loop short.
            if (report.Done)
            {
                composition.PageCount = composition.PageNumber;

                if (render)
                {
                    report.Source.EndRender();
                }
            }
        }

        #endregion
    }

    [ExtensionNameAttribute("IMAGE")]
    [ExtensionLocalizedDescriptionAttribute("Description")]
    public class ImageReport : ImageRendererBase
    {
        protected override bool RenderReport(Processing.Report report, Hashtable deviceInfo,
            CreateStream createStreamCallback, EvaluateHeaderFooterExpressions evalHeaderFooterCallback)
        {
            CompositionGdi composition = new CompositionGdi(report, deviceInfo, createStreamCallback);

			bool preprocessPages = true;
			if(preprocessPages)
			{
				// Layout-only pass over all pages with graphics not streamed. The drawing pass
				// needs a new tree because this one ends marked done.
				composition.GraphicsStreamed = false;
				ProcessPages(composition, RenderingItemFactory.CreateItem(report, null, composition), createStreamCallback, evalHeaderFooterCallback, 0, 0, false);
				composition.Reset();
				composition.GraphicsStreamed = true;
			}

            ProcessPages(composition, RenderingItemFactory.CreateItem(report, null, composition),
                createStreamCallback, evalHeaderFooterCallback, composition.Context.StartPage, composition.Context.EndPage, true);

            composition.End();

            return true;
        }
    }
}
