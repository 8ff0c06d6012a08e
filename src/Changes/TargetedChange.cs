using System;
using UISketch.Changes.Interface;

namespace UISketch.Changes
{
    /// <summary>
    /// Wraps an IMergeableChange to change its target
    /// </summary>
    internal sealed class TargetedChange : IMergeableChange
    {
        private readonly Guid m_NewTarget;
        private readonly IChange m_Change;

        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="change">The change to wrap</param>
        /// <param name="newTarget">The new target</param>
        public TargetedChange(IChange change, Guid newTarget)
        {
            // Every forwarding member dereferences the wrapped change, so a null one is refused at
            // construction.
            if (change == null) { throw new ArgumentNullException("change"); }
            m_NewTarget = newTarget;
            m_Change = change; 
        }

        /// <summary>
        /// Forwards the call
        /// </summary>
        public bool Empty
        {
            get { return m_Change.Empty; }
        }

        /// <summary>
        /// Forwards the call
        /// </summary>
        public object Key
        {
            get { return m_Change.Key; }
        }

        /// <summary>
        /// The new target
        /// </summary>
        public Guid Target
        {
            get { return m_NewTarget; }
        }

        /// <summary>
        /// Checks whether the target owns the new target
        /// </summary>
        public bool CanApplyTo(IChangeable target, IChangeOracle oracle)
        {
            if (target == null) { return false; }
            // Applicability is decided by the new target alone; the wrapped change's own target is
            // never consulted here.
            return ChangeHelper.OwnsChange(target, m_NewTarget, oracle);
        }

        /// <summary>
        /// Forwards the call
        /// </summary>
        public void Perform(IChangeable target, IChangeOracle oracle)
        {
            m_Change.Perform(target, oracle);
        }

        /// <summary>
        /// Forwards the call
        /// </summary>
        public void Reverse(IChangeable target, IChangeOracle oracle)
        {
            m_Change.Reverse(target, oracle);
        }

        /// <summary>
        /// Tries to merge this change with an existing change
        /// </summary>
        public IChange MergeWith(IChange mergeWith)
        {
            // Only the wrapped change decides whether a merge is possible; a wrapped change that
            // cannot merge makes this one unmergeable too.
            IMergeableChange mChange = m_Change as IMergeableChange;
            if (mChange == null) { return null; }
            TargetedChange tChange = mergeWith as TargetedChange;
            // A targeted partner is unwrapped first, so the inner changes see their own types and
            // can recognise each other.
            if (tChange != null) { mergeWith = tChange.m_Change; }
            IChange merged = mChange.MergeWith(mergeWith);
            if (merged == null) { return null; }
            // The merged result is wrapped again so it keeps this change's redirected target and
            // not the partner's.
            return new TargetedChange(merged, m_NewTarget); 
        }

        /// <summary>
        /// Forwards the toString() call
        /// </summary>
        public override string ToString()
        {
            return m_Change.ToString();
        }
    }
}
