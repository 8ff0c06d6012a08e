using System;
using System.Reflection;
using System.Windows;
using UISketch.Changes.Interface;

namespace UISketch.Changes
{
	/// <summary>
	/// Sets or clears the value of the specified property on a 
	/// dependency object.  The property is specified as a path from
	/// the target object being changed.
	/// </summary>
	/// <remarks>Both the new value and the old value must have parameterless
	/// constructors, otherwise this change generator cannot work.</remarks>
	internal sealed class NewObjectChange : IChange
	{
		/// <summary>
		/// Identifiers start as fresh random values, so a side left null still has a unique
		/// identifier that no other object owns.
		/// </summary>
		private readonly Guid m_OldChangeId = Guid.NewGuid();
		#region Fields

		private readonly Guid m_NewChangeId = Guid.NewGuid();
		/// <summary>
		/// The value to set, as a string type name.
		/// </summary>
		private readonly String m_NewTypeName;

		/// <summary>
		/// The value to replace, as a string type name.
		/// </summary>
		private readonly String m_OldTypeName;

		/// <summary>
		/// The path from the target.
		/// </summary>
		private readonly DependencyProperty[] m_Path;

		/// <summary>
		/// Change set to restore the old value.
		/// </summary>
		private readonly IChange m_RestoreOld;

		/// <summary>
		/// Change set to restore the new value.
		/// </summary>
		private readonly IChange m_RestoreNew;

		#endregion Fields

		#region Instance constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="NewObjectChange"/> class
		/// with the specified collection change information.
		/// </summary>
		/// <param name="oldValue">
		/// The old value.  Can be null to represent the absence of a value.
		/// </param>
		/// <param name="newValue">
		/// The new value.  Can be null to represent the absence of a value.
		/// If the value is a <see cref="IChangeable"/> instance, the restore
		/// state is captured.
		/// </param>
		/// <param name="path">
		/// The path of dependency properties leading from the target to the
		/// desired value to set.
		/// </param>
		public NewObjectChange(IChangeable oldValue, IChangeable newValue, params DependencyProperty[] path)
		{
			// An empty path is rejected because Set writes to the last element of the path.
			if (path == null || path.Length == 0)
				throw new ArgumentNullException("path");

			m_Path = path;

			// Record the restore pattern of the new value, and save the change
			// identifier for restoring for undo.
			if (newValue != null)
			{
				// Only the type name and restore state are kept, not the object, so undo and redo
				// rebuild a fresh instance each time.
				m_NewTypeName = newValue.GetType().FullName;
				m_RestoreNew = newValue.GetRestoreState();
				// This overwrites the random default, so the rebuilt value can take over the
				// identity of the value it replaces.
				m_NewChangeId = newValue.ChangeIdentifier;
			}

			// Record the restore pattern of the old value, and save the change
			// identifier for restoring for undo.
			if (oldValue != null)
			{
				m_OldTypeName = oldValue.GetType().FullName;
				m_RestoreOld = oldValue.GetRestoreState();
				m_OldChangeId = oldValue.ChangeIdentifier;
			}
		}

		#endregion Instance constructors

		#region IChange Members

		/// <summary>
		/// Gets a value indicating if the change has no effect.
		/// </summary>
		/// <value>
		/// Returns false always.
		/// </value>
		public bool Empty
		{
			get { return false; }
		}

		/// <summary>
		/// Gets the key for this change.
		/// </summary>
		/// <value>
		/// Returns <b>null</b> always.
		/// </value>
		public Object Key
		{
			get { return null; }
		}

		/// <summary>
		/// Gets the change identifier of the target of the change.
		/// </summary>
		/// <value>
		/// Returns <see cref="Guid.Empty"/> always, since setting the value 
		/// requires the use of an oracle, so there is no guaranteed
		/// target of a change since the target could be invalid.
		/// </value>
		public Guid Target
		{
			get { return Guid.Empty; }
		}

