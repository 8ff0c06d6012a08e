/*
 * Represents an RGBA colour as four double components held in dependency properties that all
 * default to 1.0. Each component change goes through ComponentChanged, which records a
 * DependencyChange with the old and new values and raises PropertyChanged named after the
 * component. The setters return early on an unchanged value, so nothing is recorded then. The
 * colour is its own only owned target, and Clone copies the four components into a new instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UISketch.Changes;
using UISketch.Changes.Interface;
using System.Windows;

namespace UISketch.Model.Basic
{
    [Serializable]
    sealed class ItemColor : DependencyChangeable, ISketchItemColor
    {
        /// <summary>
        /// All four defaults are 1.0, so a new ItemColor reads 1.0 for Alpha, Red, Green and Blue
        /// before any assignment.
        /// </summary>
        public static readonly DependencyProperty AlphaProperty =
          DependencyProperty.Register( "Alpha", typeof( double ), typeof( ItemColor ), new PropertyMetadata( 1.0, ComponentChanged ) );
        public static readonly DependencyProperty RedProperty =
          DependencyProperty.Register( "Red", typeof( double ), typeof( ItemColor ), new PropertyMetadata( 1.0, ComponentChanged ) );
        public static readonly DependencyProperty GreenProperty =
          DependencyProperty.Register( "Green", typeof( double ), typeof( ItemColor ), new PropertyMetadata( 1.0, ComponentChanged ) );
        public static readonly DependencyProperty BlueProperty =
          DependencyProperty.Register( "Blue", typeof( double ), typeof( ItemColor ), new PropertyMetadata( 1.0, ComponentChanged ) );

		[NonSerialized]
		private PropertyChangedEventHandler handler;

		#region INotifyPropertyChanged implementation

		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				// The add and remove accessors use the same lock-free pattern: they retry until
				// CompareExchange finds the field unchanged since the snapshot.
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

		public void OnPropertyChanged( string name )
		{
			PropertyChangedEventHandler h = this.handler;
			if ( h != null )
			{
				h( this, new PropertyChangedEventArgs( name ) );
			}
		}

		#endregion
		
		#region ISketchItemColor implementation

		public double Alpha
		{
			get
			{
				// The cast to double? with ?? keeps the getter at 1.0 should GetValue yield null
				// instead of a boxed double.
				return (double?)GetValue( AlphaProperty ) ?? 1.0;
			}
			set
			{
				// Uses exact comparison; e.g. setting Alpha to 1.0 on a new colour returns here
				// and records no change.
				if ( this.Alpha == value )
				{
					return;
				}
				SetValue( AlphaProperty, value );
			}
		}
		public double Red
		{
			get
			{
				return (double?)GetValue( RedProperty ) ?? 1.0;
			}
			set
			{
				if ( this.Red == value )
				{
					return;
				}
				SetValue( RedProperty, value );
			}
		}
		public double Green
		{
			get
			{
				return (double?)GetValue( GreenProperty ) ?? 1.0;
			}
			set
			{
				if ( this.Green == value )
				{
					return;
				}
				SetValue( GreenProperty, value );
			}
		}
		public double Blue
		{
			get
			{
				return (double?)GetValue( BlueProperty ) ?? 1.0;
			}
			set
			{
				if ( this.Blue == value )
				{
					return;
				}
				SetValue( BlueProperty, value );
			}
		}

		#endregion

		private static void ComponentChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			ItemColor ic = d as ItemColor;
			if ( ic != null )
			{
				ic.AddChange( new DependencyChange( e.OldValue, e.NewValue, e.Property ) );
				ic.OnPropertyChanged( e.Property.Name );
			}
		}

		public override IEnumerable<IChangeable> OwnedTargets
		{
			get 
			{
				return new ItemColor[] { this };
			}
		}

		public ISketchItemColor Clone()
		{
			// The setters skip components equal to the 1.0 defaults, so the copy records changes
			// only for those that differ; e.g. a source with Red 0.5 and the rest at 1.0 yields
			// one change.
			return new ItemColor() { Alpha = this.Alpha, Blue = this.Blue, Green = this.Green, Red = this.Red };
		}
	}
}
