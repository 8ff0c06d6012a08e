/*
 * Records the creation of an item inside a container as an undoable, splittable change addressed
 * to the container's GUID. It keeps only GUIDs, the item type and the position, so Perform can
 * recreate the item through the container's AddItem and then give it and its extended properties
 * the GUIDs the oracle maps the originals to, letting later changes aimed at those GUIDs find it.
 * Reverse looks the item up again by GUID and removes it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using UISketch.Model;
using UISketch.Changes;
using UISketch.Changes.Interface;

namespace UISketch.Model.Changes
{
    sealed class AddItemToContainerChange :
        ISplittableChange
    {
        readonly Point m_Position;
        readonly Guid m_ContainerGuid;
        readonly Guid m_NewItemGuid;
        readonly Guid m_ExtendedPropsGuid;
        readonly string m_ItemType;

        /// <summary>
        /// Captures the GUIDs and type from live objects; container and item must both be non-null.
        /// </summary>
        public AddItemToContainerChange(
            ISketchItemContainer container,
            ISketchItem newItem,
            Point newItemPos)
        {
            if (container == null)
                throw new ArgumentNullException("container");
            if (newItem == null)
                throw new ArgumentNullException("newItem");

            m_ContainerGuid = container.ChangeIdentifier;
            m_NewItemGuid = newItem.ChangeIdentifier;
            m_ExtendedPropsGuid = newItem.ExtendedProperties.ChangeIdentifier;
            m_ItemType = newItem.Type;
            m_Position = newItemPos;
        }

        /// <summary>
        /// Builds the same change from stored values, with no live container or item needed.
        /// </summary>
        public AddItemToContainerChange(
            Guid containerGuid,
            Guid newItemGuid,
            Guid extendedPropertiesGuid,
            string itemType,
            Point newItemPos)
        {
            m_ContainerGuid = containerGuid;
            m_NewItemGuid = newItemGuid;
            m_ItemType = itemType;
            m_ExtendedPropsGuid = extendedPropertiesGuid;
            m_Position = newItemPos;
        }

        #region IChange Members

        /// <summary>
        /// Always non-empty and carries no key.
        /// </summary>
        public bool Empty { get { return false; } }

        public object Key
        {
            get { return null; }
        }

        public Guid Target
        {
            get { return m_ContainerGuid; }
        }

        /// <summary>
        /// Only containers qualify; whether this one matches the recorded container GUID is decided
        /// by ChangeHelper.ContainsChange with the oracle.
        /// </summary>
        public bool CanApplyTo(IChangeable target, IChangeOracle oracle)
        {
            var container = target as ISketchItemContainer;
            if (container == null)
                return false;
            return ChangeHelper.ContainsChange(
                container,
                m_ContainerGuid,
                oracle);
        }

        public void Perform(IChangeable target, IChangeOracle oracle)
        {
            var container = target as ISketchItemContainer;
            if (container == null)
                return;
            // AddItem gives the item a new page identifier and, on a SketchPage, records its own
            // AddItemToContainerChange; the two assignments below then replace the item's GUIDs.
            var item = container.AddItem(m_ItemType, m_Position);
            item.ChangeIdentifier = oracle.EquivalentGuid(m_NewItemGuid);
            item.ExtendedProperties.ChangeIdentifier = oracle.EquivalentGuid(m_ExtendedPropsGuid);

        }

        /// <summary>
        /// Does nothing if the created item can no longer be found. The item is removed from the
        /// container that holds it now, which differs from the target once it has been moved.
        /// </summary>
        public void Reverse(IChangeable target, IChangeOracle oracle)
        {
            var container = target as ISketchItemContainer;
            if (container == null)
                return;
            var item = oracle.FindTarget(m_NewItemGuid) as ISketchItem;
            if (item == null)
                return;
            item.Container.RemoveItem(item);
        }

        /// <summary>
        /// The creation goes with the item it adds, so undoing it for that item removes the item.
        /// </summary>
        public IChange[] Split(ICollection<Guid> targets, IChangeEquivalenceMap remap)
        {
            // Example: when targets hold the item's remapped GUID, the whole change comes back as
            // one element; otherwise the result is null, not an empty array.
            Guid item = m_NewItemGuid;
            if (remap != null)
                item = remap.EquivalentGuid(item);
            if (!targets.Contains(item))
                return null;
            return new IChange[] { this };
        }

        #endregion

        public override string ToString()
        {
            return string.Format("Add new {0}", m_ItemType);
        }
    }
}
