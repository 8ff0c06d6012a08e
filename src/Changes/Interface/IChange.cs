using System;
using System.Collections.Generic;

namespace UISketch.Changes.Interface
{
    /// <summary>
    /// State of a change in the change history.
    /// </summary>
    public enum ChangeStatus
    {
        /// <summary>
        /// Inactive is first, so a default ChangeStatus value is Inactive.
        /// </summary>
        Inactive,
        Active,
        MostRecent,
        Undone,
        PartialUndone
    }

    /// <summary>
    /// Describes a reversible change to an <see cref="IChangeable"/>.
    /// </summary>
    public interface IChange
    {
        /// <summary>
        /// Gets the key identifying this change.
        /// </summary>
        object Key { get; }

        /// <summary>
        /// Gets the identifier of the target of this change.
        /// </summary>
        Guid Target { get; }

        /// <summary>
        /// Returns <c>true</c> if this change can be applied to the given target.
        /// </summary>
        bool CanApplyTo(IChangeable target, IChangeOracle oracle);

        /// <summary>
        /// Gets whether this change does nothing.
        /// </summary>
        bool Empty { get; }

        /// <summary>
        /// Applies this change to the given target.
        /// </summary>
        void Perform(IChangeable target, IChangeOracle oracle);

        /// <summary>
        /// Reverses this change on the given target.
        /// </summary>
        void Reverse(IChangeable target, IChangeOracle oracle);
    }

    /// <summary>
    /// A change that can be merged with another change.
    /// </summary>
    public interface IMergeableChange : IChange
    {
        /// <summary>
        /// Merges this change with the given change.
        /// </summary>
        IChange MergeWith(IChange mergeWith);
    }

    /// <summary>
    /// A set of changes that can be added to.
    /// </summary>
    internal interface IMutableChangeSet : IChange
    {
        /// <summary>
        /// Adds a change to the set.
        /// </summary>
        bool AddChange(IChange newChange);
    }

    /// <summary>
    /// A change that remaps the identifiers of its targets.
    /// </summary>
    public interface IRemappingChange : IChange
    {
        /// <summary>
        /// Returns the identifier map for the given target.
        /// </summary>
        IChangeEquivalenceMap MapForTarget(Guid target, bool forward);

        /// <summary>
        /// Splits this change into its original and remapped parts.
        /// </summary>
        void RemapSplit(out IChange original, out IChange remapped);
    }

    /// <summary>
    /// A change that can be split up by target.
    /// </summary>
    public interface ISplittableChange : IChange
    {
        /// <summary>
        /// Splits this change into changes for the given targets.
        /// </summary>
        IChange[] Split(ICollection<Guid> targets, IChangeEquivalenceMap remap);
    }
}
