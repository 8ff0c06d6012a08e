using System;
using System.Collections.Generic;
using System.Text;
using UISketch.Changes.Interface;

namespace UISketch.Changes
{
    // Represents a changeset, or a group of changes that are atomically applicable to a single target
    internal sealed class ChangeSet : ISplittableChange, IMutableChangeSet, IRemappingChange
    {
        #region Constructor(s)

        /// <summary>
        /// A changeset with Guid.Empty as its target acts as a wildcard: its wildcard sub-changes
        /// may apply to any target that accepts them.
        /// </summary>
        public ChangeSet(Guid target)
        {
            m_Target = target;
        }

        // Constructs a changeset from an existing list of changes, trimming the list to its size
        private ChangeSet(Guid target, List<IChange> changes)
        {
            // Trimming matters because split and remap results are kept long-term in undo history;
            // the lists built while splitting grow with spare capacity.
            if (changes.Capacity > changes.Count)
                changes.Capacity = changes.Count;
            m_Target = target;
            m_Changes = changes;
        }

        #endregion

        #region Public API

        // Returns whether this changeset is an identity change
        public bool Empty
        {
            get
            {
                foreach (IChange change in m_Changes)
                    if (!change.Empty)
                        return false;
                return true;
            }
        }

        // Returns the key of this change. Changesets have no key
        public object Key
        {
            get { return null; }
        }

        // Returns the identifier of the target of this change
        public Guid Target
        {
            get { return m_Target; }
        }

        #region IChange
        // Returns whether this change can be physically applied to a specified target.
        public bool CanApplyTo(IChangeable target, IChangeOracle oracle)
        {
            // Cannot apply a change to a null target
            if (target == null)
                return false;

            foreach (IChange change in m_Changes)
            {
                // Wildcard sub-changes carry no target of their own, so ownership is checked
                // against this changeset's target instead.
                if (change.Target == Guid.Empty)
                {
                    // This is a wildcard change
                    // If the target of this change set is a wildcard target then it can apply to anything
                    if (Target == Guid.Empty && change.CanApplyTo(target, oracle))
                        return true;

                    // Otherwise we need to query this one directly
                    if (!ChangeHelper.OwnsChange(target, Target, oracle))
                        continue;

                    return true;
                }

                if (change.CanApplyTo(target, oracle))
                    return true;
            }

            // An empty changeset counts as applicable to any non-null target, so it never blocks
            // an undo or redo step.
            return m_Changes.Count == 0;
        }

        // Performs the change on a specified target
        public void Perform(IChangeable target, IChangeOracle oracle)
        {
            IChangeable realTarget = target;
            if (target == null)
                throw new ArgumentNullException("target");

            // When the caller's target is not equivalent to this changeset's target, the oracle
            // lookup replaces it. Wildcard sub-changes then go to the looked-up object, which may
            // be null, and in that case they are skipped.
            if (!oracle.Equivalent(realTarget.ChangeIdentifier, m_Target))
                target = realTarget = oracle.FindTarget(m_Target);

            // Sub-changes run in the order they were recorded. Each targeted sub-change reuses the
            // last resolved object when it is equivalent, and only otherwise asks the oracle
            // again.
            foreach (IChange change in m_Changes)
            {
                // Ensure we have the correct identifier as the target of this change
                if (change.Target == Guid.Empty)
                    realTarget = target; // No need to query
                else if (realTarget == null || !oracle.Equivalent(realTarget.ChangeIdentifier, change.Target))
                    realTarget = oracle.FindTarget(change.Target);

                // Apply if we found a real target
                if (realTarget != null)
                    change.Perform(realTarget, oracle);
            }
        }

