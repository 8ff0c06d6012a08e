/*
 * Immutable horizontal snap guide: the constructor stores a position, an origin point and edge
 * flags, each exposed read-only, while Orientation is fixed at Horizontal.
 */
using System.Windows;
using UISketch.Model;
using UISketch.Model.Basic;

namespace UISketch.Model.Basic
{
    class HorizontalSnapLine :
        ISnapLine
    {
        public HorizontalSnapLine(double position, Point origin, SnapEdge edges)
        {
            this.Position = position;
            this.Origin = origin;
            this.Edges = edges;
        }

        #region ISnapLine Members

        /// <summary>
        /// Items in this folder pass a Y coordinate here.
        /// </summary>
        public double Position { get; private set; }
        public SnapOrientation Orientation
        {
            get { return SnapOrientation.Horizontal; }
        }
        public Point Origin { get; private set; }
        public SnapEdge Edges { get; private set; }

        #endregion
    }
}
