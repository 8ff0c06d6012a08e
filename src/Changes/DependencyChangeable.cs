using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using UISketch.Changes.Interface;
using System.Collections;

namespace UISketch.Changes
{
    // Represents a changeable object that has dependency properties.
    internal abstract class DependencyChangeable : DependencyObject, IChangeable, IChangePropagateSetter
    {
        #region Constructor(s)

        // Constructs a new dependency changeable with a fresh identifier, using itself as propagator if it is one
        public DependencyChangeable()
        {
            // Every instance starts with a fresh identifier. Subclasses that implement
            // IChangePropagator propagate to themselves until SetPropagator replaces this.
            ChangeIdentifier = Guid.NewGuid();
            m_Propagator = this as IChangePropagator;
        }

        #endregion

        #region Public API

        #region IChangeable
        // Returns the changeables owned by this changeable
        public abstract IEnumerable<IChangeable> OwnedTargets
        {
            get;
        }

        // Refreshes identification of this changeable and all of its owned changeables
        public virtual void RefreshIdentification()
        {
            // This assigns new identifiers to owned targets only; whether this object is itself
            // included depends on the subclass's OwnedTargets.
            foreach (IChangeable target in OwnedTargets)
                target.ChangeIdentifier = Guid.NewGuid();
        }

        // Gets the identifier of this changeable
        public Guid ChangeIdentifier { get; set; }

        // Active changesets, and the dependencies to end once all of them are ended
        private readonly List<IMutableChangeSet> m_ActiveChanges = new List<IMutableChangeSet>();
        private readonly List<KeyValuePair<IChangeable, IChange>> m_Dependencies = new List<KeyValuePair<IChangeable, IChange>>();

        // Returns a changeset that can be used to gather all of the changes made to this changeable.
        public IChange BeginChange()
        {
            // Begun changesets are wildcard-targeted and may be nested. Each change made while
            // several are open is added to all of them.
            ChangeSet newSet = new ChangeSet(Guid.Empty);
            m_ActiveChanges.Add(newSet);
            return newSet;
        }

        // Ends a change, telling the changeable object to decompose the action to changes correctly
        public void EndChange(IChange change)
        {
            if (change == null)
                throw new ArgumentNullException("change");

            // We should always keep track of changesets we begin and end
            var mutableChangeset = change as IMutableChangeSet;
            // Dependency changes are deferred until the outermost open changeset ends. They are
            // then ended on their dependency objects in the order they were added.
            m_ActiveChanges.Remove(mutableChangeset);

            if (m_ActiveChanges.Count == 0)
            {
                // All of the active changes are ended
                // Flush the dependency queue
                foreach (var pair in m_Dependencies)
                    pair.Key.EndChange(pair.Value);
                m_Dependencies.Clear();
            }
        }

        // Returns if this changeable owns the specified target.
        public virtual Boolean Owns(IChangeable target)
        {
            if (target == null)
                return false;

            if (target.ChangeIdentifier == ChangeIdentifier)
                return true;

            // Ownership reaches only the direct owned targets, compared by identifier; deeper
            // descendants are not searched.
            if (OwnedTargets.Any(changeable => changeable.ChangeIdentifier == target.ChangeIdentifier))
                return true;

            return false;
        }
        #endregion

        #region Property-based changing
        // Records a dependency property change of a changeable object
        protected static void ChangeablePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DependencyChangeable proper = d as DependencyChangeable;
            if (proper == null)
                return;

            // Record this change
            proper.AddChange(new DependencyChange(e.OldValue, e.NewValue, new DependencyProperty[] { e.Property }));
        }

        // Propagates a change to the propagator
        private void Propagate(IChange change)
        {
            if (m_Propagator == null)
                return;

            // Before propagation, a wildcard change is wrapped with this object's identifier so
            // that the receiver can find where it applies.
            if (change.Target == Guid.Empty)
                change = new TargetedChange(change, ChangeIdentifier);

            m_Propagator.PropagateChange(change, this);
        }
        #endregion

        #region IChangePropagateSetter
        // Returns the change propagator of this
        protected IChangePropagator Propagator
        {
            get { return m_Propagator; }
        }

        // Sets a new change propagator
        public void SetPropagator(IChangePropagator newPropagator)
        {
            m_Propagator = newPropagator;
        }
        #endregion

