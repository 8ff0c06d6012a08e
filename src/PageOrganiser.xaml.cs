using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using UISketch.Model;

namespace UISketch
{
	/// <summary>
	/// Interaction logic for PageOrganiser.xaml
	/// This organises and displays pages from a document, allows them to be re-ordered and nested, and lets
	/// the user select one for editing.
	/// </summary>
	public partial class PageOrganiser : System.Windows.Controls.UserControl, UISketch.IPageViewer
	{
		public PageOrganiser()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The document that is currently displayed and available for editing
		/// </summary>
		public IEnumerable<ISketchPage> Pages
		{
			get { return GetValue(PagesProperty) as IEnumerable<ISketchPage>; }
			set { SetValue(PagesProperty, value); }
		}

		public static readonly DependencyProperty PagesProperty =
			DependencyProperty.Register("Pages", typeof(IEnumerable<ISketchPage>), typeof(PageOrganiser));

		/// <summary>
		/// Replaces Pages with a fresh list copied from the document, so the bound ItemsControl
		/// sees a new value and rebuilds its thumbnails. With no document it shows an empty array
		/// rather than null.
		/// </summary>
		public void Update()
		{
			if (m_Document == null)
			{
				Pages = new ISketchPage[0];
				return;
			}

			// A new list is needed even if the document's collection is the same object, because
			// setting the same reference would not raise a property change.
			Pages = new List<ISketchPage>(m_Document.Pages);
		}

		public ISketchDocument Document
		{
			get { return m_Document; }
			set
			{
				// Setting the document always refreshes Pages, including when it is set to null.
				m_Document = value;
				Update();
			}
		}

		private ISketchDocument m_Document;

		/// <summary>
		/// Event raised when the user selects a new page to edit. The sender is this PageOrganiser, e.SelectedPage returns the page selected.
		/// </summary>
		public event System.EventHandler<SelectPageEventArgs> PageSelected;

		/// <summary>
		/// This routes to PageSelected after performing any necessary translation.
		/// </summary>
		private void OnPageSelected(ISketchPage page)
		{
			if (PageSelected != null)
			{
				PageSelected(this, new SelectPageEventArgs(page));
			}
		}

		/// <summary>
		/// This is attached to the preview thumbs.
		/// </summary>
		private void ClickPreview(object sender, MouseButtonEventArgs e)
		{
			// The preview may arrive as the event source or as the sender, depending on where the
			// handler is attached.
			PagePreview p = e.Source as PagePreview;
			if (p == null)
			{
				p = sender as PagePreview;
			}
			if (p == null) return;
			// A double-click opens the page and leaves the event unhandled; a single click is
			// marked handled so it goes no further.
			if (e.ClickCount >= 2)
			{
				OnPageSelected(p.Page);
				return;
			}
			e.Handled = true;
		}

		#region IPageViewer Members

		public FrameworkElement Representation
		{
			get { return this; }
		}

		public Rect PositionOfPage(UISketch.Model.ISketchPage page)
		{
			// This view tracks no layout positions, so it always reports an empty rectangle.
			return Rect.Empty;
		}

		#endregion
	}
}
