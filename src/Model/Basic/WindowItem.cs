/*
 * Adds four inner snap guides to a window item after the base SketchItem guides: one inset from
 * each side, with the top guide set further down than the others. All share the item's centre as
 * origin and carry OnlySnappable.
 */
using System.Collections.Generic;
using System.Windows;

namespace UISketch.Model.Basic
{
    class WindowItem :
        SketchItem
    {
        public WindowItem(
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
                var pos = ModelHelper.Position(this);
                var origin = new Point(pos.X + Width / 2, pos.Y + Height / 2);

                foreach (var baseLine in base.SnapLines)
                    yield return baseLine;

                // Example: at (10, 20) with Width 300 and Height 200 the guides fall at X 22 and
                // 298 and at Y 56 and 208.
                yield return new VerticalSnapLine(
                    pos.X + 12,
                    origin,
                    SnapEdge.Near | SnapEdge.SnapNear | SnapEdge.OnlySnappable);
                yield return new VerticalSnapLine(
                    pos.X + Width - 12,
                    origin,
                    SnapEdge.Far | SnapEdge.SnapFar | SnapEdge.OnlySnappable);
                yield return new HorizontalSnapLine(
                    pos.Y + 12 + 24,
                    origin,
                    SnapEdge.Near | SnapEdge.SnapNear | SnapEdge.OnlySnappable);
                yield return new HorizontalSnapLine(
                    pos.Y + Height - 12,
                    origin,
                    SnapEdge.Far | SnapEdge.SnapFar | SnapEdge.OnlySnappable);
            }
        }
    }
}
