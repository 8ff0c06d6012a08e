/*
 * A clipping canvas that hosts a contained item and keeps a two-way link with it. Assigning Item
 * points that item's ContainerRegion back at this region and releases the previous item's link.
 * The change callback first raises PropertyChanged for Item, then updates the links.
 */
namespace UISketch.Items
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    public class ContainedItemRegion : Canvas, INotifyPropertyChanged
    {
        public ContainedItemRegion()
        {
            // Children that extend past the region's bounds are cut off at its edges.
            ClipToBounds = true;
        }

        #region Dependency Properties

        /// <summary>
        /// Defaults to null, so a new region starts with no item and no link.
        /// </summary>
        public static readonly DependencyProperty ItemProperty =
            DependencyProperty.Register( "Item", typeof( IItemRepresentation ), typeof( ContainedItemRegion ), new PropertyMetadata( null, OnItemChanged ) );

        private static void OnItemChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            var representation = d as ContainedItemRegion;
            if ( representation == null )
            {
                return;
            }
            representation.OnPropertyChanged( "Item" );
            representation.OnItemPropertyChanged( e );
        }

        private void OnItemPropertyChanged( DependencyPropertyChangedEventArgs e )
        {
            var oldItem = e.OldValue as IItemRepresentation;
            var newItem = e.NewValue as IItemRepresentation;

            // The old item is released only if it still points here, so an item already moved to
            // another region keeps its new link.
            if ( oldItem != null && oldItem.ContainerRegion == this )
            {
                oldItem.ContainerRegion = null;
            }

            if ( newItem != null )
            {
                // The new item's link is replaced by this region, whatever region it named before.
                newItem.ContainerRegion = this;
            }
        }

        public IItemRepresentation Item
        {
            get
            {
                return GetValue( ItemProperty ) as IItemRepresentation;
            }
            set
            {
                SetValue( ItemProperty, value );
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        private PropertyChangedEventHandler m_PropertyChanged;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { m_PropertyChanged += value; }
            remove { m_PropertyChanged -= value; }
        }

        private void OnPropertyChanged( string propName )
        {
            var handler = m_PropertyChanged;
            if ( handler != null )
            {
                handler( this, new PropertyChangedEventArgs( propName ) );
            }
        }

        #endregion
    }
}
