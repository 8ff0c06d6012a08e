/*
 * Draws a scaled-down copy of a page. UpdateToPage clears the canvas, picks an item factory from
 * the page's style, and measures the bounding box of the top-level items. It then sets the scale
 * and offset through DoResize and adds a visual for each item, recursing into container items.
 * DoResize fits that box into the container grid and caps the scale at 1. The page-canvas members
 * for selection, snap lines and item lookup return nothing, and HandleMousePreview marks mouse
 * presses handled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using UISketch.Model;
using UISketch.Items;

namespace UISketch
{
	/// <summary>
	/// Interaction logic for PreviewDisplay.xaml
	/// </summary>
	public partial class PreviewDisplay : UserControl, IPageCanvas, UISketch.Model.ISnapLineSource, INotifyPropertyChanged
	{
		public PreviewDisplay()
		{
			InitializeComponent();
		}

		public event System.EventHandler<SelectPageEventArgs> FollowingLink;
		public event System.EventHandler<SelectPageEventArgs> NewPageAdded;

		public IItemUiFactory Factory
		{
			get { return m_ItemFactory; }
			set { m_ItemFactory = value; }
		}

		/// <summary>
		/// Replaced on every non-null UpdateToPage by the factory for that page's style.
		/// </summary>
		private IItemUiFactory m_ItemFactory = new UISketch.Items.SketchItemFactory();

		private ISketchPage m_Page;

		public IEnumerable<ISnapLine> SnapLines
		{
			get
			{
				yield break;
			}
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion

		/// <summary>
		/// Add a representation of the item to the supplied canvas.
		/// </summary>
		/// <param name="item"></param>
		private void AddVisualForItem(ISketchItem item, Canvas parent)
		{
			// Position goes into the Canvas attached properties, and the size is copied from the
			// model.
			Panel sketchItem = m_ItemFactory.PanelForItem(item);

			Point p = ModelHelper.Position(item);
			parent.Children.Add(sketchItem);
			Canvas.SetLeft(sketchItem, p.X);
			Canvas.SetTop(sketchItem, p.Y);
			sketchItem.Width = item.Width;
			sketchItem.Height = item.Height;
			// Children are added only when the item has an Items collection and its panel exposes
			// a ContainerRegion. They are placed in that region, not on the page canvas.
			if (item.Items == null) return;
			UISketch.Items.IItemRepresentation representation = sketchItem as UISketch.Items.IItemRepresentation;
			if (representation == null) return;

			if (representation.ContainerRegion == null) return;
			foreach (ISketchItem containedItem in item.Items)
			{
				AddVisualForItem(containedItem, representation.ContainerRegion);
			}
		}

		public void UpdateToPage(ISketchPage page)
		{
			// DataContext and m_Page are set even for null. The finally block raises the
			// CurrentPage change on every path, including a null page and an exception.
			DataContext = page;
			m_Page = page;
			try
			{
				m_PageCanvas.Children.Clear();
				if (page == null)
				{
					return;
				}
				m_ItemFactory = new StyleFactory().FactoryForStyle(page.Style);

				bool haveFirst = false;
				double minX = 0;
				double minY = 0;
				double maxX = 0;
				double maxY = 0;
				// Bounding box of top-level items only; with no items every bound stays 0.
				// Example: items at (10,20) sized 30x40 and at (5,50) sized 10x10 give min (5,20)
				// and max (40,60), so the width is 35 and the height is 40.
				foreach (ISketchItem item in page.Items)
				{
					Point p = ModelHelper.Position(item);
					if (!haveFirst)
					{
						minX = p.X;
						minY = p.Y;
						maxX = p.X + item.Width;
						maxY = p.Y + item.Height;
						haveFirst = true;
					}
					else
					{
						if (p.X < minX)
						{
							minX = p.X;
						}
						if (p.Y < minY)
						{
							minY = p.Y;
						}
						if ((p.X + item.Width) > maxX)
						{
							maxX = p.X + item.Width;
						}
						if ((p.Y + item.Height) > maxY)
						{
							maxY = p.Y + item.Height;
						}
					}
				}
				m_MinX = minX;
				m_MinY = minY;
				m_Width = maxX - minX;
				m_Height = maxY - minY;
				// Clamped to at least 1 so DoResize never divides by zero and an empty page still
				// lays out.
				if (m_Width <= 1) m_Width = 1;
				if (m_Height <= 1) m_Height = 1;

				// Called directly rather than waiting for SizeChanged; it does nothing while this
				// control has no size yet.
				DoResize(this, null);

				if (m_Page.Template != null)
				{
					AddTemplateItems(m_Page.Template);
				}

				foreach (ISketchItem item in m_Page.Items)
				{
					AddVisualForItem(item, m_PageCanvas);
				}
			}
			finally
			{
				OnPropertyChanged("CurrentPage");
			}
		}

		private void AddTemplateItems(ISketchPage template)
		{
		}

		public ISketchPage CurrentPage
		{
			get { return m_Page; }
			set { UpdateToPage(value); }
		}

		public IEnumerable<ISketchItem> SelectedItems
		{
			get
			{
				yield break;
			}
			set { }
		}

		public IItemRepresentation RepresentationForItem(ISketchItem item)
		{
			return null;
		}

		private double m_MinX;

		private double m_MinY;

		private double m_Width;

		private double m_Height;

		/// <summary>
		/// Our size has changed, so we may need to lay out differently.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DoResize(object sender, SizeChangedEventArgs e)
		{
			if (m_Width < 1 || m_Height < 1)
			{
				return;
			}
			if (this.ActualWidth < 1 || this.ActualHeight < 1)
			{
				return;
			}
			// Takes the smaller axis scale so the whole box fits. The canvas is sized to the grid
			// divided by that scale. Example: a 200x100 grid and a 400x100 box give scale 0.5, a
			// 400x200 canvas and an offset of (-minX, -minY+50), which centres the box vertically.
			double xScale = (m_ContainerGrid.ActualWidth) / m_Width;
			double yScale = (m_ContainerGrid.ActualHeight) / m_Height;
			double scale = (yScale < xScale ? yScale : xScale);
			double newWidth = m_ContainerGrid.ActualWidth / scale;
			double newHeight = m_ContainerGrid.ActualHeight / scale;
			// The cap is applied after the canvas size and centring offsets are worked out, so
			// those still use the uncapped scale.
			if (scale > 1.0)
			{
				scale = 1.0;
			}

			Transform translate = new TranslateTransform(-m_MinX + ((newWidth - m_Width) / 2), -m_MinY + ((newHeight - m_Height) / 2));
			Transform scaled = new ScaleTransform(scale, scale);
			TransformGroup tgroup = new TransformGroup();
			// The translation is added first, so offsets are in item units and are scaled along
			// with the content.
			tgroup.Children.Add(translate);
			tgroup.Children.Add(scaled);
			m_PageCanvas.RenderTransform = tgroup;
			m_PageCanvas.Width = newWidth;
			m_PageCanvas.Height = newHeight;
		}

		/// <summary>
		/// Mouse events need to be suppressed or they may interfere.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HandleMousePreview(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
		}
	}
}