        #region Protected API
        // Adds a dependency property change to this changeable, using the event arguments of the standard DependencyObject changed event.
        // Normally used by property changed event callbacks to update their changes.
        protected void AddChange(DependencyChange newChange)
        {
            if (newChange == null)
                throw new ArgumentNullException("newChange");

            // With no open changeset the change is not recorded, but it is still propagated.
            if (m_ActiveChanges.Count == 0)
            {
                // No need to track changes at all, we're just going to leave them be
                Propagate(newChange);
                return;
            }

            // Add the change to every active changeset
            foreach (var changeSet in m_ActiveChanges)
                changeSet.AddChange(newChange);
            Propagate(newChange);
        }

        // Adds a change into this Changeable
        protected void AddChange(IChange newChange)
        {
            if (newChange == null)
                throw new ArgumentNullException("newChange");

            if (m_ActiveChanges.Count == 0)
            {
                Propagate(newChange);
                return;
            }

            // Add the change to every active changeset
            foreach (var changeSet in m_ActiveChanges)
                changeSet.AddChange(newChange);

            Propagate(newChange);
        }


        // Adds a change into this changeable that has required dependency to process.
        protected void AddChange(IChange newChange, IChangeable dependency)
        {
            if (dependency == null)
                throw new ArgumentNullException("dependency");

            if (newChange == null)
                throw new ArgumentNullException("newChange");

            // With no open changeset the dependency is ended immediately, since there is no outer
            // changeset to wait for.
            if (m_ActiveChanges.Count == 0)
            {
                dependency.EndChange(newChange);
                Propagate(newChange);
                return;
            }

            // Add the change to every active changeset
            foreach (var changeSet in m_ActiveChanges)
                changeSet.AddChange(newChange);

            m_Dependencies.Add(new KeyValuePair<IChangeable, IChange>(dependency, newChange));

            Propagate(newChange);
        }


        // Returns a change that restores the current state of this changeable
        IChange IChangeable.GetRestoreState()
        {
            return RestoreState();
        }

        public virtual IMutableChangeSet RestoreState()
        {
            // The restore state is targeted at this object's current identifier and rebuilds the
            // local values only; defaults are left untouched.
            ChangeSet changeSet = new ChangeSet(ChangeIdentifier);

            // Collect the local properties to the root changeset
            var localChanges = GetLocalValueEnumerator();
            AddLocalValues(changeSet, localChanges, new List<DependencyProperty>());

            return changeSet;
        }

        // Adds local values to the changeset recursively
        private static void AddLocalValues(ChangeSet changeSet, LocalValueEnumerator localChanges,
            List<DependencyProperty> properties)
        {
            // The enumerator is reset so that it can be reused and so that the scan always starts
            // from the first entry.
            localChanges.Reset();
            while (localChanges.MoveNext())
            {
                LocalValueEntry pair = localChanges.Current;
                List<DependencyProperty> newPath = new List<DependencyProperty>(properties);
                newPath.Add(pair.Property);

                if (pair.Value != null)
                {
                    DependencyObject dependencyObject = pair.Value as DependencyObject;
                    IList list = pair.Value as IList;
                    
                    if (dependencyObject != null)
                    {
                        // Generate changes for that object too
                        var changeable = dependencyObject as IChangeable;
                        // A nested changeable in a writable property is recreated as a whole new
                        // object. A nested plain DependencyObject, or a read-only property, is
                        // walked into recursively along the extended path.
                        if (changeable != null && !pair.Property.ReadOnly)
                        {
                            // Create a new object change
                            NewObjectChange newObject = new NewObjectChange(null, changeable, newPath.ToArray());
                            changeSet.AddChange(newObject);
                        }
                        else
                            AddLocalValues(changeSet, dependencyObject.GetLocalValueEnumerator(), newPath);
                    }
                    else if (list != null)
                    {
                        ObservableCollectionChange listChange = new ObservableCollectionChange(list, newPath.ToArray());
                        changeSet.AddChange(listChange);
                    }
                    else if (!pair.Property.ReadOnly)
                        changeSet.AddChange(new DependencyChange(pair.Property.DefaultMetadata.DefaultValue, pair.Value, newPath.ToArray()));
                }
            }
        }
        #endregion
       
        #endregion

        #region Instance data
        // Propagator of this change
        private IChangePropagator m_Propagator = null;
        #endregion
    }
}
