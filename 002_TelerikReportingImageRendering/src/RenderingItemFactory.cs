/*
 * Maps each processing item to its rendering class through a chain of type tests, then initializes
 * the new item before returning it.
 */
using System;

namespace Telerik.Reporting.ImageRendering
{
    static class RenderingItemFactory
    {
        internal static RenderingItemBase CreateItem(Processing.ReportItemBase source, RenderingItemBase parent,
            CompositionBase composition)
        {
            // A null source gives null, which AddSection treats as a missing section.
            if (null == source)
                return null;

            RenderingItemBase value = null;

            // The first matching test wins, so a type that would also pass a later, broader test
            // must be checked above it; this is why ReportSection and ReportSectionBase come after
            // the specific section types.
            if (source is Processing.Report)
            {
                value = new Report(source, parent, composition);
            }
            else if (source is Processing.PageSection)
            {
                value = new PageSection(source, parent, composition);
            }
            else if (source is Processing.DetailSection)
            {
                value = new DetailSection(source, parent, composition);
            }
            else if (source is Processing.GroupSection)
            {
                value = new GroupSection(source, parent, composition);
            }
            else if (source is Processing.ReportSection)
            {
                value = new ReportSection(source, parent, composition);
            }
			else if (source is Processing.ReportSectionBase)
            {
                value = new RenderingSection(source, parent, composition);
            }
            else if (source is Processing.Panel)
            {
                value = new Panel(source, parent, composition);
            }
            else if (source is Processing.TextBox)
            {
                value = new TextBox(source, parent, composition);
            }
            else if (source is Processing.Shape)
            {
                value = new Shape(source, parent, composition);
            }
            else if (source is Processing.PictureBox)
            {
                value = new PictureBox(source, parent, composition);
            }
            else if (source is Processing.SubReport)
            {
                value = new SubReport(source, parent, composition);
            }
            else if (source is Processing.Chart)
            {
                value = new Chart(source, parent, composition);
            }
            else
            {
                // Any other processing item type throws NotImplementedException carrying the
                // type's full name.
                throw new NotImplementedException(source.GetType().FullName);
            }

            // Every item created here is initialized before the caller receives it.
            value.Initialize();
            return value;
        }
    }
}
