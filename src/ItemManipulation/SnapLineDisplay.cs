/*
 * Places a 10-unit-thick guide strip across the whole parent canvas, centred on a snap line's
 * position. It also offsets its inner grid toward the match origin along the line.
 */
namespace UISketch.ItemManipulation
{
    using System.Windows;
    using System.Windows.Controls;
    using UISketch.Util;

    /// <summary>
    /// Interaction logic for SnapLineDisplay.xaml
    /// </summary>
    public partial class SnapLineDisplay : UserControl
    {
        public SnapLineDisplay()
        {
            InitializeComponent();
        }

        internal void Position( SnapLineMatch match, System.Windows.Controls.Canvas parent, Point origin )
        {
            switch ( match.SnapLine.Orientation )
            {
                case Model.SnapOrientation.Horizontal:
                    this.Height = 10;
                    this.Width = parent.ActualWidth;
                    // The fixed column ends 5 units before origin.X, using the same centring
                    // offset as the strip. The row takes the remaining height.
                    m_Left.Width = new GridLength( origin.X - 5 );
                    m_Top.Height = new GridLength( 1, GridUnitType.Star );

                    Canvas.SetLeft( this, 0 );
                    // Subtracting 5 centres the 10-unit strip on the line, so a line at 200 puts
                    // the strip's top at 195.
                    Canvas.SetTop( this, match.SnapLine.Position - 5 );
                    break;
                case Model.SnapOrientation.Vertical:
                    this.Width = 10;
                    this.Height = parent.ActualHeight;
                    m_Left.Width = new GridLength( 1, GridUnitType.Star );
                    m_Top.Height = new GridLength( origin.Y - 5 );

                    Canvas.SetLeft( this, match.SnapLine.Position - 5 );
                    Canvas.SetTop( this, 0 );
                    break;
            }
        }
    }
}
