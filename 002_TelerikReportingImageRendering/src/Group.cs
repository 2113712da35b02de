/*
 * Lays out a report group as a container holding its header, its subgroups or details, and its
 * footer, and applies the group's keep-together setting during paging. CalculateItemMeasurement
 * first fits the group's top and height to its children. It then asks KeepTogether whether the
 * whole group must move to the next page. If it need not, the LastDetail rule may push the last
 * detail down so it stays with the footer. In either case the saved state is restored and an
 * Adjustments request is returned instead of null. The group draws nothing of its own.
 */
using System;

namespace Telerik.Reporting.ImageRendering
{
	/// <summary>
	/// Summary description for Group.
	/// </summary>
	class Group : RenderingItemContainer
    {
        /// <summary>
        /// Processing group; only its GroupKeepTogether value is read here, through the
        /// groupKeepTogether property.
        /// </summary>
        Telerik.Reporting.Processing.Group group;

        GroupSection header;
        
        GroupSection footer;

        /// <summary>
        /// First and last detail items used by the FirstDetail and LastDetail keep-together rules;
        /// while they are null those rules never apply.
        /// </summary>
        RenderingItemBase firstDetail;

        RenderingItemBase lastDetail;

        internal GroupSection Header
        {
            get
            {
                return header;
            }
            set
            {
                header = value;
            }
        }
        
        internal GroupSection Footer
        {
            get
            {
                return footer;
            }
            set
            {
                footer = value;
            }
        }

        internal RenderingItemBase FirstDetail
        {
            get
            {
                return firstDetail;
            }
            set
            {
                firstDetail = value;
            }
        }
        
        internal RenderingItemBase LastDetail
        {
            get
            {
                return lastDetail;
            }
            set
            {
                lastDetail = value;
            }
        }

        /// <summary>
        /// Read from the processing group on each access rather than cached.
        /// </summary>
        GroupKeepTogether groupKeepTogether
        {
            get
            {
                return group.GroupKeepTogether;
            }
        }

        private bool keptTogether = false;

        internal Group(Telerik.Reporting.Processing.Group group,
            RenderingItemBase parent, CompositionBase composition)
            : base(null, parent, composition)
        {
            this.group = group;

            // A report wider than a page will break if group has no width
            Measurements.Width = 0.01f;
            // Both sizes are placeholders: AddGroup overwrites Height with the summed heights of
            // the children.
            Measurements.Height = 0.01f;
        }

        internal override void NewVerticalPage()
        {
            base.NewVerticalPage();

            // A footer left OutOfFlow or TopOfPageOutOfFlow on the previous page goes back to
            // normal flow with its offset cleared, and is placed right under the second-to-last
            // child.
            if (footer != null &&
                (Measurement.State.OutOfFlow == footer.Measurements.VerticalState ||
                Measurement.State.TopOfPageOutOfFlow == footer.Measurements.VerticalState))
            {
                footer.Measurements.VerticalState = Measurement.State.Normal;
                footer.Measurements.VerticalStateOffset = 0.0f;
                footer.MoveDownTo(items[items.Count - 2].Measurements.Bottom);
            }
        }
        
