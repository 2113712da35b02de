/*
 * Detail band section; it adds nothing to ReportSection beyond passing its constructor arguments
 * through.
 */
namespace Telerik.Reporting.ImageRendering
{
    class DetailSection : ReportSection
    {
        public DetailSection(Telerik.Reporting.Processing.ReportItemBase source, RenderingItemBase parent, CompositionBase composition)
            : base(source, parent, composition)
        { }
    }
}
