/*
 * Page header or footer section. OnFirstPage and OnLastPage read the source's print settings, and
 * both return false when the section has no source.
 */
namespace Telerik.Reporting.ImageRendering
{
	/// <summary>
	/// Summary description for PageSection.
	/// </summary>
	class PageSection : RenderingSection
	{
		internal bool OnFirstPage
		{
            get
            {
                return null != source && ((Telerik.Reporting.Processing.PageSection)this.source).PrintOnFirstPage;
            }
		}

		internal bool OnLastPage
		{
            get
            {
                return null != source && ((Telerik.Reporting.Processing.PageSection)this.source).PrintOnLastPage;
            }
		}

		internal PageSection(Telerik.Reporting.Processing.ReportItemBase source, RenderingItemBase parent, CompositionBase composition)
            : base(source, parent, composition)
        { }
	}
}
