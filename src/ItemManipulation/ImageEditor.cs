/*
 * Lets the user give the item in ItemProperties an image by opening a file or pasting from the
 * clipboard, and lets them clear it. Opening and pasting both replace
 * ItemProperties.ImageProperties with a new ImageProperties and then set its image source, so
 * earlier image settings are discarded rather than edited.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using UISketch.Items;
using UISketch.Model.Basic;
using UISketch.Util;

namespace UISketch.ItemManipulation
{
	public partial class ImageEditor
	{
		#region ItemProperties DP

		public static readonly DependencyProperty ItemPropertiesProperty =
			DependencyProperty.Register(
				"ItemProperties", typeof(IItemProperties), typeof(ImageEditor));

		public IItemProperties ItemProperties
		{
			get { return (IItemProperties)GetValue(ItemPropertiesProperty); }
			set { SetValue(ItemPropertiesProperty, value); }
		}



		#endregion

		public ImageEditor()
		{
			InitializeComponent();
		}
		
		private void OnOpen(object sender, RoutedEventArgs e)
		{
			var dlg = new OpenFileDialog();
			dlg.DefaultExt = ".bmp";
			dlg.Filter = "Images (*.bmp, *.jpg, *.png, etc)|*.bmp;*.jpg;*.jpeg;*.png;*.gif;*.tif;*.tiff|All files (*.*)|*.*";
			Window parent = null;
			// Walks up the logical Parent chain to the first Window, which owns the dialog; parent
			// stays null if no Window is found.
			for (var p = Parent as FrameworkElement ; parent == null && p != null ; p = p.Parent as FrameworkElement )
			{
				parent = p as Window;
			}

			// ShowDialog returns a nullable bool, so only an explicit true counts as a chosen
			// file.
			if (dlg.ShowDialog(parent) == true)
			{
				try
				{
					LoadFrom(dlg.FileName);
				}
				catch (Exception ex)
				{
					// A failure in reading or decoding is traced and shown in full, not passed to
					// the caller.
					System.Diagnostics.Trace.WriteLine(ex.ToString());
					MessageBox.Show(ex.ToString(), "Could not load image", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}

		private void LoadFrom (string fileName)
		{
			byte[] buffer;
			// The whole file is copied into memory and then closed, so the decoder reads from the
			// buffer and does not hold the file open.
			using (Stream picStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
			{
				buffer = new byte[picStream.Length];
				picStream.Read(buffer, 0, (int)picStream.Length);
			}

			var ms = new MemoryStream(buffer);

			var bmf = BitmapDecoder.Create(ms, BitmapCreateOptions.None, BitmapCacheOption.Default);
			// A file with no frames leaves the current image as it is; from a multi-frame file,
			// only the first frame is used.
			if( bmf.Frames.Count == 0 ) return;
			var properties = new ImageProperties();
			ItemProperties.ImageProperties = properties;
			properties.ImageSource = bmf.Frames[0];
		}


		private void OnPaste(object sender, RoutedEventArgs e)
		{
			var frame = ClipboardHelper.ImageFromClipboard();
			if (frame != null && ItemProperties != null)
			{
				var properties = new ImageProperties();
				ItemProperties.ImageProperties = properties;
				properties.ImageSource = frame;
			}
		}

		private void OnClear(object sender, RoutedEventArgs e)
		{
			// Null ImageProperties removes the image; with no item attached, nothing happens.
			if (ItemProperties != null) ItemProperties.ImageProperties = null;
		}
	}
}