        // Reverses the change on the specified target
        public void Reverse(IChangeable target, IChangeOracle oracle)
        {
            IChangeable realTarget = target;
            if (target == null)
                throw new ArgumentNullException("target");

            // Target resolution here must mirror Perform, so that an undo reaches the same objects
            // that the redo touched.
            if (!oracle.Equivalent(realTarget.ChangeIdentifier, m_Target))
                target = realTarget = oracle.FindTarget(m_Target);

            // Run in reverse
            for (int i = m_Changes.Count - 1; i >= 0; i--)
            {
                // Walking from last to first undoes later edits before earlier ones. For example,
                // A then B on one property must restore B's old value before A's old value.
                IChange change = m_Changes[i];

                // Ensure we have the correct identifier as the target of this change
                if (change.Target == Guid.Empty)
                    realTarget = target; // No need to query
                else if (realTarget == null || !oracle.Equivalent(realTarget.ChangeIdentifier, change.Target))
                    realTarget = oracle.FindTarget(change.Target);

                // Apply if we found a real target
                if (realTarget != null)
                    change.Reverse(realTarget, oracle);
            }
        }
        #endregion

        #region Change splitting

        // Splits this change into two separate changes, first one containing the changes that are owned directly by the
        // GUIDs specified in guids parameter, and second one the rest. If there are only unsplit changes, returns an array
        // of 1 element containing this change. If this change doesn't need to be split, returns null
        public IChange[] Split(ICollection<Guid> guids, IChangeEquivalenceMap remap)
        {
            if (guids == null)
                return null;

            // Wildcard sub-changes follow this changeset's own target into the first group or the
            // second.
            bool targetInList = guids.Contains(Target);

            List<IChange> firstChanges = new List<IChange>();
            List<IChange> secondChanges = new List<IChange>();
            foreach (IChange change in m_Changes)
            {
                ISplittableChange splittable = change as ISplittableChange;
                if (splittable != null)
                {
                    IChange[] subChanges = splittable.Split(guids, remap);
                    if (subChanges != null)
                    {
                        // Nested splits may return one or two parts. Part one always goes to the
                        // first group and part two to the second, so the nesting is kept within
                        // each half.
                        if (subChanges.Length > 0)
                            firstChanges.Add(subChanges[0]);
                        if (subChanges.Length > 1)
                            secondChanges.Add(subChanges[1]);
                    }
                    else
                        secondChanges.Add(change);
                }
                else
                {
                    // Not splittable, split it according to target
                    bool firstGroup = false;
                    Guid target = change.Target;

                    // During a remap, a sub-change's target is translated through the map before
                    // membership is tested. A target that maps to Guid.Empty is then treated as a
                    // wildcard.
                    if (remap != null)
                    {
                        // This is a remapping operation; remap target to original GUID
                        target = remap.EquivalentGuid(change.Target);
                    }

                    // Check if this change targets a first group GUID
                    if (target != Guid.Empty)
                    {
                        if (guids.Contains(target))
                            firstGroup = true;
                    }

                    if (target == Guid.Empty)
                    {
                        // This is a wildcard change, it goes with whatever our target was
                        firstGroup = targetInList;
                    }

                    if (firstGroup)
                        firstChanges.Add(change);
                    else
                        secondChanges.Add(change);
                }
            }

            // Was there anything in the second change group?
            if (secondChanges.Count == 0)
            {
                // No, we don't need to split anymore
                if (remap == null)
                    return new ChangeSet[] { this };
                else
                    return new ChangeSet[] { new ChangeSet(Target, firstChanges) };
            }
            else if (firstChanges.Count == 0)
                return null; // Nothing in the first group

            // Both halves keep this changeset's target, so wildcard sub-changes still resolve
            // against the same object after the split.
            return new ChangeSet[] { new ChangeSet(Target, firstChanges), new ChangeSet(Target, secondChanges) };
        }

        #endregion

