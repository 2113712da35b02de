/*
 * Container item for a processing panel; it adds nothing to ContainerItem beyond passing its
 * constructor arguments through.
 */
namespace Telerik.Reporting.ImageRendering
{	
	/// <summary>
	/// Summary description for Panel.
	/// </summary>
	class Panel : ContainerItem
    {
        public Panel(Telerik.Reporting.Processing.ReportItemBase source, RenderingItemBase parent, CompositionBase composition)
            : base(source, parent, composition)
        { }
    }
}
