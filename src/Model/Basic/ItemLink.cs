/*
 * Stores a linked page number for a sketch item in a private dependency property that defaults to
 * -1. Setting LinkedPage to a different value runs LinkChanged, which records a DependencyChange
 * and raises PropertyChanged. The link is its own only owned target, and Clone rebuilds it from
 * the current page number.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using UISketch.Changes;
using System.ComponentModel;
using UISketch.Changes.Interface;

namespace UISketch.Model.Basic
{
	[Serializable]
	internal class ItemLink : DependencyChangeable, ISketchItemLink
	{
		public ItemLink()
		{
		}

		public ItemLink( int page )
		{
			// This goes through the setter, so ItemLink(-1) leaves the default in place and
			// records no change, while ItemLink(3) records one change from -1 to 3.
			this.LinkedPage = page;
		}

		/// <summary>
		/// The field is private, so callers reach the value only through LinkedPage.
		/// </summary>
		private static readonly DependencyProperty s_DpLink = DependencyProperty.Register( "LinkedPage", typeof( int ), typeof( ItemLink ), new PropertyMetadata( -1, LinkChanged ) );

		#region ISketchItemLink implementation

		public int LinkedPage
		{
			get
			{
				return (int?)this.GetValue( s_DpLink ) ?? -1;
			}
			set
			{
				if ( this.LinkedPage == value )
				{
					return;
				}

				this.SetValue( s_DpLink, value );
			}
		}

		#endregion

		private static void LinkChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			ItemLink il = d as ItemLink;
			if ( il != null )
			{
				il.AddChange( new DependencyChange( e.OldValue, e.NewValue, e.Property ) );
				il.OnPropertyChanged( e.Property.Name );
			}
		}

		public override IEnumerable<IChangeable> OwnedTargets
		{
			get
			{
				return new ItemLink[] { this };
			}
		}

		#region INotifyPropertyChanged implementation

		[NonSerialized]
		private PropertyChangedEventHandler handler;

		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				// Lock-free subscription: each attempt combines the handler onto a snapshot and
				// retries if another thread swapped the field first.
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

		private void OnPropertyChanged( string propertyName )
		{
			PropertyChangedEventHandler h = this.handler;
			if ( h != null )
			{
				h( this, new PropertyChangedEventArgs( propertyName ) );
			}
		}

		#endregion

		public ISketchItemLink Clone()
		{
			// The copy is built through the page constructor, so a link still at -1 gives a copy
			// with no recorded change.
			return new ItemLink( this.LinkedPage );
		}
	}
}
