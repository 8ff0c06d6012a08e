/*
 * Records moving a sketch item from one container to another, together with an identifier change
 * that gives the item new GUIDs at its destination. The constructor copies everything it needs
 * from the item before the move: its source container, type, position, extended-properties GUID
 * and restore state. Perform and Reverse look up the container and item through the oracle, move
 * the item, then apply or undo the identifier change. When only one of the two containers is being
 * targeted, Split rebuilds the move as a removal plus a fresh add.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using UISketch.Changes;
using UISketch.Changes.Interface;

namespace UISketch.Model.Changes {
	internal sealed class MoveItemChange : ISplittableChange, IRemappingChange {
		#region Private Data
		private readonly Guid m_SourceContainer;
		private readonly Guid m_TargetContainer;
		private readonly Guid m_ExtendedPropsGuid;
		private readonly IdentifierChange m_IdentifierChange;
		private readonly string m_ItemType;
		private readonly IChange m_Restore;
		private readonly Point m_OriginalPosition;
		#endregion

		#region Constructor
		public MoveItemChange(ISketchItemContainer newContainer, ISketchItem movingItem, IdentifierChange identifierChange) {
			if (newContainer == null) throw new ArgumentNullException("newContainer");
			if (movingItem == null) throw new ArgumentNullException("movingItem");
			// Read from the item's current container, so the item must still sit in its source
			// container when this constructor runs.
			m_SourceContainer = movingItem.Container.ChangeIdentifier;
			m_TargetContainer = newContainer.ChangeIdentifier;
			m_IdentifierChange = identifierChange;
			m_ExtendedPropsGuid = movingItem.ExtendedProperties.ChangeIdentifier;
			m_ItemType = movingItem.Type;
			m_Restore = movingItem.GetRestoreState();
			m_OriginalPosition = movingItem.Position();
		}
		#endregion

		#region IChange, ISplittableChange and IRemappingChange Members


		public bool Empty {
			get { return false; }
		}

		public object Key {
			get { return null; }
		}

		public Guid Target {
			get { return m_TargetContainer; }
		}

		/// <summary>
		/// A move touches both containers, so it applies to a container related to either the
		/// source or the destination.
		/// </summary>
		public bool CanApplyTo(IChangeable target, IChangeOracle oracle) {
			ISketchItemContainer container = target as ISketchItemContainer;
			if (container == null) return false;
			if (!ChangeHelper.ContainsChange(container, m_SourceContainer, oracle)
				&& !ChangeHelper.ContainsChange(container, m_TargetContainer, oracle)) {
				return false;
			}
			return true;
		}

		public void Perform(IChangeable target, IChangeOracle oracle) {
			if (target == null) return;
			// The container is found by GUID through the oracle; the target argument only has to
			// be non-null.
			ISketchItemContainer container = oracle.FindTarget(m_TargetContainer) as ISketchItemContainer;
			// Before the move the item still carries its old GUID. Reverse looks it up by
			// NewTarget instead, because after Perform it carries the new one.
			ISketchItem targetItem = oracle.FindTarget(m_IdentifierChange.Target) as ISketchItem;
			if (container == null || targetItem == null) return;
			container.MoveItem(targetItem, true);
			// The identifier change runs after MoveItem, so the item takes its new GUIDs once it
			// is in the destination.
			m_IdentifierChange.Perform(targetItem, oracle);
		}

		public void Reverse(IChangeable target, IChangeOracle oracle) {
			if (target == null) return;
			ISketchItemContainer container = oracle.FindTarget(m_SourceContainer) as ISketchItemContainer;
			ISketchItem targetItem = oracle.FindTarget(m_IdentifierChange.NewTarget) as ISketchItem;
			if (container == null || targetItem == null) return;
			container.MoveItem(targetItem, true);
			m_IdentifierChange.Reverse(targetItem, oracle);
		}

		public IChange[] Split(ICollection<Guid> targets, IChangeEquivalenceMap remap) {
			Guid source = m_SourceContainer;
			Guid destination = m_TargetContainer;
			if (remap != null) {
				source = remap.EquivalentGuid(source);
				destination = remap.EquivalentGuid(destination);
			}
			// Example: if targets hold only the source, sourceContained is true and
			// destinationContained is false, so the one-sided split below runs with the removal
			// half first.
			bool sourceContained = targets.Contains(source);
			bool destinationContained = targets.Contains(destination);
			// Discard the case where our change is for sources or destinations
			// that are not contained by the target
			if (!sourceContained && !destinationContained) return null;
			// Optimize the case where both source and destination containers
			// are in the targeted list
			if (sourceContained && destinationContained) return new IChange[] { this };

			// Both halves are addressed to the unremapped container GUIDs, not the remapped ones
			// checked above.
			ChangeSet originalForTarget = new ChangeSet(m_SourceContainer);
			ChangeSet remappedForTarget = new ChangeSet(m_TargetContainer);

			//For target, when remapped, define equivalence between new and old
			//GUIDs for the item.
			IChange eqPair = new EquivalenceChange(m_IdentifierChange);

			//Original half of the split change
			//Remove this item from its container
			originalForTarget.AddChange(new RemoveItemFromContainerChange(
				m_SourceContainer, m_IdentifierChange.Target, m_ExtendedPropsGuid, m_ItemType, m_OriginalPosition, m_Restore));

			//Remap half of the split change
			//First define the equivalence pair between containers and items
			remappedForTarget.AddChange(eqPair);
			//Now add the item back in
			remappedForTarget.AddChange(new AddItemToContainerChange(m_TargetContainer, m_IdentifierChange.NewTarget,
				m_IdentifierChange.NewFromOld(m_ExtendedPropsGuid), m_ItemType, new Point(0, 0)));
			//Change the state of that item as necessary
			remappedForTarget.AddChange(new RemappedChange(new TargetedChange(m_Restore, m_IdentifierChange.NewTarget), m_IdentifierChange));

			// The half for the contained container comes first. RemapSplit relies on this order to
			// find the original half at index 0.
			if (sourceContained) return new IChange[] { originalForTarget, remappedForTarget };
			return new IChange[] { remappedForTarget, originalForTarget };
		}

		public IChangeEquivalenceMap MapForTarget(Guid target, bool forward) {
			return m_IdentifierChange.MapForTarget(target, forward);
		}

		/// <summary>
		/// Passing only the source container and no remap makes Split take its one-sided path with
		/// the source contained, so result holds the removal half followed by the re-add half.
		/// </summary>
		public void RemapSplit(out IChange original, out IChange remapped) {
			IChange[] result = Split(new Guid[] { m_SourceContainer }, null);
			original = result[0];
			remapped = result[1];
		}

		public override string ToString() {
			return "Move item to new container";
		}

		#endregion


	}
}
