using System;
using System.Collections.Generic;
using System.Windows;
using UISketch.Model;

namespace UISketch.Util
{
    /// <summary>
    /// Utility functions for doing the snapping of items to other items.
    /// The added complexity of three snap edges means it isn't quite as simple as it
    /// might first seem.
    /// </summary>
    static class SnapHelper
    {
        /// <summary>
        /// Distances are compared with &lt;=, so a gap of exactly 4 units still snaps.
        /// </summary>
        public const float SnapDistance = 4.0f;

        /// <summary>
        /// Determines whether a graphical item bounded by the given coordinates would
        /// "snap" against one or more guides (along the snappable edges) in the given
        /// <paramref name="snapLineSource"/>.
        /// </summary>
        /// <remarks>
        /// <para><b>Terminology</b><br/>
        /// For horizontal SnapLines, the Near edge is at the top and the Far edge is at bottom. For
        /// vertical SnapLines, the Near edge is the left and the Far edge is the right.
        /// </para></remarks>
        /// <param name="topLeft"><see cref="Point">Coordinates</see> of the top-left corner of
        /// the item.</param>
        /// <param name="itemSize"><see cref="Size">Size</see> of the item.</param>
        /// <param name="snapLineSource">Collection of <see cref="ISnapLine">snap lines</see>.</param>
        /// <returns>Sequence of <see cref="SnapLineMatch"/>es where the supplied item would 
        /// snap against a <see cref="ISnapLine"/> in the given <paramref name="snapLineSource"/>.
        /// </returns>
        public static IEnumerable<SnapLineMatch> PossibleSnapLines(Point topLeft, Size itemSize, ISnapLineSource snapLineSource)
        {
            // Coordinates are taken to grow downward and to the right, so the bottom-right corner
            // is the top-left plus the size.
            Point bottomRight = new Point(topLeft.X + itemSize.Width, topLeft.Y + itemSize.Height);
            Point center = new Point(topLeft.X + itemSize.Width / 2, topLeft.Y + itemSize.Height / 2);

            foreach (var line in snapLineSource.SnapLines)
            {
                double posNear, posCenter, posFar;

                // Work out coordinates of the edges of our bounding box
                switch (line.Orientation)
                {
                    // A horizontal line sits at a Y position, so it is compared with the Y values
                    // of the item's edges.
                    case SnapOrientation.Horizontal:
                        posNear = topLeft.Y;
                        posCenter = center.Y;
                        posFar = bottomRight.Y;
                        break;

                    case SnapOrientation.Vertical:
                        posNear = topLeft.X;
                        posCenter = center.X;
                        posFar = bottomRight.X;
                        break;

                    default:
                        // Lines with any other orientation are skipped.
                        continue;
                }

                // Now we've got the necessary coordinates, work out whether we're snapping
                // against the alignment guide. Prefer centers.
                // Note that only one 'near' edge. Only one 'far' edge.
                if ((line.Edges & SnapEdge.Center) != 0 && Math.Abs(posCenter - line.Position) <= SnapDistance)
                {
                    // Because of the else-if chain, each line gives at most one match, in the
                    // order center, then near, then far. An edge that fits but is lower in that
                    // order is not reported.
                    yield return new SnapLineMatch(line, SnapEdge.Center);
                }
                else if ((line.Edges & SnapEdge.Near) != 0 && Math.Abs(posNear - line.Position) <= SnapDistance)
                {
                    yield return new SnapLineMatch(line, SnapEdge.Near);
                }
                else if ((line.Edges & SnapEdge.Far) != 0 && Math.Abs(posFar - line.Position) <= SnapDistance)
                {
                    yield return new SnapLineMatch(line, SnapEdge.Far);
                }
            }
        }

        // A helper function to get the edges of a snap line that can be snapped.
        private static SnapEdge SnappableEdges(SnapEdge edge)
        {
            return (
                    ((edge & SnapEdge.SnapCenter) != 0 ? SnapEdge.Center : 0) |
                    ((edge & SnapEdge.SnapNear) != 0 ? SnapEdge.Near : 0) |
                    ((edge & SnapEdge.SnapFar) != 0 ? SnapEdge.Far : 0));
        }

