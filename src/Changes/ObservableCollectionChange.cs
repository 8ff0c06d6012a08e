using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using UISketch.Changes.Interface;

namespace UISketch.Changes
{
	/// <summary>
	/// Applies changes to dependency objects as a result of normal
	/// <see cref="ObservableCollection{T}"/> change events.
	/// </summary>
	internal sealed class ObservableCollectionChange : IChange
	{
		#region Fields

		/// <summary>
		/// The action that created this change.
		/// </summary>
		private readonly NotifyCollectionChangedAction m_Action;

		/// <summary>
		/// The path to the collection to modify
		/// </summary>
		private readonly DependencyProperty[] m_Path;

		/// <summary>
		/// The points to insert.
		/// </summary>
		private readonly List<Object> m_NewItems;

		/// <summary>
		/// The points to remove.
		/// </summary>
		private readonly List<Object> m_OldItems;

		/// <summary>
		/// The new starting point.
		/// </summary>
		private readonly Int32 m_NewStartingIndex;

		/// <summary>
		/// The old starting point.
		/// </summary>
		private readonly Int32 m_OldStartingIndex;

		#endregion Fields

		#region Instance constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ObservableCollectionChange"/> class
		/// with the specified collection change information.
		/// </summary>
		/// <param name="eventArgs">The event information as applied
		/// to a dependency property collection value.</param>
		/// <param name="path">The sequence of dependency properties used to access the dependency object containing
		/// the collection to update.</param>
		public ObservableCollectionChange(NotifyCollectionChangedEventArgs eventArgs, params DependencyProperty[] path)
		{
			if (eventArgs == null)
				throw new ArgumentNullException("eventArgs");

			if (path == null)
				throw new ArgumentNullException("path");

			m_Path = path;
			// A starting index of -1 from the event is stored as is; the Add, Remove, Move and
			// Replace branches depend on real indices.
			m_NewStartingIndex = eventArgs.NewStartingIndex;
			m_OldStartingIndex = eventArgs.OldStartingIndex;
			m_Action = eventArgs.Action;

			// A Reset event, such as the one from Clear, carries no items: its lists stay empty.
			m_NewItems = new List<object>();
			if (eventArgs.NewItems != null)
			{
				foreach (object dependencyObject in eventArgs.NewItems)
					m_NewItems.Add(dependencyObject);
			}

			m_OldItems = new List<object>();
			if (eventArgs.OldItems != null)
			{
				foreach (object dependencyObject in eventArgs.OldItems)
					m_OldItems.Add(dependencyObject);
			}
		}

		/// <summary>
		/// Constructs a new <see cref="ObservableCollectionChange"/> object that
		/// clears the existing collection and adds the new items.
		/// </summary>
		/// <param name="newValues">The new values to make up the collection.</param>
		/// <param name="path">The path to the collection dependency property.</param>
		public ObservableCollectionChange(IList newValues, params DependencyProperty[] path)
		{
			if (newValues == null)
				throw new ArgumentNullException("newValues");
			if (path == null)
				throw new ArgumentNullException("path");
			m_Path = path;
			// The old items are taken from the collection when the change is performed, so that
			// reversing it restores the earlier contents.
			m_OldItems = new List<object>();
			m_NewStartingIndex = 0;
			m_OldStartingIndex = 0;
			m_Action = NotifyCollectionChangedAction.Reset;
			m_NewItems = new List<object>();
			foreach (object p in newValues)
				m_NewItems.Add(p);
		}
		#endregion Instance constructors

		#region IChange members

		/// <summary>
		/// Returns <b>null</b>.
		/// </summary>
		public Object Key
		{
			get { return null; }
		}

		/// <summary>
		/// Returns <see cref="Guid.Empty"/>.
		/// </summary>
		public Guid Target
		{
			get { return Guid.Empty; }
		}

		/// <summary>
		/// Indicates if the change can by legally applied to the specified
		/// target.  This change always returns <b>true</b>, since the collection
		/// will always be replaced.
		/// </summary>
		/// <param name="target">The target being changed.</param>
		/// <param name="oracle">The oracle used to map the target.</param>
		/// <returns>Always returns <b>true</b>.</returns>
		public bool CanApplyTo(IChangeable target, IChangeOracle oracle)
		{
			return true;
		}

		/// <summary>
		/// Returns <b>false</b>.  This change always has an effect.
		/// </summary>
		public bool Empty
		{
			get { return false; }
		}

