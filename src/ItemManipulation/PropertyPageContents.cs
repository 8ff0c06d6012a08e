using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;
using UISketch.Items;

namespace UISketch.ItemManipulation
{
	/// <summary>
	/// Contents of a page within the property window.
	/// </summary>
	public class PropertyPageContents : Panel, INotifyPropertyChanged
	{
		private string m_Title = "Untitled property panel";
		/// <summary>
		/// The title for this panel to be displayed in the property window.
		/// </summary>
		public string Title
		{
			get { return m_Title; }
			set
			{
				if (Equals(value, m_Title)) return;
				m_Title = value;
				OnPropertyChanged("Title");
			}
		}

		private ImageSource m_Image;
		/// <summary>
		/// An optional image representation used for this property panel content.
		/// </summary>
		public ImageSource Image
		{
			get { return m_Image; }
			set
			{
				// The check is by reference, so assigning an equal but distinct image object still
				// raises Image change notification.
				if (ReferenceEquals(value, m_Image)) return;
				m_Image = value;
				OnPropertyChanged("Image");
			}
		}

		public PropertyPageContents()
		{

		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;
		public void OnPropertyChanged(string name)
		{
			var handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(name));
		}

		#endregion

		#region Layout

		/// <summary>
		/// Children are measured against the whole available size, with an infinite width or height
		/// replaced by 100, and that size is returned as the desired size.
		/// </summary>
		protected override Size MeasureOverride(Size availableSize)
		{
			if( double.IsInfinity(availableSize.Width) )
				availableSize.Width = 100;

			if( double.IsInfinity( availableSize.Height) )
				availableSize.Height = 100;

			foreach (UIElement child in Children)
			{
				// The measure is invalidated first so every child is measured again on each pass,
				// even when the size has not changed.
				child.InvalidateMeasure();
				child.Measure(availableSize);
			}
			return availableSize;
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			// Every child is arranged over the full area at the origin, so children overlap rather
			// than stack.
			foreach (UIElement child in Children)
				child.Arrange(new Rect(new Point(0, 0), finalSize));
			return finalSize;
		}

		#endregion
	}

}
