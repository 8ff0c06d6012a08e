/*
 * Holds an editable list of strings and a selected index for a sketch item, both in dependency
 * properties. Changing either property runs OnDepPropChanged, which records a DependencyChange and
 * raises PropertyChanged. When the list itself is replaced, the collection-changed subscription
 * moves from the old list to the new one. Later edits inside the current list are then recorded
 * through OnTextChanged. The object is its own only owned target.
 */
using System;
using System.Collections.Generic;
using UISketch.Changes;
using UISketch.Changes.Interface;
using System.Windows;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace UISketch.Model.Basic
{
	[Serializable]
	internal sealed class ItemExtraText : DependencyChangeable, ISketchItemExtraText
	{
		public ItemExtraText()
		{
			// Assigning the list runs OnDepPropChanged, which subscribes to it before the three
			// default entries are added, so each Add is also recorded as a collection change.
			this.ExtraText = new ObservableCollection<string>();
			this.ExtraText.Add( "Item 1" );
			this.ExtraText.Add( "Item 2" );
			this.ExtraText.Add( "Item 3" );
		}

		public static readonly DependencyProperty ExtraTextProperty =
		  DependencyProperty.Register( "ExtraText", typeof( ObservableCollection<string> ), typeof( ItemExtraText ), new PropertyMetadata( null, OnDepPropChanged ) );

		/// <summary>
		/// SelectedItem defaults to -1, and its getter also falls back to -1 if GetValue yields
		/// null.
		/// </summary>
		public static readonly DependencyProperty SelectedItemProperty =
		  DependencyProperty.Register( "SelectedItem", typeof( int ), typeof( ItemExtraText ), new PropertyMetadata( -1, OnDepPropChanged ) );

		#region ISketchItemExtraText implementation

		public ObservableCollection<string> ExtraText
		{
			get { return this.GetValue( ExtraTextProperty ) as ObservableCollection<string>; }
			set { this.SetValue( ExtraTextProperty, value ); }
		}

		public int SelectedItem
		{
			get
			{
				return (int?)this.GetValue( SelectedItemProperty ) ?? -1;
			}
			set { this.SetValue( SelectedItemProperty, value ); }
		}

		#endregion

		public override IEnumerable<IChangeable> OwnedTargets
		{
			get
			{
				return new ItemExtraText[] { this };
			}
		}

		#region INotifyPropertyChanged implementation

		[NonSerialized]
		private PropertyChangedEventHandler handler;

		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				PropertyChangedEventHandler h = this.handler;
				PropertyChangedEventHandler snapshot;
				do
				{
					snapshot = h;
					h = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(
						ref this.handler, (PropertyChangedEventHandler)Delegate.Combine( snapshot, value ), snapshot );
				}
				while ( h != snapshot );
			}
			remove
			{
				PropertyChangedEventHandler h = this.handler;
				PropertyChangedEventHandler snapshot;
				do
				{
					snapshot = h;
					h = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(
						ref this.handler, (PropertyChangedEventHandler)Delegate.Remove( snapshot, value ), snapshot );
				}
				while ( h != snapshot );
			}
		}

		private void OnPropertyChanged( string name )
		{
			PropertyChangedEventHandler h = this.handler;
			if ( h != null )
			{
				h( this, new PropertyChangedEventArgs( name ) );
			}
		}

		#endregion

		private static void OnDepPropChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			ItemExtraText it = d as ItemExtraText;
			if ( it != null )
			{
				it.AddChange( new DependencyChange( e.OldValue, e.NewValue, e.Property ) );
				if ( e.Property == ItemExtraText.ExtraTextProperty )
				{
					ObservableCollection<string> oldCollection = e.OldValue as ObservableCollection<string>;
					ObservableCollection<string> newCollection = e.NewValue as ObservableCollection<string>;
					if ( oldCollection != null )
					{
						// Unsubscribing from the outgoing list keeps its later edits from being
						// recorded against this object.
						oldCollection.CollectionChanged -= new NotifyCollectionChangedEventHandler( it.OnTextChanged );
					}
					if ( newCollection != null )
					{
						newCollection.CollectionChanged += new NotifyCollectionChangedEventHandler( it.OnTextChanged );
					}
				}

				it.OnPropertyChanged( e.Property.Name );
			}
		}

		private void OnTextChanged( Object sender, NotifyCollectionChangedEventArgs e )
		{
			// Records the collection event itself, tagged with ExtraTextProperty, rather than a
			// replacement of the whole list.
			this.AddChange( new ObservableCollectionChange( e, ItemExtraText.ExtraTextProperty ) );
		}

		public ISketchItemExtraText Clone()
		{
			// The constructor first builds the three-entry default list; the initializer then
			// replaces it with a new list of this object's strings, so the two instances never
			// share a collection. ExtraText must be non-null here, because the
			// ObservableCollection copy constructor throws on null.
			return new ItemExtraText() { ExtraText = new ObservableCollection<string>( this.ExtraText ), SelectedItem = this.SelectedItem};
		}
	}
}
