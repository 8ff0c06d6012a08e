/*
 * Stacks every child in the same rectangle and shows one at a time. Setting CurrentPage fades the
 * chosen child in, fades the others out and leaves only the chosen one hit-testable. Measure and
 * arrange give every child the full panel area. OnVisualChildrenChanged sets each newly added
 * child's starting opacity to match the current selection, so a page added later does not appear
 * over the active one. The background is black at alpha 32 out of 255.
 */
namespace UISketch.ItemManipulation
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class PropertyPageChooser : Panel, INotifyPropertyChanged
    {
        public PropertyPageChooser()
        {
            this.Background = new SolidColorBrush( new Color() { A = 32 } );
        }

        #region Property: CurrentPage

        private PropertyPageContents m_CurrentPage;

        public PropertyPageContents CurrentPage
        {
            get
            {
                return m_CurrentPage;
            } 
            set
            {
                // Reassigning the same page does nothing, so no event is raised and no animation
                // restarts.
                if ( object.ReferenceEquals( m_CurrentPage, value ) )
                {
                    return;
                }

                m_CurrentPage = value;
                OnPropertyChanged( "CurrentPage" );

                // Each child is compared by reference with the new page, so a null value fades
                // every child out.
                foreach ( UIElement page in this.InternalChildren )
                {
                    double fadeTo = 0;
                    if ( page == value )
                    {
                        page.IsHitTestVisible = true;
                        fadeTo = 1;
                    }
                    else
                    {
                        page.IsHitTestVisible = false;
                    }

                    // Children already at their target opacity are skipped. During a running
                    // animation Opacity reports the current animated value, so a new animation
                    // starts from there.
                    if ( page.Opacity != fadeTo )
                    {
                        // Z-index 1 lifts the incoming page above the outgoing ones during the
                        // cross-fade.
                        Panel.SetZIndex( page, fadeTo > 0.5 ? 1 : 0 );
                        // A 0.15 second fade: a fade-out accelerates over its first half, and a
                        // fade-in decelerates over its second half.
                        var easing = new System.Windows.Media.Animation.DoubleAnimation()
                        {
                            From = page.Opacity,
                            To = fadeTo,
                            Duration = new Duration( TimeSpan.FromSeconds( 0.15 ) ),
                            AccelerationRatio = fadeTo == 0 ? 0.5 : 0,
                            DecelerationRatio = fadeTo == 0 ? 0 : 0.5,
                        };
                        page.BeginAnimation( FrameworkElement.OpacityProperty, easing );
                    }
                }
            }
        }

        #endregion

        #region Override: MeasureOverride

        protected override System.Windows.Size MeasureOverride( System.Windows.Size availableSize )
        {
            // Under unbounded space, such as inside a vertical StackPanel, an infinite dimension
            // becomes 100. An infinite height therefore yields a 100-unit-high panel.
            if ( double.IsInfinity( availableSize.Width ) )
            {
                availableSize.Width = 100;
            }
            if ( double.IsInfinity( availableSize.Height ) )
            {
                availableSize.Height = 100;
            }

            foreach ( UIElement element in this.Children )
            {
                // InvalidateMeasure forces each child to re-measure even when availableSize
                // matches its last pass.
                element.InvalidateMeasure();
                element.Measure( availableSize );
            }

            // Returns the whole available size, so the panel claims all the space it is offered,
            // whatever its children want.
            return availableSize;
        }

        #endregion

        #region Override: ArrangeOverride

        protected override System.Windows.Size ArrangeOverride( System.Windows.Size finalSize )
        {
            foreach ( UIElement element in this.Children )
            {
                // Every child gets the same rectangle at the origin, which is what lets the pages
                // overlap.
                element.Arrange( new System.Windows.Rect( new System.Windows.Point( 0, 0 ), finalSize ) );
            }

            return finalSize;
        }

        #endregion

        #region Override: OnVisualChildrenChanged

        protected override void OnVisualChildrenChanged( DependencyObject visualAdded, DependencyObject visualRemoved )
        {
            base.OnVisualChildrenChanged( visualAdded, visualRemoved );

            var element = visualAdded as System.Windows.UIElement;
            if ( element == null )
            {
                return;
            }

            if ( element == m_CurrentPage )
            {
                element.Opacity = 1;
            }
            else
            {
                element.Opacity = 0;
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged( string name )
        {
            if ( PropertyChanged != null )
            {
                PropertyChanged( this, new PropertyChangedEventArgs( name ) );
            }
        }

        #endregion
    }
}
