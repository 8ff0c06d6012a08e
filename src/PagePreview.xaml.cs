/*
 * Shows one page as a thumbnail: setting Page passes the new page to the embedded preview display
 * through PageChanged, and a mouse press on that display is raised again as this control's Click
 * event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using UISketch.Model;
using System.Windows.Input;

namespace UISketch
{
	public partial class PagePreview : UserControl
	{
		public PagePreview()
		{
			InitializeComponent();
		}

		public ISketchPage Page
		{
			get { return GetValue(PageProperty) as ISketchPage; }
			set { SetValue(PageProperty, value); }
		}

		public static readonly DependencyProperty PageProperty =
			DependencyProperty.Register("Page", typeof(ISketchPage), typeof(PagePreview),
			new PropertyMetadata(null, PageChanged));

		private static void PageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			PagePreview preview = d as PagePreview;
			if (preview == null) return;

			preview.m_PreviewDisplay.UpdateToPage(e.NewValue as ISketchPage);
		}

		/// <summary>
		/// Event raised when the user presses a mouse button on the preview.
		/// </summary>
		public event System.EventHandler<MouseButtonEventArgs> Click;

		private void PreviewDisplayMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (Click != null)
			{
				Click(this, e);
			}
			// Marked handled even when Click has no listeners, so the press stops here.
			e.Handled = true;
		}
	}
}
