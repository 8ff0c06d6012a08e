using System.Collections.Generic;
using System.Windows;

namespace UISketch.Model.Basic
{
	internal sealed class ComboBoxItem : SketchItem
	{
		public ComboBoxItem( int identifier, IInternalSketchItemContainer page, string type )
			: base( identifier, page, type )
		{
		}

		public override double PreferredHeight
		{
			get
			{
				return 21;
			}
		}

		public override IEnumerable<ISnapLine> SnapLines
		{
			get 
			{
				Point pos = ModelHelper.Position( this );
				// If ExtendedProperties, State or the Open flag is missing or false, the item
				// counts as closed.
				bool isOpen = false;
				if ( ExtendedProperties != null && ExtendedProperties.State != null && ExtendedProperties.State.Open )
				{
					isOpen = true;
				}
				// The origin uses the full Height even when the item is closed; e.g. pos (10,20),
				// Width 100 and Height 150 give origin (60,95).
				Point origin = new Point( pos.X + Width / 2, pos.Y + Height / 2 );

                yield return new VerticalSnapLine( pos.X, origin, SnapEdge.Near | SnapEdge.Far | SnapEdge.SnapNear );
                yield return new VerticalSnapLine( pos.X + Width, origin, SnapEdge.Near | SnapEdge.Far | SnapEdge.SnapFar );
                yield return new HorizontalSnapLine( pos.Y, origin, SnapEdge.Near | SnapEdge.Far | SnapEdge.SnapNear );
				if ( !isOpen )
				{
					yield return new HorizontalSnapLine( pos.Y + 21, origin, SnapEdge.Near | SnapEdge.Far | SnapEdge.SnapFar );
				}
				else
				{
                    yield return new HorizontalSnapLine(pos.Y + Height, origin, SnapEdge.Near | SnapEdge.Far | SnapEdge.SnapFar);
				}

				yield return new VerticalSnapLine( pos.X - 6, origin, SnapEdge.Far );
				yield return new VerticalSnapLine( pos.X + Width + 6, origin, SnapEdge.Near );
				yield return new HorizontalSnapLine( pos.Y - 6, origin, SnapEdge.Far );
				if ( !isOpen )
				{
					yield return new HorizontalSnapLine( pos.Y + 21 + 6, origin, SnapEdge.Near );
				}

                yield return new VerticalSnapLine(pos.X + Width / 2, origin, SnapEdge.Center | SnapEdge.SnapCenter);
                // 10.5 is half of the 21-unit row, so this centre line stays on the top row even
                // when the item is open.
                yield return new HorizontalSnapLine( pos.Y + 10.5, origin, SnapEdge.Center | SnapEdge.SnapCenter);

				if ( isOpen )
				{
                    yield return new VerticalSnapLine(pos.X + 2, origin, SnapEdge.Near | SnapEdge.SnapNear | SnapEdge.OnlySnappable);
                    yield return new VerticalSnapLine(pos.X + Width - 2, origin, SnapEdge.Far | SnapEdge.SnapFar | SnapEdge.OnlySnappable);
                    yield return new HorizontalSnapLine(pos.Y + 2 + 21, origin, SnapEdge.Near | SnapEdge.SnapNear | SnapEdge.OnlySnappable);
                    yield return new HorizontalSnapLine(pos.Y + Height - 2, origin, SnapEdge.Far | SnapEdge.SnapFar | SnapEdge.OnlySnappable);
				}
			}
		}
	}
}
