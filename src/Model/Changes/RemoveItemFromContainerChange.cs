/*
 * Records removing an item from a container, keeping enough to rebuild it: its type, position,
 * GUIDs and a restore-state change captured from the item. Perform removes the item, found by GUID
 * through the oracle. Reverse adds a new item of the stored type at the stored position, gives it
 * back the old GUIDs and replays the saved state.
 */
using System;
using System.Windows;
using UISketch.Changes;
using UISketch.Changes.Interface;

namespace UISketch.Model.Changes {
	internal sealed class RemoveItemFromContainerChange : IChange {
		#region Private Data (immutable)
		private readonly Guid m_ContainerGuid;
		private readonly Guid m_ItemGuid;
		private readonly Guid m_ExtendedPropsGuid;
		private readonly string m_ItemType;
		private Point m_Position;
		private readonly IChange m_State;

		#endregion

		/// <summary>
		/// Construct a RemoveItemFromContainer change
		/// </summary>
		public RemoveItemFromContainerChange(ISketchItemContainer container, ISketchItem item) {
			if (container == null) throw new ArgumentNullException("container");
			if (item == null) throw new ArgumentNullException("item");
			m_ContainerGuid = container.ChangeIdentifier;
			m_ItemGuid = item.ChangeIdentifier;
			m_ExtendedPropsGuid = item.ExtendedProperties.ChangeIdentifier;
			m_ItemType = item.Type;
			m_Position = item.Position();
			m_State = item.GetRestoreState();
		}

		/// <summary>
		/// MoveItemChange.Split uses this overload, passing values it captured before the move
		/// instead of reading a live item.
		/// </summary>
		public RemoveItemFromContainerChange(Guid containerGuid, Guid itemGuid, Guid extendedPropsGuid, string itemType,
			Point position, IChange restoreState) {
			m_ContainerGuid = containerGuid;
			m_ItemGuid = itemGuid;
			m_ItemType = itemType;
			m_ExtendedPropsGuid = extendedPropsGuid;
			m_State = restoreState;
			m_Position = position;
		}

		#region IChange Members

		public bool Empty {
			get { return false; }
		}

		public object Key {
			get { return null; }
		}

		public Guid Target {
			get { return m_ContainerGuid; }
		}

		public bool CanApplyTo(IChangeable target, IChangeOracle oracle) {
			ISketchItemContainer container = target as ISketchItemContainer;
			if (container == null) return false;
			if (!ChangeHelper.ContainsChange(container, m_ContainerGuid, oracle)) return false;
			return true;
		}

		public void Perform(IChangeable target, IChangeOracle oracle) {
			ISketchItemContainer toApplyTo = target as ISketchItemContainer;
			if (toApplyTo == null) return;
			// The item is looked up by GUID rather than held as an object, so the change still
			// works after the item has been re-created.
			ISketchItem item = oracle.FindTarget(m_ItemGuid) as ISketchItem;
			if (item == null) return;
			toApplyTo.RemoveItem(item);
		}

		public void Reverse(IChangeable target, IChangeOracle oracle) {
			ISketchItemContainer toApplyTo = target as ISketchItemContainer;
			if (toApplyTo == null) return;
			ISketchItem item = toApplyTo.AddItem(m_ItemType, m_Position);
			if (item == null) return;
			// Preserve the guids from before
			item.ChangeIdentifier = oracle.EquivalentGuid(m_ItemGuid);
			item.ExtendedProperties.ChangeIdentifier = oracle.EquivalentGuid(m_ExtendedPropsGuid);
			// The state is replayed only after the GUIDs are set, so it lands on the item under
			// its restored identity.
			m_State.Perform(item, oracle);
		}

		#endregion

		public override string ToString() {
			return string.Format("Remove item of type {0} ( {1} )", m_ItemType, m_State);
		}
	}

}
