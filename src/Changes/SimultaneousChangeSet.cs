using System;
using System.Collections.Generic;
using System.Text;
using UISketch.Changes.Interface;

namespace UISketch.Changes
{
	/// <summary>
	/// A change set indicating simultaneous change events, as opposed to
	/// sequential operations.
	/// </summary>
	internal sealed class SimultaneousChangeSet : ISplittableChange, IMutableChangeSet, IMergeableChange
	{
		/// <summary>
		/// Dictionary key of target plus change key. Two changes with equal keys occupy one slot
		/// and must merge.
		/// </summary>
		private sealed class ChangeKey
		{
			private readonly Guid m_Target;
			private readonly object m_Key;

			public ChangeKey(Guid target, object key)
			{
				m_Target = target;
				m_Key = key;
			}

			public bool Equals(ChangeKey other)
			{
				if (ReferenceEquals(null, other))
				{
					return false;
				}
				if (ReferenceEquals(this, other))
				{
					return true;
				}
				return other.m_Target.Equals(m_Target) && Equals(other.m_Key, m_Key);
			}

			public override bool Equals(object obj)
			{
				if (ReferenceEquals(null, obj))
				{
					return false;
				}
				if (ReferenceEquals(this, obj))
				{
					return true;
				}
				if (obj.GetType() != typeof (ChangeKey))
				{
					return false;
				}
				return Equals((ChangeKey) obj);
			}

			public override int GetHashCode()
			{
				// A null change key hashes to 0, which matches the null-safe Equals.
				return (m_Target.GetHashCode()*397) ^ (m_Key != null ? m_Key.GetHashCode() : 0);
			}
		}
		/// <summary>
		/// Change set to store the changes.
		/// </summary>
		private readonly Dictionary<ChangeKey, IChange> m_Changes = new Dictionary<ChangeKey, IChange>();

		/// <summary>
		/// Initializes a new instance of the <see cref="SimultaneousChangeSet"/> class.
		/// </summary>
		public SimultaneousChangeSet()
		{
		}

		private SimultaneousChangeSet(Dictionary<ChangeKey, IChange> changes)
		{
			m_Changes = changes;
		}

		#region IChange members

