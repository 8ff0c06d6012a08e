/*
 * Wraps a single BitmapSource as a changeable, serializable image setting for a sketch item. Each
 * change of ImageSource runs OnDepPropChanged, which records a DependencyChange with the old and
 * new bitmaps and raises PropertyChanged. The object is its own only owned target, and Clone makes
 * a new instance over the same bitmap.
 */
using System;
using System.Collections.Generic;
using UISketch.Changes;
using System.Windows;
using System.Windows.Media.Imaging;
using UISketch.Changes.Interface;
using System.ComponentModel;

namespace UISketch.Model.Basic
{
	[Serializable]
	internal class ImageProperties : DependencyChangeable, ISketchItemImageProperties
	{
		public static readonly DependencyProperty ImageSourceProperty =
		  DependencyProperty.Register( "ImageSource", typeof( BitmapSource ), typeof( ImageProperties ), new PropertyMetadata( null, OnDepPropChanged ) );

		/// <summary>
		/// Marked NonSerialized so subscribers are not written out with the object; a deserialized
		/// instance starts with no handlers.
		/// </summary>
		[NonSerialized]
		private PropertyChangedEventHandler handler;

		#region ISketchItemImageProperties implementation

		public BitmapSource ImageSource
		{
			get { return this.GetValue( ImageSourceProperty ) as BitmapSource; }
			set { this.SetValue( ImageSourceProperty, value ); }
		}

		public override IEnumerable<IChangeable> OwnedTargets
		{
			get { return new ImageProperties[] { this }; }
		}

		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				// Lock-free add: the accessor combines the new handler onto a snapshot and retries
				// when CompareExchange shows another thread changed the field in between.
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

		private void OnPropertyChanged( string propName )
		{
			PropertyChangedEventHandler h = this.handler;
			if ( h != null )
			{
				h( this, new PropertyChangedEventArgs( propName ) );
			}
		}

		public ISketchItemImageProperties Clone()
		{
			// The copy refers to the same BitmapSource object; only the wrapper is new.
			return new ImageProperties() { ImageSource = this.ImageSource };
		}

		#endregion

		private static void OnDepPropChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			ImageProperties ip = d as ImageProperties;
			if ( ip != null )
			{
				ip.AddChange( new DependencyChange( e.OldValue, e.NewValue, e.Property ) );
				ip.OnPropertyChanged( e.Property.Name );
			}
		}
	}
}
