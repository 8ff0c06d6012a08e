/*
 * Builds the editor from its markup, then sets each component twice so every change handler runs
 * and initialises the sliders.
 */
using System.Windows;

namespace UISketch.ItemManipulation
{
	/// <summary>
	/// Colour editor
	/// </summary>
	public partial class ColourEditor
	{
		public ColourEditor()
		{
			InitializeComponent();

			Hue = 1;
			Saturation = 0;
			Value = 0;
			Alpha = 0;

			Hue = 0;
			Saturation = 1;
			Value = 1;
			Alpha = 1;
		}
	}
}
