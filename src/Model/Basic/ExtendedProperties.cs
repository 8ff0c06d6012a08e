/*
 * Holds a sketch item's optional extra settings as dependency properties whose values are
 * themselves changeable objects: image, foreground and background colours, link, state, text style
 * and extra text. Each change of one of these values runs DepPropChanged. It records a
 * NewObjectChange with the old and new objects, raises PropertyChanged with the property name, and
 * hands this object's Propagator from the outgoing child to the incoming one. OwnedTargets
 * flattens this object and every set child into one sequence. Clone builds a copy by cloning each
 * child.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using UISketch.Changes;
using UISketch.Changes.Interface;
using System.ComponentModel;

namespace UISketch.Model.Basic
{
	internal class ExtendedProperties : DependencyChangeable, ISketchItemExtendedProperties
	{
        /// <summary>
        /// Every property registers with a null default and the same DepPropChanged callback, so
        /// all seven share one change path.
        /// </summary>
        public static readonly DependencyProperty ImagePropertiesProperty =
          DependencyProperty.Register( "ImageProperties", typeof( ISketchItemImageProperties ), typeof( ExtendedProperties ), new PropertyMetadata( null, DepPropChanged ) );

        public static readonly DependencyProperty ForegroundProperty =
          DependencyProperty.Register( "Foreground", typeof( ISketchItemColor ), typeof( ExtendedProperties ), new PropertyMetadata( null, DepPropChanged ) );

        public static readonly DependencyProperty BackgroundProperty =
          DependencyProperty.Register( "Background", typeof( ISketchItemColor ), typeof( ExtendedProperties ), new PropertyMetadata( null, DepPropChanged ) );

        public static readonly DependencyProperty LinkProperty =
          DependencyProperty.Register( "Link", typeof( ISketchItemLink ), typeof( ExtendedProperties ), new PropertyMetadata( null, DepPropChanged ) );

        public static readonly DependencyProperty StateProperty =
          DependencyProperty.Register( "State", typeof( ISketchItemState ), typeof( ExtendedProperties ), new PropertyMetadata( null, DepPropChanged ) );

		public static readonly DependencyProperty TextStyleProperty =
		  DependencyProperty.Register( "TextStyle", typeof( ISketchItemTextStyle ), typeof( ExtendedProperties ), new PropertyMetadata( null, DepPropChanged ) );

		public static readonly DependencyProperty ExtraTextProperty =
		  DependencyProperty.Register( "ExtraText", typeof( ISketchItemExtraText ), typeof( ExtendedProperties ), new PropertyMetadata( null, DepPropChanged ) );

		public ISketchItemState State
		{
            get { return this.GetValue( StateProperty ) as ISketchItemState; }
			set
			{
				// Unlike the other setters, State also skips values that are equal by Equals, so
				// an equal but distinct state object records no change and the current object and
				// its propagator stay in place.
				ISketchItemState cur = this.State;
			
				//Same as current object - nothing to do
				if ( object.ReferenceEquals( value, cur ) )
				{
					return;
				}

				//Same value as current value - nothing to do
				if ( object.Equals( value, cur ) )
				{
					return;
				}

				this.SetValue( StateProperty, value );
			}
		}
		public ISketchItemImageProperties ImageProperties
		{
            get { return this.GetValue( ImagePropertiesProperty ) as ISketchItemImageProperties; }
			// Only the same reference is skipped here; an equal but distinct object still replaces
			// the current one and is recorded.
			set
			{
				//Same as current object - nothing to do
				if ( object.ReferenceEquals( value, this.ImageProperties ) )
				{
					return;
				}

				this.SetValue( ImagePropertiesProperty, value );
			}
		}

		public ISketchItemColor Foreground
		{
			get { return this.GetValue( ForegroundProperty ) as ISketchItemColor; }
			set
			{
				//Same as current object - nothing to do
				if ( object.ReferenceEquals( value, this.Foreground ) )
				{
					return;
				}

				this.SetValue( ForegroundProperty, value );
			}
		}

		public ISketchItemColor Background
		{
			get { return this.GetValue( BackgroundProperty ) as ISketchItemColor; }
			set
			{
				//Same as current object - nothing to do
				if ( object.ReferenceEquals( value, this.Background ) )
				{
					return;
				}

				this.SetValue( BackgroundProperty, value );
			}
		}

		public ISketchItemLink Link
		{
			get { return this.GetValue( LinkProperty ) as ISketchItemLink; }
			set
			{
				//Same as current object - nothing to do
				if ( object.ReferenceEquals( value, this.Link ) )
				{
					return;
				}

				this.SetValue( LinkProperty, value );
			}
		}

		public ISketchItemTextStyle TextStyle
		{
			get { return this.GetValue( TextStyleProperty ) as ISketchItemTextStyle; }
			set
			{
				//Same as current object - nothing to do
				if ( object.ReferenceEquals( value, this.TextStyle ) )
				{
					return;
				}

				this.SetValue( TextStyleProperty, value );
			}
		}

		public ISketchItemExtraText ExtraText
		{
			get { return this.GetValue( ExtraTextProperty ) as ISketchItemExtraText; }
			set
			{
				//Same as current object - nothing to do
				if ( object.ReferenceEquals( value, this.ExtraText ) )
				{
					return;
				}

				this.SetValue( ExtraTextProperty, value );
			}
		}

		/// <summary>
		/// Lists the seven child slots in a fixed order; unset slots appear as null entries, which
		/// callers must skip.
		/// </summary>
		private IEnumerable<IChangeable> Children
		{
			get
			{
				return new IChangeable[] { 
				                             this.ImageProperties,
											 this.Foreground,
											 this.Background,
											 this.Link,
											 this.State,
											 this.TextStyle,
											 this.ExtraText
				                         };
			}
		}

		/// <summary>
		/// Yields this object first, then the owned targets of each set child in Children order;
		/// e.g. with only Foreground and State set, the sequence is this, Foreground's targets,
		/// then State's targets.
		/// </summary>
		public override IEnumerable<IChangeable> OwnedTargets
		{
			get 
			{ 
				yield return this;
				foreach ( IChangeable child in this.Children )
				{
					if ( child != null )
					{
						foreach ( IChangeable owned in child.OwnedTargets )
						{
							yield return owned;
						}
					}
				}
			}
		}

		private static void DepPropChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			ExtendedProperties ep = d as ExtendedProperties;
			if ( ep != null )
			{
				// Both values are cast to IChangeable, so a null on either side, as when a slot is
				// first set or cleared, is passed on as null.
				ep.AddChange( new NewObjectChange( e.OldValue as IChangeable, e.NewValue as IChangeable, e.Property ) );
				ep.OnPropertyChanged( e.Property.Name );
				// The replaced child gets a null propagator and the new child receives this
				// object's Propagator, so only the child currently held stays linked to it.
				IChangePropagateSetter oldSetter = e.OldValue as IChangePropagateSetter;
				IChangePropagateSetter newSetter = e.NewValue as IChangePropagateSetter;
				if ( oldSetter != null )
				{
					oldSetter.SetPropagator( null );
				}
				if ( newSetter != null )
				{
					newSetter.SetPropagator( ep.Propagator );
				}
			}
		}

		/// <summary>
		/// Each set child is copied through its own Clone and assigned through the setters.
		/// DepPropChanged therefore runs on the copy and links each cloned child to the copy's
		/// Propagator; unset slots stay null.
		/// </summary>
		public ISketchItemExtendedProperties Clone()
		{
			ExtendedProperties extProperties = new ExtendedProperties();
			if ( this.ImageProperties != null )
			{
				extProperties.ImageProperties = this.ImageProperties.Clone();
			}
			if ( this.Foreground != null )
			{
				extProperties.Foreground = this.Foreground.Clone();
			}
			if ( this.Background != null )
			{
				extProperties.Background = this.Background.Clone();
			}
			if ( this.Link != null )
			{
				extProperties.Link = this.Link.Clone();
			}
			if ( this.State != null )
			{
				extProperties.State = this.State.Clone();
			}
			if ( this.TextStyle != null )
			{
				extProperties.TextStyle = this.TextStyle.Clone();
			}
			if ( this.ExtraText != null )
			{
				extProperties.ExtraText = this.ExtraText.Clone();
			}
			return extProperties;
		}

		#region INotifyPropertyChanged implementation

		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged( string propertyName )
		{
			// The delegate is copied to a local before the null check, so the call uses the
			// handler list read at that moment.
			PropertyChangedEventHandler handler = this.PropertyChanged;
			if ( handler != null )
			{
				handler( this, new PropertyChangedEventArgs( propertyName ) );
			}
		}

		#endregion
	}
}
