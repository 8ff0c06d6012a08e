using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using UISketch.Model;
using System.Windows.Media.Imaging;
using System.IO;
using UISketch.Model.Serializer;

namespace UISketch.Util
{
    /// <summary>
    /// Helper class to handle copying of SketchItems onto the system clipboard.
    /// </summary>
    class ClipboardHelper
    {
        /// <summary>
        /// Stores a collection of <see cref="ISketchItem"/>s to the system clipboard.
        /// Also stores the current page style, as determined from the supplied factory.
        /// </summary>
        /// <param name="items">Collection of <see cref="ISketchItem"/>s to be copied.</param>
        /// <param name="previewFactory">Optional. A preview of the current style is stored on
        /// the clipboard if this is non-null.</param>
        /// <exception cref="ArgumentNullException"><paramref name="items"/> is <c>null</c>.</exception>
        public void ClipItem(IEnumerable<ISketchItem> items, IItemUiFactory previewFactory)
        {
            // A null check before the try, so a null sequence fails at once and writes nothing to
            // the clipboard.
            if (items == null)
                throw new ArgumentNullException("items");

            // Only COMException is caught, and it is rethrown unchanged, so clipboard failures
            // still reach the caller.
            try
            {
                // Data object to hold the clipboard data.
                DataObject clipboardData = new DataObject();

                // Create an ISketchDocument to store the data so we can store to custom format.
                ISketchDocument newDocument = new UISketch.Model.Basic.SketchDocument();
                // The items go onto a fresh one-page document so the whole selection can be
                // written by the document serializer.
                var newPage = newDocument.AddPage();

                // If given a preview factory, render a preview of the selected items ourselves.
                Size previewSize = new Size(0, 0);

                // Copy any items into the page.
                foreach (var item in items)
                {
                    // Each item is copied into the new page, so later changes on the clipboard
                    // page do not touch the caller's items. The copy keeps the item's position.
                    ModelHelper.SetPosition(item.CopyToContainer(newPage), ModelHelper.Position(item));

                    // Determine size of the drawing by finding the maximum width and height ever seen.
                    if (item.Width > previewSize.Width)
                        previewSize.Width = item.Width;

                    // Width and height are tracked on their own, so the preview size is the
                    // largest width by the largest height. Items of 100x20 and 40x60 give 100x60.
                    // Item positions are not counted.
                    if (item.Height > previewSize.Height)
                        previewSize.Height = item.Height;
                }

                // Set the style of the new page 
                if (previewFactory != null)
                    newPage.Style = previewFactory.StyleName;

                // Format. Note: any changes to the data stored MUST be accompanied by changes to
                // the ItemFromClipboard method.
                using (MemoryStream memory = new MemoryStream())
                {
                    // GetBuffer still works on a closed MemoryStream. Its array can be longer than
                    // the written data, so the reader must cope with trailing unused bytes.
                    SerialFactory.DefaultSerializer.Write(memory, newDocument);
                    memory.Close();
                    clipboardData.SetData(c_ItemFormat, memory.GetBuffer());
                }

                // If the preview factory was set, render a preview.
                if (previewFactory != null)
                {
                    // Create a context in which to render the preview
                    Canvas canvas = new Canvas();
                    // The preview display is filled from the copied page, not from the caller's
                    // items.
                    PreviewDisplay display = new PreviewDisplay();
                    display.UpdateToPage(newPage);
                    // Set borders for canvas with some padding
                    canvas.Width = previewSize.Width + 16;
                    canvas.Height = previewSize.Height + 16;
                    // Both the canvas and the display get 16 units of padding. With a 100x60 size
                    // the display is 116x76.
                    display.Width = previewSize.Width + 16;
                    display.Height = previewSize.Height + 16;
                    canvas.Background = System.Windows.Media.Brushes.Transparent;
                    display.Background = System.Windows.Media.Brushes.Transparent;
                    canvas.SnapsToDevicePixels = true;
                    canvas.Children.Add(display);
                    // Measure and arrange use the unpadded size, so the padding shows only in the
                    // display's own Width and Height.
                    canvas.Measure(previewSize);
                    canvas.Arrange(new Rect(new Point(0, 0), previewSize));
                    // UpdateLayout runs before reading ActualWidth and ActualHeight, so the bitmap
                    // below gets real sizes rather than zero.
                    canvas.UpdateLayout();

                    // Now rendered the image, and place in drag/drop data.
                    RenderTargetBitmap bmp = new RenderTargetBitmap(
                        (int)display.ActualWidth, (int)display.ActualHeight, 96, 96,
                        System.Windows.Media.PixelFormats.Pbgra32);
                    // Only the display is rendered, at 96 DPI, so one bitmap pixel equals one
                    // device-independent unit.
                    bmp.Render(display);
                    clipboardData.SetImage(bmp);
                }

                // Finally, set the drag/drop data to the clipboard
                Clipboard.SetDataObject(clipboardData);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                throw;
            }

        }

