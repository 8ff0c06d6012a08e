/*
 * Exposes the item context menu's choices as events, raised with the menu itself as sender, and
 * enables its link entries according to the target item. Assigning TargetItem enables either the
 * follow and break entries or the new-page and duplicate-page entries, depending on whether the
 * target item already has a link.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using UISketch.Items;

namespace UISketch.ItemManipulation
{
    /// <summary>
    /// Interaction logic for ItemContextMenu.xaml
    /// </summary>
    public partial class ItemContextMenu : ContextMenu
    {
        #region Variables

        private IItemRepresentation m_Target;
        #endregion

        public IItemRepresentation TargetItem
        {
            get { return m_Target; }
            set
            {
                m_Target = value;
                // Precondition: value, its RepresentedItem and that item's ExtendedProperties must
                // be non-null, since all three are dereferenced. The two pairs are exact
                // complements: with a Link set, follow and break are on and new and duplicate are
                // off, and with a null Link it is the reverse.
                m_BreakLink.IsEnabled = m_FollowLink.IsEnabled = m_Target.RepresentedItem.ExtendedProperties.Link != null;
                m_LinkNew.IsEnabled = m_LinkDuplicate.IsEnabled = m_Target.RepresentedItem.ExtendedProperties.Link == null;
            }
        }

        /// <summary>
        /// Each event is raised with this menu as sender, not the clicked entry, so a handler can
        /// read TargetItem from it.
        /// </summary>
        public event EventHandler ItemDelete;
        public event EventHandler ItemLinkNewPage;
        public event EventHandler ItemLinkDuplicatePage;
        public event EventHandler ItemLinkFollow;
        public event EventHandler ItemLinkBreak;
        public event EventHandler ItemUndoLocal;

        public ItemContextMenu()
        {
            InitializeComponent();
        }

        private void OnDelete(object sender, RoutedEventArgs e)
        {
            if (ItemDelete != null)
            {
                ItemDelete(this, e);
            }
        }

        private void OnLinkNew(object sender, RoutedEventArgs e)
        {
            if (ItemLinkNewPage != null)
            {
                ItemLinkNewPage(this, e);
            }
        }
        private void OnLinkDuplicate(object sender, RoutedEventArgs e)
        {
            if (ItemLinkDuplicatePage != null)
            {
                ItemLinkDuplicatePage(this, e);
            }
        }

        private void OnLinkFollow(object sender, RoutedEventArgs e)
        {
            if (ItemLinkFollow != null)
            {
                ItemLinkFollow(this, e);
            }
        }

        private void OnLinkBreak(object sender, RoutedEventArgs e)
        {
            if (ItemLinkBreak != null)
            {
                ItemLinkBreak(this, e);
            }
        }

        private void OnUndoLocal(object sender, RoutedEventArgs e)
        {
            if (this.ItemUndoLocal != null) 
            {
                ItemUndoLocal(this, e);
            }
        }
    }
}
