/*
 * Image sketch item whose preferred size is the pixel size of its image source. It returns zero
 * when there are no image properties or no image source.
 */
using System.Windows;
using UISketch.Changes.Interface;

namespace UISketch.Model.Basic {
    /// <summary>
    /// SketchItem.CreateItem builds this class for the "Image" type string.
    /// </summary>
    internal class ImageItem: SketchItem {

        public ImageItem(int identifier, IInternalSketchItemContainer page, string type) :
            base(identifier, page, type) {

        }

        public override double PreferredWidth {
            get {
                var ip = ExtendedProperties.ImageProperties;
                if(ip == null)
                    return 0.0;

                var i = ip.ImageSource;
                if(i == null)
                    return 0.0;

                return i.PixelWidth;
            }
        }

        public override double PreferredHeight {
            get {
                var ip = ExtendedProperties.ImageProperties;
                if(ip == null)
                    return 0.0;

                var i = ip.ImageSource;
                if(i == null)
                    return 0.0;

                return i.PixelHeight;
            }
        }
    }
}
