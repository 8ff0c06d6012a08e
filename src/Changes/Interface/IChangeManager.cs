using System;
using System.Collections.Generic;

namespace UISketch.Changes.Interface
{
    /// <summary>
    /// Maps identifiers onto equivalent identifiers.
    /// </summary>
    public interface IChangeEquivalenceMap
    {
        /// <summary>
        /// Returns the identifier equivalent to the given one.
        /// </summary>
        Guid EquivalentGuid(Guid guid);

        /// <summary>
        /// Gets the map in the reverse direction.
        /// </summary>
        IChangeEquivalenceMap ReverseMap { get; }
    }

    /// <summary>
    /// Keeps the history of changes and performs undo and redo.
    /// </summary>
    public interface IChangeManager : IChangeOracle, IChangeEquivalenceMap, IChangeTree, IChangeStatus
    {
        /// <summary>
        /// Adds a change to the history.
        /// </summary>
        void AddChange(IChange newChange, string description);

        /// <summary>
        /// Merges a change into the most recent change.
        /// </summary>
        void MergeChange(IChange newChange);

        /// <summary>
        /// Begins a group of changes on the given target.
        /// </summary>
        void BeginGroup(IChangeable target);

        /// <summary>
        /// Ends the current group of changes.
        /// </summary>
        void EndGroup(string description);

        /// <summary>
        /// Gets the identifiers of the active changes.
        /// </summary>
        IEnumerable<Guid> ActiveChanges { get; }

        /// <summary>
        /// Undoes the most recent change.
        /// </summary>
        bool Undo();

        /// <summary>
        /// Redoes the most recently undone change.
        /// </summary>
        bool Redo();

        /// <summary>
        /// Undoes only the given change on the given target.
        /// </summary>
        bool UndoOnly(Guid change, Guid target, bool quick);

        /// <summary>
        /// Redoes only the given change on the given target.
        /// </summary>
        bool RedoOnly(Guid change, Guid target);

        /// <summary>
        /// Returns the most recent change made to the given target.
        /// </summary>
        Guid MostRecentChangeForTarget(Guid target);
    }

    /// <summary>
    /// Finds the targets of changes.
    /// </summary>
    public interface IChangeOracle : IChangeEquivalenceMap
    {
        /// <summary>
        /// Finds the changeable object with the given identifier.
        /// </summary>
        IChangeable FindTarget(Guid changeIdentifier);

        /// <summary>
        /// Returns <c>true</c> if the two identifiers are equivalent.
        /// </summary>
        bool Equivalent(Guid changeableGuid, Guid changeGuid);
    }

    /// <summary>
    /// Reports the status of changes.
    /// </summary>
    public interface IChangeStatus
    {
        /// <summary>
        /// Returns the status of the given change.
        /// </summary>
        ChangeStatus StatusForChange(Guid changeId);

        /// <summary>
        /// Raised when the status of changes has changed.
        /// </summary>
        event EventHandler StatusChanged;
    }

    /// <summary>
    /// Describes the tree of changes.
    /// </summary>
    public interface IChangeTree
    {
        /// <summary>
        /// Returns the change with the given identifier.
        /// </summary>
        IChange ChangeWithGuid(Guid identifier);

        /// <summary>
        /// Returns the parent of the given change.
        /// </summary>
        Guid ParentChange(Guid change);

        /// <summary>
        /// Returns the changes following the given change.
        /// </summary>
        IEnumerable<Guid> FollowingChanges(Guid change);

        /// <summary>
        /// Finalises all pending changes.
        /// </summary>
        void FinaliseChanges();

        /// <summary>
        /// Raised when the tree has changed.
        /// </summary>
        event EventHandler TreeChanged;
    }
}
