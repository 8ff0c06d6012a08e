using System;

namespace UISketch.Model {
	/// <summary>
	/// EventArgs for page selection
	/// </summary>
	public class SelectPageEventArgs : EventArgs {
		/// <summary>
		/// The page may be null; the constructor does not check it.
		/// </summary>
		private readonly ISketchPage m_SelectedPage;

		/// <summary>
		/// Construct a new page selection event
		/// </summary>
		/// <param name="selectedPage">The page that was clicked</param>
		public SelectPageEventArgs(ISketchPage selectedPage) {
			m_SelectedPage = selectedPage;
		}

		/// <summary>
		/// Get the page selected in this event
		/// </summary>
		public ISketchPage SelectedPage { get { return m_SelectedPage; } }
	}
}