        /// <summary>
        /// Vertical example: group Top 10, first child Top 12, children extent 50 gives Top 12 with
        /// DeltaY up by 2, then extent 48 and Height 48. A first child that is out of flow causes
        /// no top shift. Returns an Adjustments request when paging must move something, otherwise
        /// null.
        /// </summary>
        protected override Adjustments CalculateItemMeasurement(
            CompositionBase.Orientation orientation,
            float childrenMaximumDistance,
            ItemState savedState,
            Adjustments adjustments)
        {
            /// Fix distance between the beginning of the group 
            /// and the beginning of the group child 
            if (items != null && items.Count > 0)
            {
                if (CompositionBase.Orientation.Vertical == orientation)
                {
                    float top = 0.0f;

                    RenderingItemBase firstItem = items[0];
                    if (firstItem.Measurements.VerticalState != Measurement.State.OutOfFlow &&
                        firstItem.Measurements.VerticalState != Measurement.State.TopOfPageOutOfFlow)
                    {
                        if (Math.Abs(firstItem.Measurements.Top - this.Measurements.Top) > .01)
                        {
                            top = firstItem.Measurements.Top - this.Measurements.Top;
                            this.Measurements.DeltaY += top;
                            this.Measurements.Top = firstItem.Measurements.Top;
                        }
                    }

                    childrenMaximumDistance -= top;    // Compensate distance shift                

                    // DeltaY takes the height change before Height is replaced; for example, 40 to
                    // 48 adds 8.
                    this.Measurements.DeltaY += childrenMaximumDistance - this.Measurements.Height;
                    this.Measurements.Height = childrenMaximumDistance;
                }
            }

            base.CalculateItemMeasurement(orientation, childrenMaximumDistance, savedState, adjustments);

            // Keep-together rules run only when the processing group asks for one; with None the
            // layout stays as computed.
            if (!(groupKeepTogether == GroupKeepTogether.None))
            {
                float adjustment = KeepTogether(orientation);
                if (0.0f != adjustment)
                {
                    // The saved state is restored before the caller is asked to shift this group
                    // down by the returned distance.
                    return RestoreAndAdjust(savedState, new Adjustments(new Adjustment(this, adjustment)), orientation);
                }
                else if (CompositionBase.Orientation.Vertical == orientation &&
                    groupKeepTogether == GroupKeepTogether.LastDetail &&
                    this.lastDetail != null &&
                    this.lastDetail.Measurements.Visible && 
                    this.footer != null && this.footer.Measurements.Visible)
                {
                    Measurement.Placement footerPosition = this.footer.Measurements.VerticalPosition(composition);
                    Measurement.Placement lastDetailPosition = this.lastDetail.Measurements.VerticalPosition(composition);
                    // When the last detail fits on or starts on this page and the footer starts on
                    // it or lies below it, the last detail is sent to the top of the next page so
                    // it goes with the footer.
                    if ((Measurement.Placement.InPage == lastDetailPosition || Measurement.Placement.Starts == lastDetailPosition)
                     && (Measurement.Placement.Starts == footerPosition || Measurement.Placement.Below == footerPosition))
                    {
                        return RestoreAndAdjust(savedState, new Adjustments(new Adjustment(this.lastDetail, Measurement.State.MoveToTopOfNextPage)), orientation);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns how far the group must move down to start on the next page, or 0. Only body-area
        /// layout is considered, and horizontal requests go to the base class.
        /// </summary>
        internal override float KeepTogether(CompositionBase.Orientation orientation)
        {
            if (CompositionBase.PageArea.Body != composition.CurrentPageArea)
                return 0;

            if (CompositionBase.Orientation.Vertical == orientation)
            {
                // Example: CurrentBottom 270 and group Top 250 give 20, which moves the group's
                // top onto the page bottom.
                if (ShouldMoveToNextPage)
                {
                    // The body bottom may not one the render page.
                    // for now (i.e. when the group goes to the next page) it should be equal to the body bottom
                    return composition.CurrentBottom - Measurements.Top;
                }
            }
            else
            {
                return base.KeepTogether(orientation);
            }

            return 0.0f;
        }

        /// <summary>
        /// A group has no visual of its own: these hooks report true and draw no background.
        /// </summary>
        protected override bool ShouldRenderToPage(Measurement parentClipBorder)
        {
            return true;
        }

        protected override void RenderBackground(Measurement parentClipBorder)
        {
        }

        protected override bool BeginRender(Measurement parentClipBorder)
        {
            return true;
        }

        protected override void EndRender(Measurement parentClipBorder)
        {
        }

        /// <summary>
        /// True when the group starts on this page but runs past its bottom, is not already at the
        /// page top, has no forced break and keptTogether is false. In that case WholeGroup always
        /// moves it, and FirstDetail moves it only when the visible first detail starts on this
        /// page or lies below it.
        /// </summary>
        bool ShouldMoveToNextPage
        {
            get
            {
                if (Measurement.Placement.Starts == Measurements.VerticalPosition(composition) &&
                    this.Measurements.Top != composition.CurrentTop &&
                    !Measurements.HasForcedPageBreak && !keptTogether)
                {
                    if (GroupKeepTogether.WholeGroup == groupKeepTogether)
                    {
                        return true;
                    }

                    if (GroupKeepTogether.FirstDetail == groupKeepTogether &&
                        firstDetail != null && firstDetail.Measurements.Visible)
                    {
                        Measurement.Placement position = firstDetail.Measurements.VerticalPosition(composition);

                        return Measurement.Placement.Starts == position || Measurement.Placement.Below == position;
                    }
                }

                return false;
            }
        }
    }
}
