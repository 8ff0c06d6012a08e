using System;
using System.Text;
using System.Windows;
using UISketch.Changes.Interface;

namespace UISketch.Changes
{
    // Represents the change of a simple dependency property
    internal sealed class DependencyChange : IMergeableChange
    {
        #region Constructor(s)

        // Constructs a new dependency change from old value to new value. The path leads from the
        // change target through the given dependency properties to the property that is set.
        public DependencyChange(Object oldValue, Object newValue, params DependencyProperty[] path)
        {
            // The path must hold at least one property: the last entry is the property that is
            // set, and any earlier entries are hops between objects.
            if (path == null || path.Length == 0)
                throw new ArgumentNullException("path");

            m_Path = path;
            m_OldValue = oldValue;
            m_NewValue = newValue;
        }

        #endregion
        #region Public API


        #region IChange

        // Returns whether this is an identity change, that is, whether it doesn't actually change anything
        public bool Empty
        {
            // An edit that sets a property back to its old value counts as an identity change, as
            // judged by Object.Equals.
            get { return Object.Equals(m_OldValue, m_NewValue); }
        }

        // Returns the identifier of the target this change is valid for. If this
        // isn't a globally applicable change, copies target identifier automatically.
        public Guid Target
        {
            // This change always targets Guid.Empty, so it is a wildcard that is applied to
            // whatever object the enclosing changeset resolves.
            get { return Guid.Empty; }
        }

        // Returns whether this change can be physically applied to a specified target. Null
        // target isn't valid.
        public bool CanApplyTo(IChangeable target, IChangeOracle oracle)
        {
            if (target == null)
                return false;

            if (!(target is DependencyObject))
                return false;

            return true;
        }

        // Sets the value in a target object
        private void Set(IChangeable target, Object value)
        {
            DependencyObject targetObject = target as DependencyObject;
            if (targetObject == null)
                throw new InvalidOperationException("Object is not a dependency object");

            // Find the final object in the path
            for (int i = 0; i < m_Path.Length - 1; i++)
            {
                // Each intermediate property must currently hold a DependencyObject. Otherwise the
                // walk fails instead of setting the value on the wrong object.
                DependencyObject nextObject = targetObject.GetValue(m_Path[i]) as DependencyObject;
                if (nextObject == null)
                    throw new InvalidOperationException("Change path is invalid");
                targetObject = nextObject;
            }

            // Set the value
            targetObject.SetValue(m_Path[m_Path.Length - 1], value);
        }

        // Performs the change on a specified target
        public void Perform(IChangeable target, IChangeOracle oracle)
        {
            Set(target, m_NewValue);
        }

        // Reverses the change on the specified target
        public void Reverse(IChangeable target, IChangeOracle oracle)
        {
            Set(target, m_OldValue);
        }
        #endregion

        #region IMergeableChange

        // Returns the key of this change, built from the names of the properties in the path.
        // Changes with the same key may be merged together.
        public Object Key
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                foreach (DependencyProperty property in m_Path)
                {
                    builder.Append(property.Name);
                    builder.Append(".");
                }
                // The key is interned so that equal paths yield one string instance. For example,
                // the path Width yields "Width." and the path Background then Opacity yields
                // "Background.Opacity.".
                return String.Intern(builder.ToString());
            }
        }

        // Attempts to merge a specified simultaneous change to this simultaneous change
        public IChange MergeWith(IChange mergeWith)
        {
            DependencyChange merge = mergeWith as DependencyChange;
            if (merge == null)
                return null;

            // The merged change keeps this change's old value and the later change's new value.
            // For example, 1→2 merged with 2→5 gives 1→5. The other change's path is not compared,
            // so callers must pair changes by Key first.
            return new DependencyChange(m_OldValue, merge.m_NewValue, m_Path);
        }
        #endregion
        #region Object Members
        public override String ToString()
        {
            return String.Format("{0} = ({1} => {2})", Key, m_OldValue, m_NewValue);
        }
        #endregion
        #endregion

        #region Instance data
        // Property to change and paths to it
        private readonly DependencyProperty[] m_Path;

        // Old and new value of the property
        private readonly Object m_OldValue;
        private readonly Object m_NewValue;
        #endregion
    }
}
