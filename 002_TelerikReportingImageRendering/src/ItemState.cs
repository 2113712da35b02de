/*
 * Snapshots and restores an item's layout so a measurement pass can be rolled back; Group hands
 * such a saved state to RestoreAndAdjust. ItemState copies position, size, deltas and raw status
 * flags; padding, VerticalState and VerticalStateOffset are not captured. ContainerItemState adds
 * one snapshot per child, taken through each child's SaveState, and restores them by index.
 */
using System;
using System.Collections.Generic;

namespace Telerik.Reporting.ImageRendering
{
    /// <summary>
    /// Summary description for ItemState.
    /// </summary>
    class ItemState
    {
        float left = 0;
        float top = 0;
        float width = 0;
        float height = 0;
        float deltaX = 0;
        float deltaY = 0;
        uint state = 0;

        internal ItemState()
        { }

        internal virtual void Save(RenderingItemBase item)
        {
            Measurement measurement = item.Measurements;

            left = measurement.Left;
            top = measurement.Top;
            width = measurement.Width;
            height = measurement.Height;
            deltaX = measurement.DeltaX;
            deltaY = measurement.DeltaY;
            // Raw flag bits, so Done, Visible and HasForcedPageBreak come back exactly as saved.
            state = measurement.InternalState;
        }

        internal virtual void Restore(RenderingItemBase item)
        {
            Measurement measurement = item.Measurements;

            measurement.Left = left;
            measurement.Top = top;
            measurement.Width = width;
            measurement.Height = height;
            measurement.DeltaX = deltaX;
            measurement.DeltaY = deltaY;
            measurement.InternalState = state;
        }
    }

    /// <summary>
    /// Summary description for ContainerItemState.
    /// </summary>
    class ContainerItemState : ItemState
    {
        List<ItemState> itemStateList = null;

        public ContainerItemState()
            : base()
        {
        }

        internal override void Save(RenderingItemBase item)
        {
            base.Save(item);

            RenderingItemContainer container = (RenderingItemContainer)item;
            RenderingItemCollection itemList = container.Items;
            // A null or empty item list leaves itemStateList null, so Restore then resets only the
            // container itself.
            if (null != itemList && itemList.Count > 0)
            {
                itemStateList = new List<ItemState>(itemList.Count);
                for (int i = 0; i < itemList.Count; ++i)
                {
                    itemStateList.Add(itemList[i].SaveState());
                }
            }
        }

        internal override void Restore(RenderingItemBase item)
        {
            base.Restore(item);

            RenderingItemContainer container = (RenderingItemContainer)item;
            if (null != this.itemStateList)
            {
                RenderingItemCollection itemList = container.Items;
                // Restores by position, so the container must still hold at least as many items,
                // in the same order, as when saved.
                for (int i = 0; i < itemStateList.Count; ++i)
                {
                    itemStateList[i].Restore(itemList[i]);
                }
            }
        }
    }
}