		/// <summary>
		/// Indicates if this change set does nothing to change its targets.
		/// </summary>
		public bool Empty
		{
			get
			{
				foreach (IChange c in m_Changes.Values)
				{
					if (!c.Empty)
						return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Returns <b>null</b>.
		/// </summary>
		public Object Key
		{
			get { return null; }
		}

		/// <summary>
		/// Returns <see cref="Guid.Empty"/>.
		/// </summary>
		public Guid Target
		{
			get { return Guid.Empty; }
		}

		/// <summary>
		/// Checks whether any change in the set can be applied
		/// to the target.
		/// </summary>
		/// <param name="target">
		/// The target of the change set.
		/// </param>
		/// <param name="oracle">
		/// The oracle to use to find changeable objects.
		/// </param>
		/// <returns>
		/// Returns <b>true</b> if any of the changes can be applied, or if
		/// the set holds no changes.
		/// </returns>
		public bool CanApplyTo(IChangeable target, IChangeOracle oracle)
		{
			if (target == null)
				return false;
			foreach (IChange c in m_Changes.Values)
			{
				if (c.CanApplyTo(target, oracle))
					return true;
			}
			// An empty set counts as applicable, so an empty group does not block an apply check.
			if (m_Changes.Count == 0)
				return true;
			return false;
		}

		/// <summary>
		/// See <see cref="IChange.Perform"/>.
		/// </summary>
		/// <param name="target">
		/// The target of the change.
		/// </param>
		/// <param name="oracle">
		/// The oracle to use together with the change.
		/// </param>
		public void Perform(IChangeable target, IChangeOracle oracle)
		{
			IChangeable realTarget = target;
			if (realTarget == null)
				throw new ArgumentNullException("target");

			foreach (IChange change in m_Changes.Values)
			{
				// Changes with no target of their own go to the caller's target. Otherwise the
				// current target is reused while it is equivalent, and a new lookup is done only
				// when it is not.
				if (change.Target == Guid.Empty)
				{
					realTarget = target;
				}
				else if (realTarget == null || !oracle.Equivalent(realTarget.ChangeIdentifier, change.Target))
				{
					realTarget = oracle.FindTarget(change.Target);
				}

				// A change whose target cannot be found is skipped silently, which matters when a
				// remap cuts a group down to part of its objects.
				if (realTarget != null)
					change.Perform(realTarget, oracle);
			}
		}

		/// <summary>
		/// See <see cref="IChange.Reverse"/>.
		/// </summary>
		/// <param name="target">The target of the change.</param>
		/// <param name="oracle">Oracle to reverse.</param>
		public void Reverse(IChangeable target, IChangeOracle oracle)
		{
			IChangeable realTarget = target;
			if (realTarget == null)
				throw new ArgumentNullException("target");

			foreach (IChange change in m_Changes.Values)
			{
				if (change.Target == Guid.Empty)
				{
					realTarget = target;
				}
				else if (realTarget == null || !oracle.Equivalent(realTarget.ChangeIdentifier, change.Target))
				{
					realTarget = oracle.FindTarget(change.Target);
				}

				if (realTarget != null)
					change.Reverse(realTarget, oracle);
			}
		}

		#endregion IChange members

		#region IMergeableChange members

		/// <summary>
		/// Merges this change with another change to create a new change.
		/// </summary>
		/// <param name="mergeWith">
		/// The change to merge with.
		/// </param>
		/// <returns>
		/// If the changes can be merged, the new change.  Otherwise, <b>null</b>
		/// if the cannot be merged.
		/// </returns>
		public IChange MergeWith(IChange mergeWith)
		{
			SimultaneousChangeSet other = mergeWith as SimultaneousChangeSet;
			if (other == null)
				return null;
			// The result is a copy, so a failed merge leaves both inputs unchanged.
			SimultaneousChangeSet merged = new SimultaneousChangeSet();
			foreach (KeyValuePair<ChangeKey, IChange> pair in m_Changes)
				merged.m_Changes[pair.Key] = pair.Value;
			foreach (KeyValuePair<ChangeKey, IChange> pair in other.m_Changes)
				if (!merged.AddChange(pair.Value))
					return null;
			return merged;
		}

		#endregion IMergeableChange members

		#region ISplittableChange members

		/// <summary>
		/// Splits the changes into a series of changes depending
		/// on the set of guids passed, such that changes that affect
		/// an object in the set is separated from changes that do not.
		/// </summary>
		/// <param name="guids">
		/// The collection of guids to use during partitioning.
		/// </param>
		/// <param name="remap">
		/// The remap to help account for possibly changing guids due to the
		/// change set being reversed.
		/// </param>
		/// <returns>
		/// If there are no changes that reference the collection of targets,
		/// the return value is <b>null</b>.  If there are changes that reference
		/// the collection of targets, but there are no changes that do not reference
		/// the collection of targets, the return value is an array with one element.
		/// If there are changes that reference the collection of targets and there
		/// are other changes that do not reference the collection of targets, the
		/// return value is an array with two elements.
		/// </returns>
		public IChange[] Split(ICollection<Guid> guids, IChangeEquivalenceMap remap)
		{
			if (guids == null)
				return null;

			// The set's own Target is Guid.Empty, so this asks whether the caller placed
			// Guid.Empty among the targets; targetless changes follow that answer.
			bool targetInList = guids.Contains(Target);
			Dictionary<ChangeKey, IChange> contained = new Dictionary<ChangeKey, IChange>();
			Dictionary<ChangeKey, IChange> notContained = new Dictionary<ChangeKey, IChange>();
			foreach (KeyValuePair<ChangeKey, IChange> kv in m_Changes)
			{
				ISplittableChange change = kv.Value as ISplittableChange;
				if (change != null)
				{
					IChange[] changes = change.Split(guids, remap);
					if (changes != null)
					{
						// The first part is the share that touches the targets, and a second part,
						// if any, is the share that does not.
						if (changes.Length > 0)
							contained.Add(kv.Key, changes[0]);
						if (changes.Length > 1)
							notContained.Add(kv.Key, changes[1]);
					}
					else
					{
						notContained.Add(kv.Key, kv.Value);
					}
				}
				else
				{
					bool match = false;
					Guid mapped = kv.Value.Target;
					if (remap != null)
						mapped = remap.EquivalentGuid(kv.Value.Target);
					if (mapped != Guid.Empty && guids.Contains(mapped))
						match = true;
					if (mapped == Guid.Empty)
						match = targetInList;
					if (match)
						contained.Add(kv.Key, kv.Value);
					else
						notContained.Add(kv.Key, kv.Value);
				}
			}
			if (notContained.Count == 0)
			{
				// Without a remap this instance is reused. With a remap a new set is built from
				// the split parts, since those can differ from the originals.
				if (remap == null)
					return new SimultaneousChangeSet[] { this };
				else
					return new SimultaneousChangeSet[] { new SimultaneousChangeSet(contained) };
			}
			if (contained.Count == 0)
				return null;
			return new SimultaneousChangeSet[]
			       	{
			       		new SimultaneousChangeSet(contained),
			       		new SimultaneousChangeSet(notContained)
			       	};
		}

		#endregion ISplittableChange members

		#region IMutableChangeSet Members

		/// <summary>
		/// Adds another change to this change set for inclusion.  The change
		/// is merged with another change if possible and is supported.
		/// </summary>
		/// <param name="newChange">
		/// The change to add.
		/// </param>
		/// <returns>
		/// Returns <b>true</b> if the change was added.
		/// </returns>
		/// <exception cref="ArgumentNullException">Thrown if <paramref name="newChange"/>
		/// is null.</exception>
		public bool AddChange(IChange newChange)
		{
			if (newChange == null)
				throw new ArgumentNullException("newChange");
			IChange old;
			ChangeKey key = new ChangeKey(newChange.Target, newChange.Key);
			// A new key, or a slot holding null, is stored directly. An existing change must be
			// able to merge, or the addition is refused.
			if (!m_Changes.TryGetValue(key, out old) || old == null)
			{
				m_Changes[key] = newChange;
				return true;
			}
			IMergeableChange mergeable = old as IMergeableChange;
			if (mergeable == null)
				return false;

			IChange merged = mergeable.MergeWith(newChange);
			if (merged == null)
				return false;
			m_Changes[key] = merged;
			return true;
		}

		#endregion IMutableChangeSet Members

		#region General helpers

		/// <summary>
		/// Shows the details about this change set as a string.
		/// </summary>
		/// <returns>
		/// A string containing data about this change set.
		/// </returns>
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append("Simultaneous { ");
			bool first = true;
			foreach (KeyValuePair<ChangeKey, IChange> pair in m_Changes)
			{
				if (!first)
					builder.Append(", ");
				builder.Append(pair.Value);
				first = false;
			}
			builder.Append(" }");
			return builder.ToString();
		}

		#endregion General helpers
	}
}
