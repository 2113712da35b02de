/*
 * Base for rendering items that have no processing source, since its constructor passes null as
 * the source; PageBreak builds on it.
 */
namespace Telerik.Reporting.ImageRendering
{
	/// <summary>
	/// Summary description for DummyRenderingItem.
	/// </summary>
	abstract class DummyRenderingItem : RenderingItemBase
    {
        protected DummyRenderingItem(RenderingItemBase parent, CompositionBase composition)
            : base(null, parent, composition)
        { }
    }
}
