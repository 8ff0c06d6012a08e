/*
 * Records moving an item to a new z-order slot in a container, addressed to the container's GUID.
 * The constructor reads the item's current order from the container, so it must be built before
 * the container reorders anything; Perform and Reverse look the item up by GUID and call
 * SetOrderForItem with the new or old slot.
 */
using System;
using UISketch.Changes;
using UISketch.Changes.Interface;

namespace UISketch.Model.Changes
{
    sealed class ItemOrderChange :
        IChange
    {
        Guid m_ContainerIdentifier;
        Guid m_ItemIdentifier;
        int m_OldOrder;
        int m_NewOrder;

        public ItemOrderChange(
            ISketchItemContainer container,
            ISketchItem orderedItem,
            int newOrder)
        {
            if (container == null)
                throw new ArgumentNullException("container");

            if (orderedItem == null)
                throw new ArgumentNullException("orderedItem");
            

            m_ContainerIdentifier = container.ChangeIdentifier;
            m_ItemIdentifier = orderedItem.ChangeIdentifier;
            m_OldOrder = container.OrderForItem(orderedItem);
            m_NewOrder = newOrder;
        }

        #region IChange Members

        public bool Empty
        {
            get { return false; }
        }

        public object Key
        {
            get { return null; }
        }

        public Guid Target
        {
            get { return m_ContainerIdentifier; }
        }

        /// <summary>
        /// Checks the item's GUID against the container rather than the container's own GUID.
        /// </summary>
        public bool CanApplyTo(IChangeable target, IChangeOracle oracle)
        {
            var container = target as ISketchItemContainer;
            if (container == null)
                return false;
            return ChangeHelper.ContainsChange(container, m_ItemIdentifier, oracle);
        }

        public void Perform(IChangeable target, IChangeOracle oracle)
        {
            var container = target as ISketchItemContainer;
            if (container == null)
                return;
            // Perform and Reverse do nothing if the target is not a container or the item cannot
            // be found.
            var item = oracle.FindTarget(m_ItemIdentifier) as ISketchItem;
            if (item == null)
                return;
            // SetOrderForItem reads a value as an insertion point before removal and lowers it by
            // one when moving the item later. The new order is such a point; the old order is the
            // item's index, so Reverse moving the item later passes the point after it.
            container.SetOrderForItem(item, m_NewOrder);
        }

        public void Reverse(IChangeable target, IChangeOracle oracle)
        {
            var container = target as ISketchItemContainer;
            if (container == null)
                return;
            var item = oracle.FindTarget(m_ItemIdentifier) as ISketchItem;
            if (item == null)
                return;
            // Example: items A, B, C with C moved from 2 to 0 gives C, A, B; reversing passes 3,
            // which SetOrderForItem lowers to 2, restoring A, B, C. Moving A from 0 to 3 gives B,
            // C, A and reverses by passing 0.
            container.SetOrderForItem(item, m_NewOrder < m_OldOrder ? m_OldOrder + 1 : m_OldOrder);
        }

        #endregion

        public override string ToString()
        {
            return string.Format("Ordering ({0} <=> {1}", m_OldOrder, m_NewOrder);
        }
    }
}
