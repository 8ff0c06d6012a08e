using System;
using System.Collections.Generic;
using UISketch.Changes.Interface;

namespace UISketch.Changes
{
	/// <summary>
	/// Remaps changes that have already occurred by using the given oracle
	/// to remap the targets only at perform time.
	/// </summary>
	internal sealed class RemappedUndone : ISplittableChange, IRemappingChange
	{
		#region Fields

		/// <summary>
		/// The map to use to remap the target.
		/// </summary>
		private readonly IChangeEquivalenceMap m_Map;
		/// <summary>
		/// The original change.
		/// </summary>
		private readonly IChange m_OriginalChange;

		#endregion Fields

		#region Instance constructors

		/// <summary>
		/// Initializes a new <see cref="RemappedUndone"/> instance from
		/// the specified original change and identifier map.
		/// </summary>
		/// <param name="originalChange">
		/// The original change to remap.
		/// </param>
		/// <param name="map">The identifier map to use for remapping.</param>
		public RemappedUndone(IChange originalChange, IChangeEquivalenceMap map)
		{
			if (originalChange == null)
				throw new ArgumentNullException("originalChange");
			if (map == null)
				throw new ArgumentNullException("map");
			m_OriginalChange = originalChange;
			m_Map = map;
		}

		#endregion Instance constructors

		#region IChange members

		/// <summary>
		/// See <see cref="IChange.Empty"/>.
		/// </summary>
		public bool Empty
		{
			get { return m_OriginalChange.Empty; }
		}

		/// <summary>
		/// See <see cref="IChange.Key"/>.
		/// </summary>
		public Object Key
		{
			get { return null; }
		}

		/// <summary>
		/// See <see cref="IChange.Target"/>.
		/// </summary>
		public Guid Target
		{
			get { return m_Map.EquivalentGuid(m_OriginalChange.Target); }
		}

		/// <summary>
		/// See <see cref="IChange.CanApplyTo"/>.
		/// </summary>
		public bool CanApplyTo(IChangeable target, IChangeOracle oracle)
		{
			// The original change names its targets before the map, as RemappedChange does.
			return m_OriginalChange.CanApplyTo(target, new RemapOracle(oracle, m_Map));
		}

		/// <summary>
		/// See <see cref="IChange.Perform"/>.
		/// </summary>
		public void Perform(IChangeable target, IChangeOracle oracle)
		{
			m_OriginalChange.Perform(target, oracle);
		}

		/// <summary>
		/// See <see cref="IChange.Reverse"/>.
		/// </summary>
		public void Reverse(IChangeable target, IChangeOracle oracle)
		{
			m_OriginalChange.Reverse(target, oracle);
		}

		#endregion IChange members

		#region ISplittableChange Members

		/// <summary>
		/// See <see cref="ISplittableChange.Split"/>.
		/// </summary>
		public IChange[] Split(ICollection<Guid> targets, IChangeEquivalenceMap remap)
		{
			ISplittableChange change = m_OriginalChange as ISplittableChange;
			if (change == null)
			{
				if (Target == Guid.Empty)
					return new RemappedUndone[] { this };
				if (remap != null && targets.Contains(remap.EquivalentGuid(Target)))
					return new RemappedUndone[] { this };
				if (targets.Contains(Target))
					return new RemappedUndone[] { this };
				return null;
			}
			IChange[] changes = change.Split(targets, remap);
			if (changes == null)
				return null;
			IChange[] remaps = new IChange[changes.Length];
			for (int i = 0; i < changes.Length; ++i)
				remaps[i] = new RemappedUndone(changes[i], m_Map);
			return remaps;
		}

		#endregion ISplittableChange Members

		#region IRemappingChange Members

		/// <summary>
		/// See <see cref="IRemappingChange.MapForTarget"/>.
		/// </summary>
		public IChangeEquivalenceMap MapForTarget(Guid target, bool forward)
		{
			IRemappingChange change = m_OriginalChange as IRemappingChange;
			if (change == null)
				return null;
			return change.MapForTarget(target, forward);
		}

		/// <summary>
		/// See <see cref="IRemappingChange.RemapSplit"/>.
		/// </summary>
		public void RemapSplit(out IChange original, out IChange remapped)
		{
			IRemappingChange change = m_OriginalChange as IRemappingChange;
			if (change == null)
			{
				original = this;
				remapped = new IdentityChange();
				return;
			}
			change.RemapSplit(out original, out remapped);
			original = new RemappedUndone(original, m_Map);
			remapped = new RemappedUndone(remapped, m_Map);
		}
		#endregion IRemappingChange Members
	}
}
