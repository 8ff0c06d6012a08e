using System;
using UISketch.Changes.Interface;

namespace UISketch.Changes
{
    // Makes targets that are equivalent according to the equivalence map specified in the mapper equivalent after
    // this change
    internal sealed class EquivalenceChange : IRemappingChange
    {
        #region Constructor(s)

        public EquivalenceChange(IChangeEquivalenceMap map)
        {
            if (map == null)
                throw new ArgumentNullException("map");
            m_Map = map;
        }
        #endregion

        #region Public API

        #region IChange

        // Returns whether this is an identity change, that is, whether it doesn't actually change anything
        public bool Empty
        {
            // Never reported empty, so the change is kept even though performing it does nothing.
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
            get { return Guid.Empty; }
        }

        // Returns whether this change can be physically applied to a specified target.
        public bool CanApplyTo(IChangeable target, IChangeOracle oracle)
        {
            return true;
        }

        // Performs the change on a specified target
        public void Perform(IChangeable target, IChangeOracle oracle)
        {
            // We don't need to do anything here
        }

        // Reverses the change on the specified target
        public void Reverse(IChangeable target, IChangeOracle oracle)
        {
            // We don't need to do anything here
        }
        #endregion
        #region IRemappingChange
        // Returns the map for remapping this change
        public IChangeEquivalenceMap MapForTarget(Guid target, Boolean forward)
        {
            IChangeEquivalenceMap tryMap = m_Map;
            if (!forward)
                tryMap = tryMap.ReverseMap;

            Guid equivalent = tryMap.EquivalentGuid(target);
            // Guid.Empty means the target was itself a new identifier, which has no counterpart in
            // this direction.
            if (equivalent == Guid.Empty)
                return null;

            // No need to remap if the element isn't equivalent to anything
            if (equivalent == target)
                return null;

            return tryMap;
        }

        // Returns an original+remapped pair that can be used together with the MapForTarget method
        // to reproduce the change
        public void RemapSplit(out IChange original, out IChange remapped)
        {
            // Everything in this change belongs to the remapped half; the original half is an
            // identity change.
            original = new IdentityChange();
            remapped = this;
        }
        #endregion
        
        #region Object Members
        // Get a string representation of this change
        public override String ToString()
        {
            return "Equivalence Change";
        }
        #endregion
        #endregion

        #region Instance data
        // Map used by this change
        private readonly IChangeEquivalenceMap m_Map;
        #endregion
    }
}
