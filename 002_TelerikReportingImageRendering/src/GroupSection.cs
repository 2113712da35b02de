/*
 * Group header or footer section; OnEveryPage reads PrintOnEveryPage from a source that
 * RenderingItemFactory supplies as a processing GroupSection.
 */
namespace Telerik.Reporting.ImageRendering
{
	/// <summary>
	/// Summary description for GroupSection.
	/// </summary>
	class GroupSection : ReportSection
	{
		internal bool OnEveryPage
		{
            get
            {
                return ((Telerik.Reporting.Processing.GroupSection)this.source).PrintOnEveryPage;
            }
		}

        internal GroupSection(Telerik.Reporting.Processing.ReportItemBase source, RenderingItemBase parent, CompositionBase composition)
            : base(source, parent, composition)
        { }
	}
}