        /// <summary>
        /// Determines whether any of the given ISnapLines would snap against one another.
        /// </summary>
        /// <param name="snappableLines">Sequence of <see cref="ISnapLine">snap lines</see> to snap.</param>
        /// <param name="snapLineSource">Collection of <see cref="ISnapLine">snap lines</see>
        /// against which snapping is performed.</param>
        /// <returns>Sequence of <see cref="SnapLineMatch">snap line matches</see> for possible
        /// snaps.</returns>
        public static IEnumerable<SnapLineMatch> PossibleSnapLines(IEnumerable<ISnapLine> snappableLines, ISnapLineSource snapLineSource)
        {
            List<ISnapLine> snapLines = new List<ISnapLine>();
            foreach (var line in snappableLines)
            {
                // Only lines with at least one Snap* flag can move. A sequence with none of them
                // yields nothing.
                if ((line.Edges & SnapEdge.SnapAll) != 0)
                    snapLines.Add(line);
            }

            if (snapLines.Count != 0)
            {
                foreach (var staticsnap in snapLineSource.SnapLines)
                {
                    foreach (var snap in snapLines)
                    {
                        // Skip mismatched orientations
                        if (snap.Orientation != staticsnap.Orientation)
                            continue;

                        // Find intersection of snappable and snappable-to edge sets
                        SnapEdge commonEdges = SnappableEdges(snap.Edges) & staticsnap.Edges;
                        // The moving line's Snap* flags are turned into edge flags, so the two
                        // edge sets can be compared directly.
                        if (commonEdges == 0)
                            continue;

                        // If one of the matched snap lines is snappable-only, the other lines
                        // must have a snappable edge for this edge to be snappable.
                        // eg. alignment guides should not snap against other guides, but the bounding
                        // box always has to snap against guides...
                        if (((snap.Edges & SnapEdge.OnlySnappable) != 0 &&
                            (staticsnap.Edges & SnapEdge.SnapAll) == 0) ||
                            ((staticsnap.Edges & SnapEdge.OnlySnappable) != 0 &&
                            (snap.Edges & SnapEdge.SnapAll) == 0))
                        {
                            // A line flagged OnlySnappable pairs only with a partner that has a
                            // Snap* flag. Two guides that are both OnlySnappable never match.
                            continue;
                        }

                        // Every matching pair is yielded, so one moving line can give several
                        // matches.
                        if (Math.Abs(staticsnap.Position - snap.Position) <= SnapDistance)
                            yield return new SnapLineMatch(staticsnap, snap, commonEdges);
                    }
                }
            }
        }

        /// <summary>
        /// Calculates new position of given item, in response to a given snap directive.
        /// </summary>
        /// <param name="itemBounds"><see cref="Rect">Coordinates</see> of item requesting
        /// a snap.</param>
        /// <param name="snapLine">ISnapLine providing directions as to how this item should be
        /// moved due to snapping.</param>
        /// <returns>New coordinates of the moved item.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="snapLine"/> is <c>null</c>.
        /// </exception>
        public static Point Snap(Rect itemBounds, SnapLineMatch snapLine)
        {
            if (snapLine == null)
                throw new ArgumentNullException("snapLine");   

            // A match with a partner line shifts the item by the gap between the two lines and
            // keeps its size. A target at 100 and a snapped line at 97 move the item 3 units down
            // or right.
            if (snapLine.SnappedAgainst != null)
            {
                // When snapping against a proper guide, we keep item relative offset constant.
                // Actual calculated new position has to be adjusted with this quantity.
                double delta = snapLine.SnapLine.Position - snapLine.SnappedAgainst.Position;

                switch (snapLine.SnapLine.Orientation)
                {
                    case SnapOrientation.Horizontal:
                        return new Point(itemBounds.TopLeft.X, itemBounds.TopLeft.Y + delta);

                    case SnapOrientation.Vertical:
                        return new Point(itemBounds.TopLeft.X + delta, itemBounds.TopLeft.Y);

                    default:
                        return itemBounds.TopLeft;
                }
            }
            else
            {
                // When snapping against a snap-only ISnapLine, we snap relatively to the supplied
                // edge.
                switch (snapLine.SnapEdge)
                {
                    case SnapEdge.Near:
                        if (snapLine.SnapLine.Orientation == SnapOrientation.Horizontal)
                            return new Point(itemBounds.TopLeft.X, snapLine.SnapLine.Position);
                        else
                            return new Point(snapLine.SnapLine.Position, itemBounds.TopLeft.Y);

                    case SnapEdge.Far:
                        if (snapLine.SnapLine.Orientation == SnapOrientation.Horizontal)
                            return new Point(
                                itemBounds.TopLeft.X,
                                snapLine.SnapLine.Position - itemBounds.Height);
                        else
                            return new Point(
                                snapLine.SnapLine.Position - itemBounds.Width,
                                itemBounds.TopLeft.Y);

                    // The result is floored so a centered item lands on a whole unit. A line at 50
                    // with height 15 gives floor(42.5) = 42.
                    case SnapEdge.Center:
                        if (snapLine.SnapLine.Orientation == SnapOrientation.Horizontal)
                            return new Point(
                                itemBounds.TopLeft.X,
                                Math.Floor(
                                    snapLine.SnapLine.Position - itemBounds.Height / 2));
                        else
                            return new Point(
                                Math.Floor(
                                    snapLine.SnapLine.Position - itemBounds.Width / 2),
                                itemBounds.TopLeft.Y);

                    // A single-line match whose edge is not exactly one of Near, Far or Center
                    // leaves the item where it is.
                    default:
                        return itemBounds.TopLeft;
                }
            }
        }

