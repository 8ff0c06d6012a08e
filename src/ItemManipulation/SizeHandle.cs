/*
 * Resizes an item by dragging one edge or corner. Direction picks which edges move, and Resize
 * applies a pointer offset to the represented item's width and height. For left or top edges it
 * also moves the item's position in its container. The Item dependency property supplies the
 * default target and raises PropertyChanged when it changes.
 */
namespace UISketch.ItemManipulation
{
    using System.ComponentModel;
    using System.Windows;
    using UISketch.Items;

    /// <summary>
    /// Interaction logic for SizeHandle.xaml
    /// </summary>
    public partial class SizeHandle : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        public static readonly DependencyProperty ItemProperty =
            DependencyProperty.Register( "Item", typeof( IItemRepresentation ), typeof( SizeHandle ), new PropertyMetadata( null, OnItemChanged ) );

        private PropertyChangedEventHandler m_PropertyChanged;

        private static void OnItemChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            var handle = d as SizeHandle;
            if ( handle == null )
            {
                return;
            }
            handle.OnPropertyChanged( "Item" );
            handle.OnItemPropertyChanged( e );
        }

        private void OnItemPropertyChanged( DependencyPropertyChangedEventArgs e )
        {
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

        public HandleDirection Direction
        {
            get;
            set;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                m_PropertyChanged += value;
            }
            remove
            {
                m_PropertyChanged -= value;
            }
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

        public SizeHandle()
        {
            InitializeComponent();
        }

        public void Resize( IItemRepresentation item, Point offset )
        {
            // Requires the item, its represented item and that item's Container to be non-null.
            // The position is read from and written back to the container.
            var origin = item.RepresentedItem.Container.PositionOfItem( item.RepresentedItem );

            var targetOrigin = origin;

            // Left-side handles shift the origin right by offset.X and shrink the width by the
            // same amount, keeping the right edge fixed. Right-side handles only change the width.
            if ( Direction == HandleDirection.TopLeft || Direction == HandleDirection.Left || Direction == HandleDirection.BottomLeft )
            {
                targetOrigin.X += offset.X;
                item.RepresentedItem.Width -= offset.X;
            }
            if ( Direction == HandleDirection.TopRight || Direction == HandleDirection.Right || Direction == HandleDirection.BottomRight )
            {
                item.RepresentedItem.Width += offset.X;
            }
            // Top and bottom edges follow the same rule on Y and Height. Example: a TopLeft drag
            // of (10, -5) on an item at (50, 50) sized 100 by 80 gives origin (60, 45), width 90
            // and height 85.
            if ( Direction == HandleDirection.TopLeft || Direction == HandleDirection.Top || Direction == HandleDirection.TopRight )
            {
                targetOrigin.Y += offset.Y;
                item.RepresentedItem.Height -= offset.Y;
            }
            if ( Direction == HandleDirection.BottomLeft || Direction == HandleDirection.Bottom || Direction == HandleDirection.BottomRight )
            {
                item.RepresentedItem.Height += offset.Y;
            }

            // Right, bottom and bottom-right handles leave the origin unchanged, so the
            // container's position is written only when a left or top edge moved.
            if ( !object.Equals( origin, targetOrigin ) )
            {
                item.RepresentedItem.Container.SetPositionOfItem( item.RepresentedItem, targetOrigin );
            }
        }

        /// <summary>
        /// Uses the bound Item, so Item must be set before this is called.
        /// </summary>
        public void Resize( Point offset )
        {
            Resize( this.Item, offset );
        }
    }
}
