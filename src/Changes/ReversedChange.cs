using System;
using System.Collections.Generic;
using UISketch.Changes.Interface;

namespace UISketch.Changes
{
	/// <summary>
	/// A change that reverses another change.
	/// </summary>
	internal sealed class ReversedChange : ISplittableChange, IRemappingChange
	{
		#region Fields

		/// <summary>
		/// The original change.
		/// </summary>
		private readonly IChange m_OriginalChange;

		#endregion Fields

		#region Instance constructors

		/// <summary>
		/// Initializes a new <see cref="ReversedChange"/> object from the
		/// specified original change.
		/// </summary>
		/// <param name="originalChange">The change to reverse.</param>
		public ReversedChange(IChange originalChange)
		{
			if (originalChange == null)
				throw new ArgumentNullException("originalChange");
			m_OriginalChange = originalChange;
		}

		#endregion Instance constructors

		#region IChange members

		/// <summary>
		/// Gets a value indicating if the change has no effect.
		/// </summary>
		public bool Empty
		{
			get { return m_OriginalChange.Empty; }
		}

		/// <summary>
		/// Gets a change key used to verify if the change is the same
		/// type of change and with the same makeup (such as which property
		/// of the target is changed) as another change.
		/// </summary>
		public Object Key
		{
			get { return m_OriginalChange.Key; }
		}

		/// <summary>
		/// Gets the target of the change.
		/// </summary>
		public Guid Target
		{
			get { return m_OriginalChange.Target; }
		}

		/// <summary>
		/// Checks if the change can be applied on the specified
		/// target.
		/// </summary>
		/// <param name="target">The target of the alledged change.</param>
		/// <param name="oracle">The change oracle.</param>
		/// <returns>True if the change can be applied.</returns>
		public bool CanApplyTo(IChangeable target, IChangeOracle oracle)
		{
			return m_OriginalChange.CanApplyTo(target, oracle);
		}

		/// <summary>
		/// Applies this change to the specified target.
		/// </summary>
		/// <param name="target">The target to change.</param>
		/// <param name="oracle">The change oracle.</param>
		public void Perform(IChangeable target, IChangeOracle oracle)
		{
			// Perform and Reverse are swapped, so wrapping a change twice gives its original
			// behaviour back.
			m_OriginalChange.Reverse(target, oracle);
		}

		/// <summary>
		/// Reverses this change on the specified target.
		/// </summary>
		/// <param name="target">The target to revert.</param>
		/// <param name="oracle">The change oracle.</param>
		public void Reverse(IChangeable target, IChangeOracle oracle)
		{
			m_OriginalChange.Perform(target, oracle);
		}
		#endregion IChange members

		#region ISplittableChange members

		/// <summary>
		/// Splits apart this change based upon the specified set of targets.
		/// </summary>
		/// <param name="targets">
		/// A collection of targets for this change.  A change operates on
		/// only one target, and this method will check if there is
		/// an intersection with the changes targets.
		/// </param>
		/// <param name="remap">An equivalence map to mole with the targets.</param>
		/// <returns>
		/// The following possible return values may occur.
		/// <list type="">
		/// <item>If there is no intersection of the targets collection with the
		/// change <see cref="IChange.Target"/> value, this method returns <b>null</b>.</item>
		/// <item>If this change cannot be split and there is an intersection, this method returns
		///	an array containing only this instance.</item>
		/// <item>If this change can be split and there is an intersection, this method returns
		/// an array of 2 or 1 change instances.  If the change was completely contained
		/// within the set of targets, the return value is an array with one element.  Otherwise
		/// if the changes only had a partial intersection, the return value is an array with 2 elements.</item>
		/// </list>
		/// </returns>
		public IChange[] Split(ICollection<Guid> targets, IChangeEquivalenceMap remap)
		{
			ISplittableChange split = m_OriginalChange as ISplittableChange;
			if (split == null)
			{
				if (this.Target == Guid.Empty)
					return new ReversedChange[] { this };
				if (remap != null && targets.Contains(remap.EquivalentGuid(Target)))
					return new ReversedChange[] { this };
				if (targets.Contains(Target))
					return new ReversedChange[] { this };
				return null;
			}
			// Reversing a change does not change its targets, so the split remap is passed down as
			// it is, as for a change that cannot be split.
			IChange[] changes = split.Split(targets, remap);
			if (changes == null)
				return null;
			IChange[] reversed = new IChange[changes.Length];
			for (int i = 0; i < changes.Length; ++i)
				reversed[i] = new ReversedChange(changes[i]);
			return reversed;
		}
		#endregion ISplittableChange members

		#region IRemappingChange Members

		/// <summary>
		/// Returns a map of the specified original change.
		/// </summary>
		/// <param name="target">
		/// The target to verify.
		/// </param>
		/// <param name="forward">
		/// A value indicating if the map should go from the
		/// target to the reverse change, or vice-versa.
		/// </param>
		/// <returns>
		/// The specified change map.
		/// </returns>
		/// <remarks>This method is almost the same as calling the method
		/// on the original <see cref="IRemappingChange"/>, except that the sense of
		/// forward/reverse are reversed.</remarks>
		public IChangeEquivalenceMap MapForTarget(Guid target, bool forward)
		{
			IRemappingChange change = m_OriginalChange as IRemappingChange;
			if (change == null)
				return null;
			// Flips the direction, because going forward through a reversed change means going
			// backward through the original.
			return change.MapForTarget(target, !forward);
		}

		/// <summary>
		/// Splits the original change into an original and remapped
		/// change using the specified map for the remapped change.
		/// </summary>
		/// <param name="original">
		/// On return, contains a change representing this change.
		/// </param>
		/// <param name="remapped">
		/// On return, contains a change representing this change,
		/// but remapped using the specified map.
		/// </param>
		/// <remarks>
		/// This method is roughly equivalent to <see cref="RemappedChange.RemapSplit"/>,
		/// except that the two values are reversed since visually reversing a
		/// "remapped" change makes no sense.  If the underlying change is
		/// not a remapping change, the original and remapped changes
		/// will be identity changes.
		/// </remarks>
		public void RemapSplit(out IChange original, out IChange remapped)
		{
			IRemappingChange change = m_OriginalChange as IRemappingChange;
			if (change == null)
			{
				original = this;
				remapped = new IdentityChange();
				return;
			}
			// Reverse the outputs in this case.
			change.RemapSplit(out remapped, out original);
			remapped = new ReversedChange(remapped);
			original = new ReversedChange(original);
		}
		#endregion IRemappingChange Members

		#region General helpers

		/// <summary>
		/// Shows the change.
		/// </summary>
		/// <returns>
		/// A string representing this change.
		/// </returns>
		public override string ToString()
		{
			return String.Format("Reversed ( {0} )", m_OriginalChange);
		}

		#endregion General helpers
	}
}
