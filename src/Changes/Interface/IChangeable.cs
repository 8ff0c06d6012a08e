using System;
using System.Collections.Generic;

namespace UISketch.Changes.Interface
{
    /// <summary>
    /// Describes an object whose changes can be recorded.
    /// </summary>
    public interface IChangeable
    {
        /// <summary>
        /// Gets or sets the identifier of this object.
        /// </summary>
        Guid ChangeIdentifier { get; set; }

        /// <summary>
        /// Assigns new identification to this object.
        /// </summary>
        void RefreshIdentification();

        /// <summary>
        /// Gets the changeable objects owned by this object.
        /// </summary>
        IEnumerable<IChangeable> OwnedTargets { get; }

        /// <summary>
        /// Returns <c>true</c> if this object owns the given target.
        /// </summary>
        bool Owns(IChangeable target);

        /// <summary>
        /// Begins recording a change.
        /// </summary>
        IChange BeginChange();

        /// <summary>
        /// Ends recording of the given change.
        /// </summary>
        void EndChange(IChange change);

        /// <summary>
        /// Returns a change that restores the current state.
        /// </summary>
        IChange GetRestoreState();
    }

    /// <summary>
    /// Describes an object whose change propagator can be set.
    /// </summary>
    public interface IChangePropagateSetter
    {
        /// <summary>
        /// Sets the propagator that receives changes.
        /// </summary>
        void SetPropagator(IChangePropagator newPropagator);
    }

    /// <summary>
    /// Passes changes on.
    /// </summary>
    public interface IChangePropagator
    {
        /// <summary>
        /// Passes on a change made to the given source.
        /// </summary>
        void PropagateChange(IChange change, IChangeable source);
    }
}