		/// <summary>
		/// Indicates if the change can be legally applied to the specified target.
		/// </summary>
		/// <param name="target">
		/// The <see cref="IChangeable"/> object representing the target.
		/// </param>
		/// <param name="oracle">
		/// The oracle change used to lookup the old and new values.
		/// </param>
		/// <returns>
		/// Returns <b>true</b> if <paramref name="target"/> is not <b>null</b>
		/// and one of the values in the change has a <see cref="IChangeable.ChangeIdentifier"/>
		/// value that matches.
		/// </returns>
		public bool CanApplyTo(IChangeable target, IChangeOracle oracle)
		{
			if (target == null)
				return false;
			// Either identity counts, since the target may hold the old value before Perform or
			// the new value before Reverse.
			return ChangeHelper.OwnsChange(target, m_OldChangeId, oracle) ||
				ChangeHelper.OwnsChange(target, m_NewChangeId, oracle);
		}

		#endregion IChange Members

		#region Helper methods

		/// <summary>
		/// Rebuilds a value from its type name: returns null for an empty name or an unknown type,
		/// and otherwise needs a public parameterless constructor.
		/// </summary>
		private static Object Create(
			String typeName, IChange restore, IChangeOracle oracle, Guid changeId)
		{
			if (String.IsNullOrEmpty(typeName))
				return null;
			// The executing assembly is searched first, then every loaded assembly in order, and
			// the first match wins.
			Type type = Assembly.GetExecutingAssembly().GetType(typeName, false);
			if (type == null)
				foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
				{
					type = asm.GetType(typeName, false);
					if (type != null)
						break;
				}
			if (type == null)
				return null;
			Object value = type.GetConstructor(new Type[] { }).Invoke(new Object[] { });
			IChangeable changeable = value as IChangeable;
			if (changeable != null && restore != null)
			{
				// The identifier is assigned before the restore state is replayed, so changes
				// inside the restore that look up this object by identifier can find it.
				changeable.ChangeIdentifier = changeId;
				restore.Perform(changeable, oracle);
			}
			return value;
		}

		/// <summary>
		/// Walks every path element but the last to reach the owner, then sets the last property on
		/// it. For a path (A, B, C), the target's A value gets its B value read, and C is set on
		/// that object.
		/// </summary>
		private void Set(IChangeable target, Object value)
		{
			DependencyObject current = target as DependencyObject;
			if (current == null)
				throw new InvalidOperationException("Object is not a dependency object");
			for (int i = 0; i < m_Path.Length - 1; ++i)
			{
				DependencyObject nextObject = current.GetValue(m_Path[i]) as DependencyObject;
				if (nextObject == null)
					throw new InvalidOperationException("Change path is invalid");
				current = nextObject;
			}
			current.SetValue(m_Path[m_Path.Length - 1], value);
		}

		#endregion Helper methods

		#region IChange members

		/// <summary>
		/// Applies the change to the specified target by first creating a new instance
		/// of the new value type, and performing the restore changes specified
		/// by the <see cref="IChangeable.GetRestoreState"/> method on the new value.
		/// </summary>
		/// <param name="target">
		/// The target to receive the change.
		/// </param>
		/// <param name="oracle">
		/// The oracle used to find the old and new values.
		/// </param>
		public void Perform(IChangeable target, IChangeOracle oracle)
		{
			// The saved identifier is mapped through the oracle, so in a remapped history the new
			// object takes the identity used there.
			Set(target, Create(m_NewTypeName, m_RestoreNew, oracle, oracle.EquivalentGuid(m_NewChangeId)));
		}

		/// <summary>
		/// Reverses the change to the specified target by first creating a new instance
		/// of the old value type, and performing the restore changes specified
		/// by the <see cref="IChangeable.GetRestoreState"/> method on the old value.
		/// </summary>
		/// <param name="target">
		/// The target to receive the change.
		/// </param>
		/// <param name="oracle">
		/// The oracle used to find the old and new values.
		/// </param>
		public void Reverse(IChangeable target, IChangeOracle oracle)
		{
			Set(target, Create(m_OldTypeName, m_RestoreOld, oracle, oracle.EquivalentGuid(m_OldChangeId)));
		}

		#endregion IChange members

		#region General helpers

		/// <summary>
		/// Show the change as a string.
		/// </summary>
		/// <returns>
		/// A string containing the value of this change.
		/// </returns>
		public override string ToString()
		{
			return String.Format("New object of type {0} ( {1} <=> {2} )", m_NewTypeName, m_RestoreOld, m_RestoreNew);
		}

		#endregion General helpers
	}
}
