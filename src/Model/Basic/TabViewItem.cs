/*
 * Adds inner snap guides to a tab view item after those of the base SketchItem: two vertical
 * guides near each side, two horizontal guides below the top, set further down than the side ones,
 * and two above the bottom. Each guide uses the item's centre as origin and carries OnlySnappable
 * along with its Near or Far flags.
 */
using System.Collections.Generic;
using System.Windows;

namespace UISketch.Model.Basic
{
    class TabViewItem :
        SketchItem
    {
        public TabViewItem(
            int identifier,
            IInternalSketchItemContainer page,
            string type) :
            base(identifier, page, type)
        {
        }
        public override IEnumerable<ISnapLine> SnapLines
        {
            get
            {
                // Position is read once, so every guide in one enumeration shares the same origin.
                var pos = ModelHelper.Position(this);
                var origin = new Point(pos.X + Width / 2, pos.Y + Height / 2);
                foreach (var baseLine in base.SnapLines)
                    yield return baseLine;
                // Example: at (0, 0) with Width 100 and Height 80 the vertical guides come out at
                // 4, 8, 96 and 92, and the horizontal ones at 22, 26, 76 and 72.
                yield return new VerticalSnapLine(
                    pos.X + 4,
                    origin,
                    SnapEdge.Near | SnapEdge.SnapNear | SnapEdge.OnlySnappable);
                yield return new VerticalSnapLine(
                    pos.X + 4 + 4,
                    origin,
                    SnapEdge.Near | SnapEdge.SnapNear | SnapEdge.OnlySnappable);
                yield return new VerticalSnapLine(
                    pos.X + Width - 4,
                    origin,
                    SnapEdge.Far | SnapEdge.SnapFar | SnapEdge.OnlySnappable);
                yield return new VerticalSnapLine(
                    pos.X + Width - 4 - 4,
                    origin,
                    SnapEdge.Far | SnapEdge.SnapFar | SnapEdge.OnlySnappable);
                yield return new HorizontalSnapLine(
                    pos.Y + 18 + 4,
                    origin,
                    SnapEdge.Near | SnapEdge.SnapNear | SnapEdge.OnlySnappable);
                yield return new HorizontalSnapLine(
                    pos.Y + 18 + 4 + 4,
                    origin,
                    SnapEdge.Near | SnapEdge.SnapNear | SnapEdge.OnlySnappable);
                yield return new HorizontalSnapLine(
                    pos.Y + Height - 4,
                    origin,
                    SnapEdge.Far | SnapEdge.SnapFar | SnapEdge.OnlySnappable);
                yield return new HorizontalSnapLine(
                    pos.Y + Height - 4 - 4,
                    origin,
                    SnapEdge.Far | SnapEdge.SnapFar | SnapEdge.OnlySnappable);
            }
        }
    }
}
