using System;
using System.Collections.Generic;
using UISketch.Changes.Interface;

namespace UISketch.Changes
{
	/// <summary>
	/// Remaps changes by using the given oracle to remap the targets
	/// at perform and reverse time.
	/// </summary>
	internal sealed class RemappedChange : ISplittableChange, IRemappingChange
	{
		#region Fields

		/// <summary>
		/// The equivalence map to use for the Target property.
		/// </summary>
		private readonly IChangeEquivalenceMap m_Map;
		/// <summary>
		/// The original change.
		/// </summary>
		private readonly IChange m_OriginalChange;

		#endregion Fields

		#region Instance constructors

		/// <summary>
		/// Initializes a new <see cref="RemappedChange"/> instance from
		/// the specified original change and identifier map.
		/// </summary>
		/// <param name="originalChange">
		/// The original change to remap.
		/// </param>
		/// <param name="map">The identifier map to use for remapping.</param>
		public RemappedChange(IChange originalChange, IChangeEquivalenceMap map)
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
			// The target is reported in the mapped history's identifiers, so splitting and
			// grouping by target use mapped identifiers.
			get { return m_Map.EquivalentGuid(m_OriginalChange.Target); }
		}

		/// <summary>
		/// See <see cref="IChange.CanApplyTo"/>.
		/// </summary>
		public bool CanApplyTo(IChangeable target, IChangeOracle oracle)
		{
			return m_OriginalChange.CanApplyTo(target, new RemapOracle(oracle, m_Map));
		}

		/// <summary>
		/// See <see cref="IChange.Perform"/>.
		/// </summary>
		public void Perform(IChangeable target, IChangeOracle oracle)
		{
			m_OriginalChange.Perform(target, new RemapOracle(oracle, m_Map));
		}

		/// <summary>
		/// See <see cref="IChange.Reverse"/>.
		/// </summary>
		public void Reverse(IChangeable target, IChangeOracle oracle)
		{
			m_OriginalChange.Reverse(target, new RemapOracle(oracle, m_Map));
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
					return new RemappedChange[] { this };
				// A target matches the split set either after the extra remap or as it stands.
				if (remap != null && targets.Contains(remap.EquivalentGuid(Target)))
					return new RemappedChange[] { this };
				if (targets.Contains(Target))
					return new RemappedChange[] { this };
				return null;
			}
			IChange[] changes = change.Split(targets, remap);
			if (changes == null)
				return null;
			IChange[] remaps = new IChange[changes.Length];
			for (int i = 0; i < changes.Length; ++i)
				remaps[i] = new RemappedChange(changes[i], m_Map);
			return remaps;
		}

		#endregion ISplittableChange Members

		#region IRemappingChange members

		/// <summary>
		/// See <see cref="IRemappingChange.MapForTarget"/>.
		/// </summary>
		public IChangeEquivalenceMap MapForTarget(Guid target, bool forward)
		{
			IRemappingChange change = m_OriginalChange as IRemappingChange;
			if (change == null)
				return null;
			IChangeEquivalenceMap map;
			if (forward)
				map = change.MapForTarget(m_Map.EquivalentGuid(target), true);
			else
				map = change.MapForTarget(target, false);
			if (map == null)
				return null;
			IChangeEquivalenceMap eqmap;
			if (forward)
				eqmap = new EquivalenceMapSequence(m_Map, map);
			else
				eqmap = new EquivalenceMapSequence(map, m_Map.ReverseMap);
			return eqmap;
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
				// A change with no remapping part gives an identity change as its remapped half.
				remapped = new IdentityChange();
				return;
			}
			change.RemapSplit(out original, out remapped);
			original = new RemappedChange(original, m_Map);
			remapped = new RemappedChange(remapped, m_Map);
		}

		#endregion IRemappingChange members

		#region General helpers

		/// <summary>
		/// Shows the details about the change as a string.
		/// </summary>
		/// <returns>
		/// A string containing data about this change.
		/// </returns>
		public override string ToString()
		{
			return String.Format("Remapped ( {0} )", m_OriginalChange);
		}

		#endregion General helpers
	}
}