        // Convenience version of the above function.
        public static Point Snap(Point itemPos, SnapLineMatch snapLine)
        {
            if (snapLine == null)
                throw new ArgumentNullException("snapLine");

            // Only matches with a partner line can move a bare point. Without a partner, the point
            // is returned unchanged.
            if (snapLine.SnappedAgainst != null)
            {
                double delta = snapLine.SnapLine.Position - snapLine.SnappedAgainst.Position;

                switch (snapLine.SnapLine.Orientation)
                {
                    case SnapOrientation.Horizontal:
                        return new Point(itemPos.X, itemPos.Y + delta);

                    case SnapOrientation.Vertical:
                        return new Point(itemPos.X + delta, itemPos.Y);

                    default:
                        return itemPos;
                }
            }
            else
                return itemPos;
        }
    }

    /// <summary>
    /// Information about the positions and edges of two lines that would make
    /// them snap, or about one line and a specified edge that would make them snap.
    /// </summary>
    /// <remarks>
    /// <para>In the latter case, <see cref="SnappedAgainst"/> will be <c>null</c>.</para>
    /// </remarks>
    sealed class SnapLineMatch
    {
        /// <summary>
        /// Creates a SnapLineMatch with info about a line that two lines would align against.
        /// </summary>
        /// <param name="snapLine">The line that the other line would snap against.</param>
        /// <param name="snapEdge">The snappable line edge eligible for snapping.</param>
        /// <exception cref="ArgumentNullException"><paramref name="snapLine"/> is <c>null</c>.</exception>
        public SnapLineMatch(ISnapLine snapLine, SnapEdge snapEdge)
        {
            if (snapLine == null)
                throw new ArgumentNullException("snapLine");

            SnapLine = snapLine;
            SnapEdge = snapEdge;
        }

        /// <summary>
        /// Creates a SnapLineMatch with infor about two snappable lines.
        /// </summary>
        /// <param name="snapLine">The first <see cref="ISnapLine"/>.</param>
        /// <param name="snappedAgainst">The second <see cref="ISnapLine"/>.</param>
        /// <param name="snapEdge">The edges eligible for snapping.</param>
        /// <exception cref="ArgumentNullException"><paramref name="snapLine"/> is <c>null</c>.</exception>
        public SnapLineMatch(ISnapLine snapLine, ISnapLine snappedAgainst, SnapEdge snapEdge)
        {
            if (snapLine == null)
                throw new ArgumentNullException("snapLine");

            SnapLine = snapLine;
            SnappedAgainst = snappedAgainst;
            SnapEdge = snapEdge;
        }

        /// <summary>
        /// Gets the line that would snap, or the first line
        /// in the case where two lines would snap against each other.
        /// </summary>
        public ISnapLine SnapLine
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the second line that would snap. Will be <c>null</c>
        /// for snapping against a pre-selection, rather than another line
        /// on the screen.
        /// </summary>
        public ISnapLine SnappedAgainst
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the line edge that would be exposed for snapping.
        /// </summary>
        public SnapEdge SnapEdge
        {
            get;
            private set;
        }
    }
}