        #region IRemappingChange
        // Returns the map for remapping this change
        public IChangeEquivalenceMap MapForTarget(Guid target, Boolean forward)
        {
            // We'll look through our changes to gather together a mapping
            IChangeEquivalenceMap map = null;
            // The sub-maps are composed in recording order. Going forward, earlier maps apply
            // first. Going backward, the later map is placed first, so the steps are undone in the
            // opposite order.
            foreach (IChange change in m_Changes)
            {
                IRemappingChange remapping = change as IRemappingChange;
                if (remapping == null)
                    continue;

                IChangeEquivalenceMap subchangemap = remapping.MapForTarget(target, forward);
                if (subchangemap != null)
                {
                    // This changeset has the right target to be remapped.
                    if (map == null)
                        map = subchangemap; // This is the first transformation in the sequence
                    else if (forward)
                        map = new EquivalenceMapSequence(map, subchangemap);
                    else
                        map = new EquivalenceMapSequence(subchangemap, map);
                }
            }

            return map;
        }

        // Removes identity changes from the specified list
        private static void RemoveIdentityChanges(List<IChange> changes)
        {
            // Index i is stepped back after each removal so the element that shifts into slot i is
            // still examined.
            for (int i = 0; i < changes.Count; i++)
                if (changes[i] as IdentityChange != null)
                {
                    changes.RemoveAt(i);
                    i--;
                }
        }

        // Returns an original to remap change and remapped change pair that would produce this change
        public void RemapSplit(out IChange original, out IChange remapped)
        {
            // Non-remapping sub-changes go wholly to the original side. Remapping ones contribute
            // their own two halves, with one half on each side.
            List<IChange> first = new List<IChange>();
            List<IChange> second = new List<IChange>();

            foreach (IChange change in m_Changes)
            {
                IRemappingChange remap = change as IRemappingChange;
                if (remap == null)
                    first.Add(change);
                else
                {
                    IChange f, s;
                    remap.RemapSplit(out f, out s);
                    first.Add(f);
                    second.Add(s);
                }
            }

            RemoveIdentityChanges(first);
            RemoveIdentityChanges(second);

            // A side with nothing left becomes an IdentityChange rather than an empty changeset.
            if (first.Count == 0)
                original = new IdentityChange();
            else
                original = new ChangeSet(Target, first);

            if (second.Count == 0)
                remapped = new IdentityChange();
            else
                remapped = new ChangeSet(Target, second);
        }
        #endregion

        #region IMutableChangeSet
        // Adds a new change into this changeset.
        public bool AddChange(IChange newChange)
        {
            // Keyed changes are grouped into the current SimultaneousChangeSet, which may absorb
            // them by merging. Any unkeyed change, or one it rejects, closes that group, so later
            // keyed changes start a new group after it. This preserves ordering relative to
            // unkeyed changes.
            if (newChange == null)
                throw new ArgumentNullException("newChange");

            // If this change has a key, we'll add it to a SimultaneousChangeSet.
            if (newChange.Key != null)
            {
                // If we don't have an active SimultaneousChangeSet, create one
                if (m_SimultaneousChanges == null)
                {
                    m_SimultaneousChanges = new SimultaneousChangeSet();
                    m_Changes.Add(m_SimultaneousChanges);
                }

                // If the change can be permanently merged, we don't need to do anything else
                if (m_SimultaneousChanges.AddChange(newChange))
                    return true;
            }
            // No need to create simultaneous change sets
            m_SimultaneousChanges = null;
            m_Changes.Add(newChange);
            return true;
        }
        #endregion

        #region Object Members
        // Returns a string form of change
        public override String ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("ChangeSet { ");

            bool first = true;
            foreach (IChange change in m_Changes)
            {
                if (!first)
                    builder.Append(", ");
                builder.Append(change);
                first = false;
            }

            builder.Append(" }");
            return builder.ToString();
        }
        #endregion
        #endregion

        #region Instance data
        // Target of this change
        private readonly Guid m_Target;

        // Are there any simultaneous changesets?
        private SimultaneousChangeSet m_SimultaneousChanges = null;

        // Changes in the changeset
        private readonly List<IChange> m_Changes = new List<IChange>();
        #endregion
    }
}
