using System;
using UISketch.Changes.Interface;

namespace UISketch.Changes
{
    // Represents an identity change, a change that doesn't actually do anything
    internal sealed class IdentityChange : IChange
    {
        #region Constructor(s)

        public IdentityChange()
        {
        }
        #endregion
        #region Public API

        #region IChange
        // Returns whether this is an identity change, that is, whether it doesn't actually change anything
        public bool Empty
        {
            get { return true; }
        }

        // Returns the key of this change
        public Object Key
        {
            // All identity changes share one key object. Keyed changes are routed to a
            // SimultaneousChangeSet in ChangeSet.AddChange.
            get { return s_Key; }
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
            // Nothing to do here
        }

        // Reverses the change on the specified target
        public void Reverse(IChangeable target, IChangeOracle oracle)
        {
            // Nothing to do here
        }
        #endregion
        #endregion

        #region Instance data
        // Key of this change
        private static readonly Object s_Key = new Guid("{CCFF4B7F-218F-4C71-9C3E-A1A8DB84AA85}");
        #endregion
    }
}
