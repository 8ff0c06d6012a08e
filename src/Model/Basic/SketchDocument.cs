/*
 * Keeps the document's ordered list of pages and raises PagesChanged whenever a page is added,
 * removed, or reports any property change. Page identifiers come from a counter that only
 * increases, and PageWithId resolves an identifier back to its page, returning null once that page
 * is gone.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace UISketch.Model.Basic
{
    class SketchDocument :
        ISketchDocument
    {
        public event EventHandler PagesChanged;
        public void OnPagesChanged()
        {
            var eh = PagesChanged;
            if (eh != null)
                eh(this, EventArgs.Empty);
        }

        /// <summary>
        /// Yields lazily from the collection, so callers never get the collection itself; adding or
        /// removing a page while enumerating throws.
        /// </summary>
        public IEnumerable<ISketchPage> Pages
        {
            get
            {
                foreach (var p in m_Pages)
                    yield return p;
            }
        }

        readonly ObservableCollection<ISketchPage> m_Pages =
            new ObservableCollection<ISketchPage>();

        int m_MaxIdentifier;
        /// <summary>
        /// Identifiers start at 1 and are not reused: after removing page 1, the next page added
        /// still gets a new, higher number.
        /// </summary>
        public ISketchPage AddPage()
        {
            var page =
                new SketchPage(++m_MaxIdentifier, this);
            page.PropertyChanged += PagePropertyChanged;
            m_Pages.Add(page);
            OnPagesChanged();
            return page;
        }

        /// <summary>
        /// Any property change on any page, such as a rename, is reported as a change to the page
        /// list.
        /// </summary>
        void PagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPagesChanged();
        }

        /// <summary>
        /// A page that is not in the list is ignored; otherwise its handler is detached before
        /// removal.
        /// </summary>
        public void RemovePage(ISketchPage oldPage)
        {
            if (m_Pages.Contains(oldPage))
            {
                oldPage.PropertyChanged -= PagePropertyChanged;
                m_Pages.Remove(oldPage);
                OnPagesChanged();
            }
        }

        public ISketchPage PageWithId(int identifier)
        {
            foreach (var page in m_Pages)
                if (page.Identifier == identifier)
                    return page;
            return null;
        }

        public IEnumerable<ISketchImage> Images
        {
            get
            {
                yield break;
            }
        }
    }
}
