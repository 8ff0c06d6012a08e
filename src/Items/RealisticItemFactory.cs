/*
 * Builds the realistic-style WPF panel for a sketch item from its Type string, handing any other
 * type to a SketchItemFactory, which also supplies the supported types and groups. A created panel
 * that implements IItemRepresentation is bound to the item before it is returned.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using UISketch.Items.Realistic;
using UISketch.Model;

namespace UISketch.Items
{
	public class RealisticItemFactory : IItemUiFactory
	{
		public string StyleName
		{
			get { return "Realistic"; }
		}

		public UIElement VisualForItem(ISketchItem item)
		{
			return PanelForItem(item);
		}
		/// <summary>
		/// Type matching is exact and case-sensitive. Item must not be null, since Type is read
		/// first, and types not listed go to the fallback factory.
		/// </summary>
		public Panel PanelForItem(ISketchItem item)
		{
			Panel res;
			switch (item.Type)
			{
				case "Button":
					res = new UISketch.Items.Realistic.Button();
					break;
				case "TextBox":
					res = new UISketch.Items.Realistic.TextBox();
					break;
				case "Window":
					res = new UISketch.Items.Realistic.Window();
					break;
				case "CheckBox":
					res = new UISketch.Items.Realistic.CheckBox();
					break;
				case "RadioButton":
					res = new UISketch.Items.Realistic.RadioButton();
					break;
				case "ScrollRegion":
					res = new UISketch.Items.Realistic.ScrollRegion();
					break;
				case "ComboBox":
					res = new UISketch.Items.Realistic.ComboBox();
					break;
				case "GroupBox":
					res = new UISketch.Items.Realistic.GroupBox();
					break;
				case "TabView":
					res = new UISketch.Items.Realistic.TabView();
					break;
				case "Image":
					res = new UISketch.Items.Realistic.Image();
					break;
				default:
					res = m_FallbackFactory.PanelForItem(item);
					break;
			}
			// This also applies to panels built by the fallback factory.
			var representation = res as IItemRepresentation;
			if (representation != null)
			{
				representation.RepresentedItem = item;
			}

			return res;
		}

		/// <summary>
		/// SupportedTypes and Groups both delegate here, so this factory advertises exactly the
		/// fallback's types and groups.
		/// </summary>
		private readonly IItemUiFactory m_FallbackFactory = new SketchItemFactory();
		public IEnumerable<string> SupportedTypes
		{
			get
			{
				return m_FallbackFactory.SupportedTypes;
			}
		}
		public IEnumerable<IItemGroup> Groups
		{
			get
			{
				return m_FallbackFactory.Groups;
			}
		}
	}
}
