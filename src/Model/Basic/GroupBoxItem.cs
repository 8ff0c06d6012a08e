using System.Collections.Generic;
using System.Windows;

namespace UISketch.Model.Basic
{
	internal class GroupBoxItem : SketchItem
	{
		public GroupBoxItem( int identifier, IInternalSketchItemContainer page, string type )
			: base( identifier, page, type )
		{
		}

		/// <summary>
		/// Adds inner guides to the base edges for items placed inside the group box. Each is inset
		/// 6 units, and the top one also clears a 13-unit header band: pos.Y + 19.
		/// </summary>
		public override IEnumerable<ISnapLine> SnapLines
		{
			get 
			{
				Point pos = ModelHelper.Position( this );
				Point origin = new Point( pos.X + Width / 2, pos.Y + Height / 2 );
				foreach (ISnapLine line in base.SnapLines)
				{
					yield return line;
				}
                yield return new VerticalSnapLine(pos.X + 6, origin, SnapEdge.Near | SnapEdge.SnapNear | SnapEdge.OnlySnappable);
                yield return new VerticalSnapLine(pos.X + Width - 6, origin, SnapEdge.Far | SnapEdge.SnapFar | SnapEdge.OnlySnappable);
                yield return new HorizontalSnapLine(pos.Y + 13 + 6, origin, SnapEdge.Near | SnapEdge.SnapNear | SnapEdge.OnlySnappable);
                yield return new HorizontalSnapLine(pos.Y + Height - 6, origin, SnapEdge.Far | SnapEdge.SnapFar | SnapEdge.OnlySnappable);
			}
		}
	}
}
