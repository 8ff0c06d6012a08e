/*
 * Draws an overlay around the selected item and holds event handlers that edit that item.
 * Assigning SelectedItem sets the control's DataContext to the item and shows or collapses the
 * overlay. When an item is present it also calls Position, which sizes the overlay and places it
 * on its parent around the item's visual. Position shows the text-item editor only when the item
 * has a text region. The remaining handlers edit the represented item's extra-text list and its
 * lock state.
 */
namespace UISketch.ItemManipulation
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using UISketch.Items;
    using UISketch.Model;

    /// <summary>
    /// Interaction logic for SelectedItemHighlight.xaml
    /// </summary>
    public partial class SelectedItemHighlight : UserControl, INotifyPropertyChanged
    {
        public SelectedItemHighlight()
        {
            InitializeComponent();
        }

        #region dependency properties

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register( "SelectedItem", typeof( IItemRepresentation ), typeof( SelectedItemHighlight ), new PropertyMetadata( null, SelectedItemChanged ) );
        #endregion // dependency properties

        #region Selected item

        public IItemRepresentation SelectedItem
        {
            get
            {
                return GetValue( SelectedItemProperty ) as IItemRepresentation;
            }
            set
            {
                SetValue( SelectedItemProperty, value );
            }
        }

        private static void SelectedItemChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            var handle = d as SelectedItemHighlight;
            if ( handle == null )
            {
                return;
            }
            // DataContext follows the selection, so XAML bindings inside the overlay target the
            // selected item. A null selection clears it.
            handle.DataContext = e.NewValue;

            if ( e.NewValue == null )
            {
                handle.Visibility = Visibility.Collapsed;
            }
            else
            {
                handle.Visibility = Visibility.Visible;
                // Position runs only for a non-null selection, after the overlay has been made
                // visible.
                handle.Position();
            }

            handle.OnPropertyChanged( "SelectedItem" );
        }

        /// <summary>
        /// Margin kept around the item on every side, so the overlay is twice this larger in each
        /// dimension.
        /// </summary>
        const double c_Offset = 12;
        private double Offset
        {
            get
            {
                return c_Offset;
            }
        }

        public void Position()
        {
            var activeItem = SelectedItem;
            if ( activeItem == null )
            {
                return;
            }

            // Position needs a UIElement parent because the item's origin is translated into the
            // parent's coordinates. Canvas.SetLeft and SetTop only take effect when that parent is
            // a Canvas.
            var parent = this.Parent as UIElement;
            if ( parent == null )
            {
                return;
            }

            // Example: an item whose top-left maps to (100, 50) in the parent and which is 80 by
            // 30 gives an overlay 104 by 54 at Left 88, Top 38.
            var translatePoint = activeItem.Representation.TranslatePoint( new Point( 0, 0 ), parent );

            Width = activeItem.Representation.Width + ( Offset * 2 );
            Height = activeItem.Representation.Height + ( Offset * 2 );

            Canvas.SetLeft( this, translatePoint.X - c_Offset );
            Canvas.SetTop( this, translatePoint.Y - c_Offset );

            if ( activeItem.TextItemRegion != null )
            {
                m_TextItemEditor.Visibility = System.Windows.Visibility.Visible;
            }
            else 
            {
                m_TextItemEditor.Visibility = System.Windows.Visibility.Collapsed;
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
        private void AddTextItem( object sender, RoutedEventArgs e )
        {
            var selectedItem = SelectedItem;
            if ( selectedItem == null )
            {
                return;
            }

            var representedItem = selectedItem.RepresentedItem;
            if ( selectedItem.RepresentedItem == null )
            {
                return;
            }

            // Each guard returns quietly when the selection, its represented item or the
            // extra-text holder is null.
            var extraText = representedItem.ExtendedProperties.ExtraText;
            if ( extraText == null )
            {
                return;
            }

            // The new entry is numbered one past the current count, so with two entries it reads
            // "Item 3".
            extraText.ExtraText.Add( string.Format( "Item {0}", extraText.ExtraText.Count + 1 ) );
        }

        private void RemoveTextItem( object sender, RoutedEventArgs e )
        {
            var selectedItem = SelectedItem;
            if ( selectedItem == null )
            {
                return;
            }

            var representedItem = selectedItem.RepresentedItem;
            if ( selectedItem.RepresentedItem == null )
            {
                return;
            }

            var extraText = representedItem.ExtendedProperties.ExtraText;
            if ( extraText == null )
            {
                return;
            }

            // An empty list is left as it is; otherwise the last entry is removed.
            if ( extraText.ExtraText.Count > 0 )
            {
                extraText.ExtraText.RemoveAt( extraText.ExtraText.Count - 1 );
            }
        }

        private void ToggleLock( object sender, RoutedEventArgs e )
        {
            var selectedItem = SelectedItem;
            if ( selectedItem == null || selectedItem.RepresentedItem == null )
            {
                return;
            }

            selectedItem.RepresentedItem.Locked = !selectedItem.RepresentedItem.Locked;
            // Only Shift on its own counts. With Ctrl or Alt also held, the lock changes on this
            // item only.
            if ( Keyboard.Modifiers == ModifierKeys.Shift )
            {
                // After the flip, Shift copies the item's new lock state to every descendant.
                SetChildLocks( selectedItem.RepresentedItem, selectedItem.RepresentedItem.Locked );
            }
        }

        /// <summary>
        /// Depth-first recursion over Items that sets the item itself and each descendant to the
        /// given state. The top item already holds that value when called from ToggleLock.
        /// </summary>
        private void SetChildLocks( ISketchItem representedItem, bool locked )
        {
            representedItem.Locked = locked;
            foreach ( var item in representedItem.Items )
            {
                SetChildLocks( item, locked );
            }
        }

    }
}
