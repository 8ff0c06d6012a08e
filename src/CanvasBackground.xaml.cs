/*
 * Draws a light blue grid of horizontal and vertical lines every 16 pixels inside the content
 * grid, sized to the control's current actual width and height. Each refresh removes the lines
 * from the previous refresh before drawing new ones.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace UISketch
{
    public partial class CanvasBackground : UserControl
    {
        /// <summary>
        /// Holds only the lines this control added, so that a refresh removes them and leaves the
        /// grid's other children alone.
        /// </summary>
        private readonly List<Line> m_GridLines = new List<Line>();

        public CanvasBackground()
        {
            InitializeComponent();
            // The event argument is null here, and RefreshGrid never reads it; before layout the
            // actual size is zero, so this call draws no lines.
            this.RefreshGrid(this, null);
        }

        private void RefreshGrid(object sender, SizeChangedEventArgs e)
        {
            foreach (var line in this.m_GridLines)
                this.m_ContentGrid.Children.Remove(line);
            this.m_GridLines.Clear();

            var lightBlue = new SolidColorBrush(Color.FromArgb(0x60, 0xC0, 0xC0, 0xFF));
            // Integer division gives one line per full 16-pixel step; for example, a height of 100
            // gives 6 lines at y = 16.5 through 96.5. The half-pixel offset centers each 1-pixel
            // stroke on a device pixel.
            for (int i = 1; i <= (int)this.ActualHeight / 16; i++)
            {
                var line = new Line();
                line.X1 = 0;
                line.X2 = this.ActualWidth;
                line.Y1 = 16 * i + 0.5;
                line.Y2 = line.Y1;
                line.Visibility = Visibility.Visible;
                line.Stroke = lightBlue;

                this.m_GridLines.Add(line);
                this.m_ContentGrid.Children.Add(line);
            }

            // This loop repeats the same 16-pixel spacing along the width for the vertical lines.
            for (int i = 1; i <= (int)this.ActualWidth / 16; i++)
            {
                var line = new Line();
                line.Y1 = 0;
                line.Y2 = this.ActualHeight;
                line.X1 = 16 * i + 0.5;
                line.X2 = line.X1;
                line.Visibility = Visibility.Visible;
                line.Stroke = lightBlue;

                this.m_GridLines.Add(line);
                this.m_ContentGrid.Children.Add(line);
            }
        }
    }
}
