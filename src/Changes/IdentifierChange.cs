using System;
using System.Collections.Generic;
using UISketch.Changes.Interface;

namespace UISketch.Changes
{
    // Represents a change of identifier associated with a specific changeable object
    internal sealed class IdentifierChange : IRemappingChange, IChangeEquivalenceMap
    {
        #region Constructor(s)

       
        // Creates a new identifier change for a specified changeable
        public IdentifierChange(IChangeable target)
        {
            if (target == null)
                throw new ArgumentNullException();

            // The target must be among its own OwnedTargets, or the lookup into m_OldToNew throws
            // KeyNotFoundException.
            m_Target = target.ChangeIdentifier;
            foreach (IChangeable changeable in target.OwnedTargets)
            {
                Guid old = changeable.ChangeIdentifier;
                Guid newId = Guid.NewGuid();
                m_OldToNew[old] = newId;
                m_NewToOld[newId] = old;
            }
            m_NewTarget = m_OldToNew[m_Target];
        }
        
        #endregion

        #region Public API

        #region IChange
        // Returns whether this is an identity change, that is, whether it doesn't actually change anything
        public bool Empty
        {
            get { return false; }
        }

        // Returns the key of this change. This change has no key
        public Object Key
        {
            get { return null; }
        }

        // Returns the identifier of the target this change is valid for. If this
        // isn't a globally applicable change, copies target identifier automatically.
        public Guid Target
        {
            get { return m_Target; }
        }

        // Returns whether this change can be physically applied to a specified target. Null
        // target isn't valid.
        public bool CanApplyTo(IChangeable target, IChangeOracle oracle)
        {
            if (target == null)
                return false;

            // Either the pre-change or post-change identifier qualifies, so the same change can be
            // checked before a redo and before an undo.
            return ChangeHelper.OwnsChange(target, m_Target, oracle) || ChangeHelper.OwnsChange(target, m_NewTarget, oracle);
        }

        // Performs the change on a specified target
        public void Perform(IChangeable target, IChangeOracle oracle)
        {
            // The passed target is ignored; the object is looked up by the recorded identifier.
            // Children are matched through the oracle's equivalences, so a remapped history still
            // finds them.
            IChangeable realTarget = oracle.FindTarget(m_Target);
            foreach (IChangeable child in realTarget.OwnedTargets)
            {
                Guid newGuid;
                if (m_OldToNew.TryGetValue(oracle.EquivalentGuid(child.ChangeIdentifier), out newGuid))
                    child.ChangeIdentifier = oracle.EquivalentGuid(newGuid);
            }
        }

        // Reverses the change on the specified target
        public void Reverse(IChangeable target, IChangeOracle oracle)
        {
            // Undo locates the object by its new identifier, because Perform renamed it.
            IChangeable realTarget = oracle.FindTarget(m_NewTarget);
            foreach (IChangeable child in realTarget.OwnedTargets)
            {
                Guid oldGuid;
                if (m_NewToOld.TryGetValue(oracle.EquivalentGuid(child.ChangeIdentifier), out oldGuid))
                    child.ChangeIdentifier = oracle.EquivalentGuid(oldGuid);
            }
        }
        #endregion

        #region IdentifierChange
        // Returns the new target of this change
        public Guid NewTarget
        {
            get { return m_NewTarget; }
        }

        // Returns the new identifier for an old identifier recorded in this change
        public Guid NewFromOld(Guid oldGuid)
        {
            Guid newGuid;
            if (m_OldToNew.TryGetValue(oldGuid, out newGuid))
                return newGuid;

            return Guid.Empty;
        }

        // Returns the old identifier for a new identifier recorded in this change
        public Guid OldFromNew(Guid newGuid)
        {
            Guid oldGuid;
            if (m_NewToOld.TryGetValue(newGuid, out oldGuid))
                return oldGuid;

            return Guid.Empty;
        }

        #endregion

        #region IRemappingChange
        // Returns the map for remapping this change
        public IChangeEquivalenceMap MapForTarget(Guid target, Boolean forward)
        {
            // If we're moving forward, do OldToNew first
            if (forward && !m_OldToNew.ContainsKey(target))
                return null;

            if (!forward && !m_NewToOld.ContainsKey(target))
                return null;

            // Only identifiers recorded on the matching side of the map produce a map; any other
            // identifier needs no remapping.
            return forward ? this : ReverseMap;
        }

        // Returns an original+remapped pair that can be used together with the MapForTarget method
        // to reproduce the change
        public void RemapSplit(out IChange original, out IChange remapped)
        {
            // We don't need to do this here
            original = new IdentityChange();
            remapped = this;
        }
        #endregion

        #region IChangeEquivalenceMap
        // Returns the equivalent GUID to the one specified in the map
        public Guid EquivalentGuid(Guid guid)
        {
            Guid newGuid;
            if (m_OldToNew.TryGetValue(guid, out newGuid))
                return newGuid;

            // Was this a new guid?
            if (m_NewToOld.TryGetValue(guid, out newGuid))
                return Guid.Empty; // It's not equivalent with an old one

            // This was neither old nor new. It's equivalent to itself
            return guid;
        }

        // Returns an equivalence map that does reverse operation to this map
        public IChangeEquivalenceMap ReverseMap
        {
            // A new wrapper is returned each time; its ReverseMap returns this change itself.
            get { return new ReverseChangeMap(this); }
        }
        #endregion

        #endregion
        #region Nested types
        private class ReverseChangeMap : IChangeEquivalenceMap
        {
            // Constructs a new reversed change map for a change
            public ReverseChangeMap(IdentifierChange change)
            {
                m_Change = change;
            }

            // Returns the equivalent GUID to the one specified in the map. Because this is a reverse map, it reverses
            // the behavior of the original change
            public Guid EquivalentGuid(Guid guid)
            {
                Guid newGuid;
                if (m_Change.m_NewToOld.TryGetValue(guid, out newGuid))
                    return newGuid;

                // Was this a new guid?
                if (m_Change.m_OldToNew.TryGetValue(guid, out newGuid))
                    return Guid.Empty; // It's not equivalent with an old one

                // This was neither old nor new. It's equivalent to itself
                return guid;
            }

            // Returns an equivalence map that does reverse operation to this map
            public IChangeEquivalenceMap ReverseMap
            {
                get { return m_Change; }
            }

            // Change that this map reverses
            private readonly IdentifierChange m_Change;
        }
        #endregion
        #region Instance data
        // Identifier this change affects
        private readonly Guid m_Target;

        // New identifier associated with this change
        private readonly Guid m_NewTarget;

        // Map from old identifiers to new identifiers
        private readonly Dictionary<Guid, Guid> m_OldToNew = new Dictionary<Guid, Guid>();

        // Map from new identifiers to old identifiers
        private readonly Dictionary<Guid, Guid> m_NewToOld = new Dictionary<Guid, Guid>();
        #endregion
    }
}
