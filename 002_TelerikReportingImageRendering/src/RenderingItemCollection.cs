/*
 * Builds the ordered child list of a rendering item from its processing source. For a report it
 * stacks the report header, each group tree and the report footer using a running top. For any
 * other source it creates one rendering item per child. Each child goes through AddItem, which
 * surrounds it with PageBreak items when it asks for a break at its start or end, and passes the
 * forced-break flag up to the parent.
 */
using System.Collections.Generic;

namespace Telerik.Reporting.ImageRendering
{
	using Telerik.Reporting.Processing;
	class RenderingItemCollection : List<RenderingItemBase>
    {
        public static RenderingItemCollection Create(ReportItemBase source, RenderingItemBase parent, CompositionBase composition)
        {
            RenderingItemCollection collection = new RenderingItemCollection();

            // A null source, or one without items, yields an empty collection rather than null.
            if (null != source && source.Items.Count > 0)
            {
                if (source is Processing.Report)
                {
                    Fill(collection, (Processing.Report)source, parent, composition);
                }
                else
                {
                    Fill(collection, source, parent, composition);
                }
            }

            return collection;
        }

        private static void Fill(RenderingItemCollection collection, Processing.Report source, RenderingItemBase parent,
            CompositionBase composition)
        {
            float top = 0.0F;

            collection.AddSection(source.ReportHeader, parent, composition, ref top);

            foreach (Telerik.Reporting.Processing.Group group in source.Groups)
            {
                collection.AddItem(collection.AddGroup(group, parent, composition, ref top), parent, composition);
            }

            collection.AddSection(source.ReportFooter, parent, composition, ref top);
        }

        private static void Fill(RenderingItemCollection collection, ReportItemBase source, RenderingItemBase parent,
           CompositionBase composition)
        {
            foreach( ReportItemBase childSource in source.Items)
            {
                RenderingItemBase item = RenderingItemFactory.CreateItem(childSource, parent, composition);
                if( source is ReportItem)
                {
                    // "first level" items are children of _ReportBase, _SectionBase and _ReportItem
                    // The last type needs an adjustment. In order to be rendered correctly they should 
                    // be shifted down by the top of the parent item because their Measurements.Top value is relative to the parent item
                    item.MoveDown(parent.Measurements.Top);
                }
                
                collection.AddItem(item, parent, composition);
            }			
        }
		
		/// <summary>
		/// Lays out a group's children top to bottom from 0: header, then subgroups if there are
		/// any, otherwise details, then footer. Example: header 10, three details of 20 and footer
		/// 5 give tops 0, 10, 30, 50, 70 and group height 75, which is added to the caller's top.
		/// </summary>
		Group AddGroup( Telerik.Reporting.Processing.Group group, RenderingItemBase parent, CompositionBase composition, ref float top)
		{
			Group groupItem = new Group( group, parent, composition);
            groupItem.MoveDownTo(top);
			
			float maxChildBottom = 0.0F;
			
			RenderingItemBase groupChild = null;
			if( null != group.GroupHeader)
			{
                groupChild = RenderingItemFactory.CreateItem(group.GroupHeader, groupItem, composition);
				groupItem.Items.AddItem(groupChild, groupItem, composition);
				groupChild.MoveDownTo(maxChildBottom);
				maxChildBottom += groupChild.Measurements.Height;
				groupItem.Header = (GroupSection)groupChild;
			}
			
			if( group.SubGroups.Count > 0)
			{
				foreach( Telerik.Reporting.Processing.Group subGroup in group.SubGroups)
				{
					// maxChildBottom is passed by ref, so each subgroup's height advances the
					// running position for the next subgroup and for the footer.
					groupItem.Items.AddItem(AddGroup( subGroup, groupItem, composition, ref maxChildBottom), groupItem, composition);
				}
			}
			else if( group.Details.Count > 0)
			{
				foreach( Telerik.Reporting.Processing.DetailSection detailSection in group.Details)
				{
					groupChild = RenderingItemFactory.CreateItem(detailSection, groupItem, composition);
                    groupChild.MoveDownTo(maxChildBottom);
					maxChildBottom += groupChild.Measurements.Height;
					groupItem.Items.AddItem(groupChild, groupItem, composition);
				}
			}
			
			if( null != group.GroupFooter)
			{
				groupChild = RenderingItemFactory.CreateItem(group.GroupFooter, groupItem, composition);
				groupChild.MoveDownTo(maxChildBottom);
				groupItem.Items.AddItem(groupChild, groupItem, composition);
				maxChildBottom += groupChild.Measurements.Height;
				groupItem.Footer = (GroupSection)groupChild;
			}
			
			groupItem.Measurements.Height = maxChildBottom;

			// Initialize is called once all children and the final height are in place.
			groupItem.Initialize();
			top += groupItem.Measurements.Height;

			return groupItem;
		}

		void AddSection(Telerik.Reporting.Processing.ReportItemBase item, RenderingItemBase parent, CompositionBase composition, ref float top)
		{
			RenderingItemBase section = RenderingItemFactory.CreateItem(item, parent, composition);
			// A null source makes the factory return null; the section is then skipped and top
			// stays unchanged.
			if (null != section)
			{
				section.MoveDownTo(top);
				top += section.Measurements.Height;
				AddItem( section, parent, composition);
			}
		}

		void AddItem( RenderingItemBase item, RenderingItemBase parent, CompositionBase composition)
		{
			// Page breaks are placed at the item's Top and Bottom as they stand at the time of
			// this call.
			if( item.ShouldPageBreakAtStart)
			{
				this.Add( CreatePageBreak( parent, composition, item.Measurements.Top));
			}

			this.Add( item);

			if ( item.ShouldPageBreakAtEnd)
			{
				this.Add( CreatePageBreak( parent, composition, item.Measurements.Bottom));
			}
			
			// Ors the child's flag into the parent's, so a forced break lower in the tree is
			// passed upward.
			parent.Measurements.HasForcedPageBreak |= item.Measurements.HasForcedPageBreak;
		}

		/// <summary>
		/// Creates a break item at the given top and marks the parent as having a forced break.
		/// </summary>
		PageBreak CreatePageBreak( RenderingItemBase parent, CompositionBase composition, float top)
		{
			PageBreak pageBreak = new PageBreak( parent, composition);
			pageBreak.Measurements.Top = top;
			
			parent.Measurements.HasForcedPageBreak = true;
			
			return pageBreak;
		}
	}
}
