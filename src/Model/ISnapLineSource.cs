using System;
using System.Collections.Generic;
using System.Windows;

namespace UISketch.Model
{
    /// <summary>
    ///     SnapLines are used to provide some form of "semi-alignment" tool, if you wish, so that things seem to fit nice
    ///     together in layout.  Lines could be positioned 2-dimensionally, thus:
    ///         NEAR <--------C(<0.0, 0.0>)--------> FAR IN HORIZONTAL
    ///         NEAR ^
    ///              |
    ///              |
    ///              C(<0.0, 0.0>)     IN VERTICAL
    ///              |
    ///              |
    ///         FAR    v
    /// </summary>
    public interface ISnapLineSource
    {
        /// <summary>
        /// Every ISketchItem is a snap line source. Returned lines carry their own Origin, so
        /// positions from different items share no common frame unless the origins match.
        /// </summary>
        IEnumerable<ISnapLine> SnapLines { get; }
    }

    /// <summary>
    ///     Defines an interface that all snap lines will expose to code interacting with them.
    /// </summary>
    public interface ISnapLine
    {
        /// <summary>
        ///     Position of the line along its axis.
        /// </summary>
        double Position { get; }

        /// <summary>
        ///     Defines where the line is located relative to the body of an item.  SnapOrientation.Horizontal is defined
        ///     as a horizontal line, and items can be both aligned with left/right edges to it as well as the center -
        ///     similiarly, snapping a vertial item to a horizontal line will line up top, center, and bottom edges of an
        ///     item to the line.
        /// </summary>
        SnapOrientation Orientation { get; }

        /// <summary>
        ///     Defines what edges a SnapLine aligns to.
        /// </summary>
        SnapEdge Edges { get; }

        /// <summary>
        ///     Origin is the WPF coordinate system origin that the snap line is measured from.  Generally this is not something
        ///     you'll want to use without knowing what you're doing.
        /// </summary>
        Point Origin { get; }
    }

    /// <summary>
    ///     Defines the axis on which a snap measurement occurs; Horizontal defines snapping on a vertical edge (moving L/R);
    ///     Vertical defines snapping on a Horizontal edge (moving U/D)
    /// </summary>
    public enum SnapOrientation
    {
        /// <summary>
        /// Horizontal is 0, so it is the default value for an unset SnapOrientation.
        /// </summary>
        Horizontal,
        Vertical
    }
    /// <summary>
    /// The relative edges (Near, Center and Far, bits 0 to 2) are kept in the low bits. The
    /// absolute Snap* values are 1&lt;&lt;16, 1&lt;&lt;17 and 1&lt;&lt;18, and OnlySnappable is
    /// 1&lt;&lt;20, so the two groups never overlap. Because every bit is distinct, the + in
    /// SnapAll and SnapNearFar acts the same as |; for example, 65536 + 131072 + 262144 = 458752.
    /// There is no zero member, so default(SnapEdge) is unnamed and matches no edge in a HasFlag
    /// test.
    /// </summary>
    [Flags]
    public enum SnapEdge
    {
        /// <summary>
        ///     To the top or left edge, depending on the axis of the line being moved or other edge-dependent property.
        /// </summary>
        Near = 1,

        /// <summary>
        ///     To the center axis.
        /// </summary>
        Center = 2,

        /// <summary>
        ///     To the right or bottom edge, depending on the axis of the line being moved or other edge-dependent property.
        /// </summary>
        Far = 4,

        /// <summary>
        ///     To the Near edge always
        /// </summary>
        SnapNear = 65536,
        /// <summary>
        ///     To the Center always
        /// </summary>
        SnapCenter = 131072,
        /// <summary>
        ///     To the Far edge always.
        /// </summary>
        SnapFar = 262144,
        /// <summary>
        ///     To any edge or center.
        /// </summary>
        SnapAll = SnapNear + SnapCenter + SnapFar,

        /// <summary>
        ///     To the Near or Far edge; will not snap by center.
        /// </summary>
        SnapNearFar = SnapNear + SnapFar,

        /// <summary>
        ///     Indicates to code that is actually doing snaps that an item should snap to the given edge based strictly
        ///     on an axis, not by a specific edge in relation to the snapping edge.
        /// </summary>
        OnlySnappable = 1048576,
    };
}