		/// <summary>
		/// Finds the target of the change by traversing the property path.
		/// </summary>
		/// <param name="target">The object to start from.</param>
		/// <returns>The target of the change.</returns>
		/// <exception cref="InvalidOperationException">Thrown if anything
		/// other than a dependency object or list is encountered in the
		/// property path.</exception>
		private IList FindTarget(IChangeable target)
		{
			Object current = target as DependencyObject;
			if (current == null)
				throw new InvalidOperationException("Object is not a dependency object");
			for (int i = 0; i < m_Path.Length; ++i)
			{
				DependencyObject dep = current as DependencyObject;
				if (dep == null)
					throw new InvalidOperationException("Object is not a dependency object");
				Object temporary = dep.GetValue(m_Path[i]);
				if (temporary == null)
					throw new InvalidOperationException("Change path is invalid");
				current = temporary;
			}
			return current as IList;
		}

		/// <summary>
		/// Performs the change on the target.
		/// </summary>
		/// <param name="target">The target of the change.</param>
		/// <param name="oracle">The change oracle.</param>
		public void Perform(IChangeable target, IChangeOracle oracle)
		{
			IList collection = FindTarget(target);
			if (collection == null)
				return;
			switch (m_Action)
			{
				case NotifyCollectionChangedAction.Add:
					int insertIndex = m_NewStartingIndex;
					foreach (Object o in m_NewItems)
					{
						// Items are inserted one after another from the starting index, so their
						// order is kept.
						collection.Insert(insertIndex, o);
						insertIndex++;
					}
					break;
				case NotifyCollectionChangedAction.Move:
					// The items are moved one at a time. The new starting index is where the item
					// ends, after its removal, as ObservableCollection.Move reports it.
					int oldindex = m_OldStartingIndex;
					int newindex = m_NewStartingIndex;
					for (int i = 0; i < m_OldItems.Count; ++i)
					{
						Object temporary = collection[oldindex];
						collection.RemoveAt(oldindex);
						collection.Insert(newindex, temporary);
						if (oldindex >= newindex)
							++oldindex;
						newindex++;
						oldindex++;
					}
					break;
				case NotifyCollectionChangedAction.Remove:
					int removeIndex = m_OldStartingIndex;
					// Each removal shifts the later items down, so every item is removed at the
					// starting index.
					for (int i = 0; i < m_OldItems.Count; ++i)
						collection.RemoveAt(removeIndex);
					break;
				case NotifyCollectionChangedAction.Replace:
					int replaceIndex = m_OldStartingIndex;
					foreach (Object o in m_NewItems)
					{
						collection[replaceIndex] = o;
						replaceIndex++;
					}
					break;
				case NotifyCollectionChangedAction.Reset:
					// Reset replaces the whole contents with the recorded new items, and keeps what
					// the collection held before for Reverse.
					m_OldItems.Clear();
					foreach (Object o in collection)
						m_OldItems.Add(o);
					collection.Clear();
					foreach (Object o in m_NewItems)
						collection.Add(o);
					break;
			}
		}

		/// <summary>
		/// Reverses the change on the specified target.
		/// </summary>
		/// <param name="target">The target of the change.</param>
		/// <param name="oracle">The change oracle.</param>
		public void Reverse(IChangeable target, IChangeOracle oracle)
		{
			IList collection = FindTarget(target);
			if (collection == null)
				return;
			switch (m_Action)
			{
				case NotifyCollectionChangedAction.Remove:
					int insertIndex = m_OldStartingIndex;
					foreach (Object o in m_OldItems)
					{
						collection.Insert(insertIndex, o);
						insertIndex++;
					}
					break;
				case NotifyCollectionChangedAction.Move:
					// To reverse a move, the old and new starting indices are swapped and the same
					// one-at-a-time move is run.
					int oldindex = m_NewStartingIndex;
					int newindex = m_OldStartingIndex;
					for (int i = 0; i < m_OldItems.Count; ++i)
					{
						Object temporary = collection[oldindex];
						collection.RemoveAt(oldindex);
						collection.Insert(newindex, temporary);
						if (oldindex >= newindex)
							++oldindex;
						newindex++;
						oldindex++;
					}
					break;
				case NotifyCollectionChangedAction.Add:
					int removeIndex = m_NewStartingIndex;
					// Undoing an Add removes at the starting index, the same pattern Perform uses
					// for Remove.
					for (int i = 0; i < m_NewItems.Count; ++i)
						collection.RemoveAt(removeIndex);
					break;
				case NotifyCollectionChangedAction.Replace:
					int replaceIndex = m_OldStartingIndex;
					foreach (Object o in m_OldItems)
					{
						collection[replaceIndex] = o;
						replaceIndex++;
					}
					break;
				case NotifyCollectionChangedAction.Reset:
					collection.Clear();
					foreach (Object o in m_OldItems)
						collection.Add(o);
					break;
			}
		}

		#endregion IChange members
	}
}
