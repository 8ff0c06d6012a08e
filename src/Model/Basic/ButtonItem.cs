/*
 * A sketch item that reports a fixed preferred height of 23 and otherwise behaves as its base.
 */
namespace UISketch.Model.Basic
{
	internal class ButtonItem : SketchItem
	{
		public ButtonItem( int identifier, IInternalSketchItemContainer page, string type )
			: base( identifier, page, type )
		{
		}

		public override double PreferredHeight
		{
			get
			{
				return 23;
			}
		}
	}
}
