using System;
using UISketch.Changes.Interface;

namespace UISketch.Changes
{
	/// <summary>
	/// An oracle that uses the specified equivalence map to triangulate
	/// between the different changeable objects.
	/// </summary>
	internal sealed class RemapOracle : IChangeOracle, IChangeEquivalenceMap
	{
		#region Fields

		/// <summary>
		/// The original oracle.
		/// </summary>
		private readonly IChangeOracle m_OriginalOracle;
		/// <summary>
		/// The equivalence map to use.
		/// </summary>
		private readonly IChangeEquivalenceMap m_Map;

		#endregion Fields

		#region Instance constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="RemapOracle"/> class
		/// around the specified original oracle, and
		/// using the supplied equivalence map.
		/// </summary>
		/// <param name="originalOracle">The original oracle to use.</param>
		/// <param name="map">The map to use to remap the original oracle.</param>
		public RemapOracle(IChangeOracle originalOracle, IChangeEquivalenceMap map)
		{
			if (originalOracle == null)
				throw new ArgumentNullException("originalOracle");
			if (map == null)
				throw new ArgumentNullException("map");
			m_OriginalOracle = originalOracle;
			m_Map = map;
		}

		#endregion Instance constructors

		#region IChangeOracle Members

		/// <summary>
		/// Returns the object represented by a given change identifier in the
		/// oracle.
		/// </summary>
		/// <param name="changeIdentifier">
		/// The change identifier of an
		/// <see cref="IChange">change</see> target,
		/// or <see cref="Guid.Empty"/> for the value of the original
		/// target passed to an <see cref="IChange.Perform"/> or
		/// <see cref="IChange.Reverse"/> method.
		/// </param>
		/// <returns>
		/// The object represented by the given change identifier, or
		/// <b>null</b> if nothing matched.
		/// </returns>
		public IChangeable FindTarget(Guid changeIdentifier)
		{
			Guid remapped = changeIdentifier;
			// Guid.Empty means "the original target", so it is passed through without mapping.
			if (changeIdentifier != Guid.Empty)
			{
				remapped = m_Map.EquivalentGuid(changeIdentifier);

				// This is important for change sets when a change is only for a
				// part of the overall change set.
				if (remapped == Guid.Empty)
					return null;
			}
			return m_OriginalOracle.FindTarget(remapped);
		}

		#endregion IChangeOracle Members

		#region IChangeEquivalenceMap Members

		/// <summary>
		/// Indicates if the given change and change guids are equivalent.
		/// </summary>
		/// <param name="changeableGuid">
		/// The change to look up in the map.
		/// </param>
		/// <param name="changeGuid">
		/// The guid to lookup in the map.
		/// </param>
		/// <returns>
		/// Returns <b>true</b> if the guid matches.
		/// </returns>
		public bool Equivalent(Guid changeableGuid, Guid changeGuid)
		{
			// The change-side identifier is mapped and then compared with the changeable's
			// identifier; it is not mapped the other way.
			return m_Map.EquivalentGuid(changeGuid) == changeableGuid;
		}

		/// <summary>
		/// The inverse operation of <see cref="Equivalent"/>.  Returns
		/// the guid in the remapped change that is equal to the given
		/// change guid in the original change.
		/// </summary>
		/// <param name="guid">
		/// The change guid to match.
		/// </param>
		/// <returns>
		/// The equivalent guid.
		/// </returns>
		public Guid EquivalentGuid(Guid guid)
		{
			return m_Map.EquivalentGuid(guid);
		}

		/// <summary>
		/// Returns a reversed identifier map.
		/// </summary>
		/// <value>
		/// A reversed identifier map.
		/// </value>
		public IChangeEquivalenceMap ReverseMap
		{
			get { return m_Map.ReverseMap; }
		}

		#endregion IChangeEquivalenceMap Members
	}
}