        /// <summary>
        /// Reads items from the system clipboard, either in the custom sketch format or
        /// as a single image item.
        /// </summary>
        /// <returns>The items read from the clipboard, or <c>null</c> if nothing usable
        /// was found.</returns>
        public IEnumerable<ISketchItem> ItemFromClipboard()
        {
            try
            {
                // Nothing in this method checks for null or empty data. Missing formats end in a
                // null return.
                IDataObject clipboardData = Clipboard.GetDataObject();

                if (clipboardData == null)
                    return null;

                // Check for our custom format first
                // This must match the format stored when copying items to the clipboard.
                if (clipboardData.GetDataPresent(c_ItemFormat))
                {
                    // Get raw data
                    byte[] data = clipboardData.GetData(c_ItemFormat) as byte[];
                    if (data != null)
                    {
                        ISketchDocument importDocument;
                        // Read into an ISketchDocument
                        using (MemoryStream memory = new MemoryStream(data))
                        {
                            // A read that returns null, or a format entry that is not a byte
                            // array, falls through to the image path below.
                            importDocument = SerialFactory.DefaultSerializer.Read(memory);
                        }
                        // We only want the first page
                        if (importDocument != null)
                        {
                            foreach (var page in importDocument.Pages)
                            {
                                // The method returns inside the loop, so only the first page's
                                // items are used. A document with no pages falls through to the
                                // image path.
                                return page.Items;
                            }
                        }
                    }
                }

                ISketchDocument newDocument = new UISketch.Model.Basic.SketchDocument();

                var imagePage = newDocument.AddPage();

                var image = ImageFromClipboard();
                if (image != null)
                {
                    // A pasted image becomes a single "Image" item at the origin, sized in pixels.
                    ISketchItem item = imagePage.AddItem("Image", new Point(0, 0));
                    var props = new UISketch.Model.Basic.ImageProperties();
                    props.ImageSource = image;
                    item.ExtendedProperties.ImageProperties = props;
                    item.Width = image.PixelWidth;
                    item.Height = image.PixelHeight;

                    return new ISketchItem[] { item };
                }
            }
            catch (System.Runtime.InteropServices.COMException exception)
            {
                // Read failures are traced and swallowed, so the caller sees null just as it would
                // for an empty clipboard.
                System.Diagnostics.Trace.WriteLine("Exception while reading from clipboard" + exception.ToString());
            }
            return null;
        }

        public static BitmapFrame ImageFromClipboard()
        {
            // Read in image from clipboard
            BitmapSource source = Clipboard.GetImage();
            if (source == null)
                return null;
            // The image goes through a BMP encode and decode, so the returned frame comes from the
            // re-decoded stream and not the raw clipboard source.
            BitmapEncoder enc = new BmpBitmapEncoder();
            MemoryStream mem = new MemoryStream();
            enc.Frames.Add(BitmapFrame.Create(source));
            enc.Save(mem);
            mem.Close();
            // Decode it again because we found some problems with the clipboard image not storing properties properly
            // (mostly the DPI).
            MemoryStream decodeStream = new MemoryStream(mem.GetBuffer());
            // BitmapCacheOption.Default may decode lazily. decodeStream is not disposed, so it
            // stays readable behind the returned frame.
            BitmapDecoder decoder = new BmpBitmapDecoder(decodeStream, BitmapCreateOptions.None, BitmapCacheOption.Default);
            return decoder.Frames[0];
        }

        /// <summary>
        /// Clipboard-storage format for a collection of sketch items.
        /// </summary>
        const string c_ItemFormat = "com.red-gate.SketchData";
    }
}
