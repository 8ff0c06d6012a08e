using System.Collections.Generic;
using System.Linq;
using System.Windows;
using UISketch.Model;
using UISketch.Model.Basic;
using UISketch.Util;
using Xunit;

namespace UISketch.Tests
{
    /// <summary>
    /// The snapping rules that moving and resizing items rest on
    /// </summary>
    public class SnapHelperTests
    {
        private sealed class LineSource : ISnapLineSource
        {
            public LineSource(params ISnapLine[] lines) { SnapLines = lines; }

            public IEnumerable<ISnapLine> SnapLines { get; private set; }
        }

        private static readonly Point s_Origin = new Point(0, 0);

        [Fact]
        public void AnEdgeWithinFourUnitsOfALineSnapsOntoIt()
        {
            var page = new LineSource(new VerticalSnapLine(100, s_Origin, SnapEdge.Near | SnapEdge.Far));

            // The moving item's left edge is 3 units short of the line: it moves onto the line
            SnapLineMatch match = SnapHelper.PossibleSnapLines(new[] { new VerticalSnapLine(97, s_Origin, SnapEdge.Near | SnapEdge.Far | SnapEdge.SnapNear) }, page).Single();
            Assert.Equal(new Point(100, 10), SnapHelper.Snap(new Rect(97, 10, 50, 20), match));

            // 5 units away it does not snap
            Assert.Empty(SnapHelper.PossibleSnapLines(new[] { new VerticalSnapLine(95, s_Origin, SnapEdge.Near | SnapEdge.Far | SnapEdge.SnapNear) }, page));
        }

        [Fact]
        public void AGuideInsideAnItemDoesNotSnapToTheSpacingBesideAnother()
        {
            // The line 6 units beside another item, and a window's inner guide and edge near it
            var spacing = new LineSource(new HorizontalSnapLine(36, s_Origin, SnapEdge.Near));
            var guide = new HorizontalSnapLine(35, s_Origin, SnapEdge.Near | SnapEdge.SnapNear | SnapEdge.OnlySnappable);
            var edge = new HorizontalSnapLine(35, s_Origin, SnapEdge.Near | SnapEdge.Far | SnapEdge.SnapNear);

            Assert.Single(SnapHelper.PossibleSnapLines(new[] { edge }, spacing));
            Assert.Empty(SnapHelper.PossibleSnapLines(new[] { guide }, spacing));
        }

        [Fact]
        public void SnappingAgainstALineAlignsTheMatchedEdge()
        {
            var rect = new Rect(10, 10, 40, 15);
            var line = new HorizontalSnapLine(50, s_Origin, SnapEdge.Near | SnapEdge.Center | SnapEdge.Far);

            Assert.Equal(new Point(10, 50), SnapHelper.Snap(rect, new SnapLineMatch(line, SnapEdge.Near)));
            Assert.Equal(new Point(10, 35), SnapHelper.Snap(rect, new SnapLineMatch(line, SnapEdge.Far)));
            // A centred item lands on a whole unit: 50 - 7.5 is floored to 42
            Assert.Equal(new Point(10, 42), SnapHelper.Snap(rect, new SnapLineMatch(line, SnapEdge.Center)));
        }
    }
}
