using System;
using System.Collections.Generic;
using System.Windows;
using UISketch.Changes.Interface;

namespace UISketch.Model.Changes {
	/// <summary>
	/// Represents a change to the position of an item
	/// </summary>
	internal sealed class ItemPositionChange : IMergeableChange, ISplittableChange {
		private readonly Guid m_Item;
		private readonly Point m_OldPosition;
		private readonly Point m_NewPosition;

		/// <summary>
		/// Create a new item position change
		/// </summary>
		/// <param name="item">The item affected by this change</param>
		/// <param name="newPosition">The new position for the item</param>
		public ItemPositionChange(ISketchItem item, Point newPosition) {
			if (item == null) throw new ArgumentNullException("item");
			m_Item = item.ChangeIdentifier;
			// The old position is read from the item's current container at construction, so the
			// change must be created before the item is moved.
			m_OldPosition = item.Position();
			m_NewPosition = newPosition;
		}

		/// <summary>
		/// Create a new item position change
		/// </summary>
		/// <param name="item">The item affected by this change</param>
		/// <param name="oldPosition">The old position of the item</param>
		/// <param name="newPosition">The new position for the item</param>
		public ItemPositionChange(Guid item, Point oldPosition, Point newPosition) {
			m_Item = item;
			m_OldPosition = oldPosition;
			m_NewPosition = newPosition;
		}

		#region IMergeableChange Members

		/// <summary>
		/// Two position changes for the same item share this key, which lets consecutive moves of
		/// one item be grouped for merging.
		/// </summary>
		public object Key {
			get { return string.Format("{0}.Position", m_Item); }
		}

		public Guid Target {
			get { return Guid.Empty; }
		}

		/// <summary>
		/// Determine if this change can be applied to an object
		/// </summary>
		/// <param name="target">The object in question</param>
		/// <param name="oracle">Change equivalence map</param>
		public bool CanApplyTo(IChangeable target, IChangeOracle oracle) {
			ISketchItemContainer container = target as ISketchItemContainer;
			if (container == null) return false;
			// A move is a change of the item it moves, as well as of its container
			if (oracle.Equivalent(container.ChangeIdentifier, m_Item)) return true;
			foreach (ISketchItem item in container.Items) {
				if (oracle.Equivalent(item.ChangeIdentifier, m_Item)) return true;
			}
			return false;
		}

		/// <summary>
		/// Determine if this change is "empty" (has no effect)
		/// </summary>
		public bool Empty {
			get {
				// Point is boxed here, so this compares X and Y by value; a change that returns
				// the item to where it started counts as empty.
				return object.Equals(m_NewPosition, m_OldPosition);
			}
		}

		public void Perform(IChangeable target, IChangeOracle oracle) {
			SetPosition(target as ISketchItemContainer, m_NewPosition, oracle);
		}

		public void Reverse(IChangeable target, IChangeOracle oracle) {
			SetPosition(target as ISketchItemContainer, m_OldPosition, oracle);
		}

		/// <summary>
		/// Determines if this change can be merged with another change. If so,
		/// a merged instance is returned, otherwise it returns null
		/// </summary>
		/// <param name="mergeWith">The change to merge with</param>
		/// <returns>A merged instance, or null</returns>
		public IChange MergeWith(IChange mergeWith) {
			ItemPositionChange target = mergeWith as ItemPositionChange;
			if (target == null) return null;
			// Only changes to the same item identifier merge; an equivalent but different
			// identifier does not.
			if (target.m_Item != m_Item) return null;
			// We are the more likely target of the merge, so use our old position
			// and the target's new one as parameters
			return new ItemPositionChange(m_Item, m_OldPosition, target.m_NewPosition);
		}

		#endregion

		#region ISplittableChange Members

		/// <summary>
		/// A position change goes with the item it moves
		/// </summary>
		public IChange[] Split(ICollection<Guid> targets, IChangeEquivalenceMap remap) {
			Guid item = m_Item;
			if (remap != null) item = remap.EquivalentGuid(item);
			if (!targets.Contains(item)) return null;
			return new IChange[] { this };
		}

		#endregion

		/// <summary>
		/// Does nothing when the target is not a container or the oracle cannot resolve the item,
		/// so perform and reverse never throw for these cases.
		/// </summary>
		private void SetPosition(ISketchItemContainer container, Point newPosition, IChangeOracle oracle) {
			if (container == null) return;
			ISketchItem item = oracle.FindTarget(m_Item) as ISketchItem;
			if (item == null) return;
			container.SetPositionOfItem(item, newPosition);
		}
	}
}
