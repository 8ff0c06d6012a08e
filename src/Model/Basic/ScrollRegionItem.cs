/*
 * Adds inner snap guides to a scroll region item on top of the guides from the base SketchItem.
 * There are three vertical and three horizontal inner guides at fixed offsets inside the item's
 * bounds; all share the item's centre as origin and carry OnlySnappable with their Near or Far
 * flags.
 */
using System.Collections.Generic;
using System.Windows;

namespace UISketch.Model.Basic
{
    class ScrollRegionItem :
        SketchItem
    {
        public ScrollRegionItem(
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
                // The origin is the item's centre, computed once per enumeration so every guide
                // shares it.
                var origin = new Point(pos.X + Width / 2, pos.Y + Height / 2);
                // Base guides come out first, followed by the six inner ones.
                foreach (var baseLine in base.SnapLines)
                    yield return baseLine;
                yield return new VerticalSnapLine(
                    pos.X + 12,
                    origin,
                    SnapEdge.Near | SnapEdge.SnapNear | SnapEdge.OnlySnappable);
                // Example: at X 100 with Width 200 the vertical guides fall at 112, 268 and 280;
                // the horizontal ones follow the same arithmetic on Y and Height.
                yield return new VerticalSnapLine(
                    pos.X + Width - 12 - 20,
                    origin,
                    SnapEdge.Far | SnapEdge.SnapFar | SnapEdge.OnlySnappable);
                yield return new VerticalSnapLine(
                    pos.X + Width - 20,
                    origin,
                    SnapEdge.Far | SnapEdge.SnapFar | SnapEdge.OnlySnappable);
                yield return new HorizontalSnapLine(
                    pos.Y + 12,
                    origin,
                    SnapEdge.Near | SnapEdge.SnapNear | SnapEdge.OnlySnappable);
                yield return new HorizontalSnapLine(
                    pos.Y + Height - 12 - 20,
                    origin,
                    SnapEdge.Far | SnapEdge.SnapFar | SnapEdge.OnlySnappable);
                yield return new HorizontalSnapLine(
                    pos.Y + Height - 20,
                    origin,
                    SnapEdge.Far | SnapEdge.SnapFar | SnapEdge.OnlySnappable);
            }
        }
    }
}
