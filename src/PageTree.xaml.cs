/*
 * Builds a tree of page thumbnails. The public UpdateForPage first climbs to the root page. Each
 * PageTree node then shows its own page and creates a child PageTree for every document page whose
 * Parent is that page. Nodes link to their parent node and record page identifiers, so a page
 * already recorded on the path to the root is not added again. Double-clicks are raised as
 * PageSelected and forwarded up node by node. The add, duplicate and delete handlers change the
 * document and then rebuild the affected subtree.
 */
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
	/// Interaction logic for PageTree.xaml
	/// This displays one page and any nested ones below as a tree.
	/// </summary>
	public partial class PageTree : UserControl, IPageViewer
	{
		public PageTree()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Node one level up, or null at the root; Contains walks this chain.
		/// </summary>
		private PageTree m_Parent;

		/// <summary>
		/// Used as a set: keys and values are both page identifiers, for this node's page and its
		/// direct children.
		/// </summary>
		private readonly Dictionary<int, int> m_ContainedPages = new Dictionary<int, int>();

		/// <summary>
		/// True if the page's identifier is recorded here or in any ancestor node. This stops a
		/// page being shown twice on one branch and keeps the recursion from looping through parent
		/// cycles.
		/// </summary>
		private bool Contains(ISketchPage page)
		{
			if (m_ContainedPages.ContainsKey(page.Identifier)) return true;

			if (m_Parent != null && m_Parent.Contains(page)) return true;

			return false;
		}

		/// <summary>
		/// Clears this node and records its page. It then collects all qualifying children before
		/// building any of them, so every sibling's identifier is already in the set when a child's
		/// subtree calls Contains.
		/// </summary>
		private void UpdateForPage(ISketchPage page, PageTree parent)
		{
			m_ContainedPages.Clear();
			m_ChildPages.Children.Clear();

			m_Parent = parent;
			m_ThisPage.Page = page;
			if (page == null) return;
			m_ContainedPages[page.Identifier] = page.Identifier;

			List<KeyValuePair<ISketchPage, PageTree>> addList = new List<KeyValuePair<ISketchPage, PageTree>>();
			foreach (ISketchPage subPage in page.Document.Pages)
			{
				// Parent is compared by reference, not by Identifier.
				if (subPage.Parent == page && !Contains(subPage))
				{
					m_ContainedPages[subPage.Identifier] = subPage.Identifier;
					addList.Add(new KeyValuePair<ISketchPage, PageTree>(subPage, new PageTree()));
				}
			}

			foreach (KeyValuePair<ISketchPage, PageTree> kvp in addList)
			{
				m_ChildPages.Children.Add(kvp.Value);
				// Each child is added to the panel, then builds its own subtree with this node as
				// its parent link.
				kvp.Value.UpdateForPage(kvp.Key, this);
				// Selections from any descendant bubble up through this node's PageSelected.
				kvp.Value.PageSelected += new EventHandler<SelectPageEventArgs>(PassOnPageSelected);
			}
			// The border shows when there are two or more children, or when the root has any
			// child; a non-root node with exactly one child hides it.
			if (addList.Count > 1 || (addList.Count == 1 && parent == null))
			{
				m_BorderRect.Visibility = Visibility.Visible;
			}
			else
			{
				m_BorderRect.Visibility = Visibility.Hidden;
			}
		}

		public void UpdateForPage(ISketchPage page)
		{
			// Walks up to the topmost ancestor so the tree always starts at a root page; a null
			// page clears the tree.
			while (page != null && page.Parent != null)
			{
				page = page.Parent;
			}
			UpdateForPage(page, null);
		}

		/// <summary>
		/// Event raised when the user double-clicks a preview. The sender is this PageTree, e.SelectedPage returns the page selected.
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


		private void PassOnPageSelected(object sender, SelectPageEventArgs e)
		{
			OnPageSelected(e.SelectedPage);
		}

		/// <summary>
		/// This is attached to the preview thumbs.
		/// </summary>
		private void ClickPreview(object sender, MouseButtonEventArgs e)
		{
			PagePreview p = e.Source as PagePreview;
			if (p == null)
			{
				p = sender as PagePreview;
			}
			if (p == null) return;
			// A single click is consumed without selecting; only a double-click raises
			// PageSelected.
			if (e.ClickCount >= 2)
			{
				OnPageSelected(p.Page);
			}
			e.Handled = true;
		}

		/// <summary>
		/// This is attached to the page additional button.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CreateNewPage(object sender, MouseButtonEventArgs e)
		{
			// Only a double-click adds a page; single clicks are left unhandled for other
			// handlers.
			if (e.ClickCount != 2) return;
			e.Handled = true;
			if (m_ThisPage.Page == null) return;

			ISketchPage newPage = m_ThisPage.Page.Document.AddPage();
			newPage.Parent = m_ThisPage.Page;
			// Rebuilds from this node with the same parent link so the new child appears.
			UpdateForPage(m_ThisPage.Page, m_Parent);
		}

		/// <summary>
		/// This is attached to the page duplicate button.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CreateDuplicatePage(object sender, MouseButtonEventArgs e)
		{
			if (e.ClickCount != 2) return;
			e.Handled = true;
			if (m_ThisPage.Page == null) return;

			ISketchPage newPage = m_ThisPage.Page.Document.AddPage();
			newPage.Style = m_ThisPage.Page.Style;
			newPage.Parent = m_ThisPage.Page;
			// Each item's position is read from the original and applied again to its copy.
			foreach (UISketch.Model.ISketchItem item in m_ThisPage.Page.Items)
			{
				Point p = ModelHelper.Position(item);
				UISketch.Model.ISketchItem newItem = item.CopyToContainer(newPage);
				ModelHelper.SetPosition(newItem, p);
			}
			UpdateForPage(m_ThisPage.Page, m_Parent);
			e.Handled = true;
		}

		/// <summary>
		/// This is attached to the page delete button.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DeletePage(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
			if (m_ThisPage.Page == null) return;
			MessageBoxResult res = MessageBox.Show("Are you sure you want to delete this page?", "Delete Page", MessageBoxButton.YesNo, MessageBoxImage.Warning);
			if (res == MessageBoxResult.Yes)
			{
				m_ThisPage.Page.Document.RemovePage(m_ThisPage.Page);
				// A root node clears the whole tree; otherwise the parent node rebuilds its
				// subtree from the document as it stands after the removal.
				if (m_Parent == this || m_Parent == null)
				{
					UpdateForPage(null);
				}
				else
				{
					m_Parent.UpdateForPage(m_Parent.m_ThisPage.Page, m_Parent.m_Parent);
				}
			}
		}

		#region IPageViewer Members

		public FrameworkElement Representation
		{
			get { return this; }
		}

		/// <summary>
		/// Returns this node's thumbnail bounds in its own coordinates. Otherwise it searches the
		/// child nodes depth-first and translates a found rectangle from the child's coordinates
		/// into this node's. Rect.Empty means the page was not found.
		/// </summary>
		public Rect PositionOfPage(ISketchPage page)
		{
			if (page == m_ThisPage.Page)
			{
				Point topLeft = m_ThisPage.TranslatePoint(new Point(0, 0), this);
				return new Rect(topLeft, new Size(m_ThisPage.ActualWidth, m_ThisPage.ActualHeight));
			}
			foreach (FrameworkElement child in m_ChildPages.Children)
			{
				IPageViewer childView = child as IPageViewer;
				if (childView != null)
				{
					Rect childRect = childView.PositionOfPage(page);
					if (!Rect.Equals(childRect, Rect.Empty))
					{
						Point topLeft = childView.Representation.TranslatePoint(childRect.TopLeft, this);
						return new Rect(topLeft, childRect.Size);
					}
				}
			}
			return Rect.Empty;
		}

		#endregion
	}
}
