/*
 * Saves a sketch document as XML and loads it back into a new document. Writing descends from the
 * document through its pages, nested item containers and each item's extended properties, emitting
 * one element per object. Numbers are written in invariant-culture form and images as Base64 PNG
 * inside CDATA. Reading loads the whole stream into an XmlDocument, then creates every page first
 * to build a map from stored page identifiers to the identifiers the new document assigns. It then
 * walks the pages again to set parents and rebuild items recursively, handing that map down so
 * page links and parents point at the reloaded pages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Xml;
using UISketch.Model.Basic;

namespace UISketch.Model.Serializer
{
    /// <summary>
    /// Reader/writer for an XML storage of sketch files.
    /// </summary>
    internal sealed class XmlSerializer : ISketchSerializer
    {
        #region ISketchSerializer members

        /// <summary>
        /// Serializes an ISketchDocument
        /// </summary>
        /// <param name="target">The stream receiving the serialized data.</param>
        /// <param name="document">The document</param>
        public void Write(Stream target, ISketchDocument document)
        {
            // Both arguments are checked before the XmlWriter is created, so a null argument
            // throws without anything being written to target.
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            // Disposing the writer at the end of the using block flushes its buffered output to
            // target; without it the tail of the XML could stay unwritten in the writer.
            using (XmlWriter writer = System.Xml.XmlWriter.Create(target))
            {
                Write(writer, document);
            }
        }

        #endregion

        #region Object writing

        private void Write(XmlWriter writer, ISketchDocument document)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            // Write the document
            writer.WriteStartDocument();
            // The root Sketch element carries a format attribute fixed at "1" and the running
            // assembly's version; Read does not look at either attribute.
            writer.WriteStartElement("Sketch");
            writer.WriteStartAttribute("format");
            writer.WriteString("1");
            writer.WriteEndAttribute();
            writer.WriteStartAttribute("version");
            writer.WriteString(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
            writer.WriteEndAttribute();

            // Write each of the pages
            foreach (ISketchPage page in document.Pages)
            {
                // Null pages are not rejected here; the page writer skips them and writes nothing.
                Write(writer, page);
            }

            writer.WriteEndElement();
        }

        private void Write(XmlWriter writer, ISketchPage page)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // A null page is skipped silently, unlike a null writer, which throws.
            if (page == null)
            {
                return;
            }

            writer.WriteStartElement("Page");
            writer.WriteStartAttribute("Name");
            writer.WriteString(page.Name);
            writer.WriteEndAttribute();
            writer.WriteStartAttribute("Identifier");
            // Read remaps page identifiers, so the stored value only has to match the Parent and
            // Link values written elsewhere in this same file.
            writer.WriteString(page.Identifier.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndAttribute();
            writer.WriteStartAttribute("Style");
            writer.WriteString(page.Style);
            writer.WriteEndAttribute();
            // Parent is written only for pages that have one; Read assigns a parent only when this
            // attribute is present.
            if (page.Parent != null)
            {
                writer.WriteStartAttribute("Parent");
                writer.WriteString(page.Parent.Identifier.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndAttribute();
            }
            // The cast selects the container overload, which writes the page's items under an
            // Items element.
            Write(writer, (ISketchItemContainer)page);
            writer.WriteEndElement();

        }

        private void Write(XmlWriter writer, ISketchItemContainer container)
        {
            if (container == null)
            {
                return;
            }

            // Do not write any elements if there are no children
            // An empty container writes no "Items" element, and Read treats a missing element as
            // having no children.
            if (!container.Items.Any())
            {
                return;
            }

            // Called for pages and items alike; because the item writer calls back into this
            // method, each level of nesting gets its own Items element.
            writer.WriteStartElement("Items");

            // Write each of the children if there are any
            foreach (ISketchItem childItem in container.Items)
            {
                Write(writer, childItem);
            }

            writer.WriteEndElement();
        }

        private void Write(XmlWriter writer, ISketchItem item)
        {
            if (item == null)
            {
                return;
            }

            // XmlWriter needs every attribute written before any child element, so the Text, Items
            // and Properties children follow the attribute block; Read accepts those children in
            // any order.
            writer.WriteStartElement("Item");

            // Write all of the attributes
            Point location = ModelHelper.Position(item);
            // The position comes from ModelHelper.Position and is stored as XPos and YPos; Read
            // passes the pair back to AddItem as the new item's point. The identifier written here
            // is not read back.
            writer.WriteStartAttribute("Identifier");
            writer.WriteString(item.Identifier.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndAttribute();
            writer.WriteStartAttribute("Type");
            writer.WriteString(item.Type);
            writer.WriteEndAttribute();
            writer.WriteStartAttribute("XPos");
            // Invariant culture keeps the decimal point fixed: 12.5 is written as "12.5" even
            // where the user's culture would give "12,5", and the reader parses it with the same
            // culture.
            writer.WriteString(location.X.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndAttribute();
            writer.WriteStartAttribute("YPos");
            writer.WriteString(location.Y.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndAttribute();
            writer.WriteStartAttribute("Width");
            writer.WriteString(item.Width.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndAttribute();
            writer.WriteStartAttribute("Height");
            writer.WriteString(item.Height.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndAttribute();

            // Locked
            if (item.Locked)
            {
                // Locked is only written when true, as "True"; Read treats a missing attribute as
                // false, so unlocked items round-trip without it.
                writer.WriteAttributeString("Locked", true.ToString(CultureInfo.InvariantCulture));
            }

            // Check for any inner text
            if (item.Text != null)
            {
                // A null Text writes no element, while an empty string writes an empty Text
                // element, which Read loads back as an empty string rather than null.
                writer.WriteStartElement("Text");
                writer.WriteString(item.Text);
                writer.WriteEndElement();
            }

            // Write any children of the item
            Write(writer, (ISketchItemContainer)item);

            // Write any extended properties
            Write(writer, item.ExtendedProperties);

            writer.WriteEndElement();
        }

        private void Write(XmlWriter writer, ISketchItemExtendedProperties properties)
        {
            // An item with no extended properties gets no Properties element at all.
            if (properties == null)
            {
                return;
            }

            // Each property writer below skips a null value, so Properties may hold any subset of
            // these seven children; the reader switches on element names and does not rely on this
            // order.
            writer.WriteStartElement("Properties");

            Write(writer, properties.State);
            Write(writer, "Background", properties.Background);
            Write(writer, "Foreground", properties.Foreground);
            Write(writer, properties.ImageProperties);
            Write(writer, properties.Link);
            Write(writer, properties.TextStyle);
            Write(writer, properties.ExtraText);

            writer.WriteEndElement();
        }

        private void Write(XmlWriter writer, ISketchItemLink link)
        {
            if (link == null)
            {
                return;
            }

            writer.WriteStartElement("Link");
            writer.WriteStartAttribute("Page");
            // LinkedPage is a page identifier from the document being saved; ReadLink maps it
            // through pageMap to the matching reloaded page.
            writer.WriteString(link.LinkedPage.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndAttribute();
            writer.WriteEndElement();
        }

        private void Write(XmlWriter writer, ISketchItemImageProperties imageProperties)
        {
            if (imageProperties == null)
            {
                return;
            }

            // The Image element is written even when there is no image, so Read recreates an empty
            // ImageProperties object instead of leaving the property null.
            writer.WriteStartElement("Image");
            
            if (imageProperties.ImageSource != null)
            {
                using (MemoryStream imageStream = new MemoryStream())
                {
                    // Encode the image as a PNG
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    // The encoder is given exactly one frame, which is why ReadImage only takes
                    // the first frame back.
                    encoder.Frames.Add(BitmapFrame.Create(imageProperties.ImageSource));
                    encoder.Save(imageStream);
                    imageStream.Close();

                    // Write to the output stream as Base64
                    writer.WriteStartElement("Png");
                    // The PNG bytes go out as Base64 text in a CDATA section inside Png; ReadImage
                    // looks for that CDATA child and decodes it.
                    writer.WriteCData(Convert.ToBase64String(imageStream.GetBuffer()));
                    writer.WriteEndElement();
                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// The element name is passed in because Background and Foreground share this layout of
        /// four invariant-form channel values; ReadColor requires all four back.
        /// </summary>
        private void Write(XmlWriter writer, string name, ISketchItemColor sketchItemColor)
        {
            if (sketchItemColor == null)
            {
                return;
            }

            writer.WriteStartElement(name);
            writer.WriteStartAttribute("Red");
            writer.WriteString(sketchItemColor.Red.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndAttribute();
            writer.WriteStartAttribute("Green");
            writer.WriteString(sketchItemColor.Green.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndAttribute();
            writer.WriteStartAttribute("Blue");
            writer.WriteString(sketchItemColor.Blue.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndAttribute();
            writer.WriteStartAttribute("Alpha");
            writer.WriteString(sketchItemColor.Alpha.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndAttribute();
            writer.WriteEndElement();
        }

        private void Write(System.Xml.XmlWriter writer, ISketchItemState state)
        {
            if (state == null)
            {
                return;
            }

            writer.WriteStartElement("State");
            writer.WriteStartAttribute("Enabled");
            // bool.ToString writes "True" or "False", which bool.Parse in ReadState accepts.
            writer.WriteString(state.Enabled.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndAttribute();
            writer.WriteStartAttribute("Open");
            writer.WriteString(state.Open.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndAttribute();
            writer.WriteStartAttribute("Selected");
            writer.WriteString(state.Selected.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndAttribute();
            writer.WriteEndElement();
        }

        private void Write(System.Xml.XmlWriter writer, ISketchItemTextStyle style)
        {
            if (style == null)
            {
                return;
            }

            writer.WriteStartElement("TextStyle");
            writer.WriteStartAttribute("Alignment");
            // The enum is written by member name, such as "Left", which ReadTextStyle turns back
            // into the value with Enum.Parse.
            writer.WriteString(style.HorizontalAlignment.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndAttribute();
            writer.WriteEndElement();
        }

        private void Write(System.Xml.XmlWriter writer, ISketchItemExtraText extraText)
        {
            if (extraText == null)
            {
                return;
            }

            writer.WriteStartElement("ExtraText");
            writer.WriteStartAttribute("SelectedItem");
            // SelectedItem is stored as an invariant integer, and each string then becomes its own
            // Text element in list order, which ReadExtraText restores in the same order.
            writer.WriteString(extraText.SelectedItem.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndAttribute();

            // Write any text elements
            foreach (string extraTextItem in extraText.ExtraText)
            {
                writer.WriteStartElement("Text");
                writer.WriteString(extraTextItem);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }
        #endregion

        #region Object reading

        /// <summary>
        /// Deserializes an ISketchDocument
        /// </summary>
        /// <param name="source">The stream from which the serialized data will be read.</param>
        /// <returns>An ISketchDocument instance</returns>
        public ISketchDocument Read(Stream source)
        {
            // The whole stream is parsed into memory before any page is built, so malformed XML
            // throws from Load and no partial document is returned.
            XmlDocument doc = new XmlDocument();
            // With no resolver, DTDs or external entities that the file references are not
            // fetched.
            doc.XmlResolver = null;
            doc.Load(source);
            return Read(doc);
        }

        private ISketchDocument Read(XmlDocument doc)
        {
            // Create the document
            ISketchDocument document = new SketchDocument();

            // Find the Sketch element
            XmlElement sketchElement = null;
            // Only top-level nodes are searched, and the first element named Sketch is used; the
            // XML declaration, comments and other elements are passed over.
            foreach (XmlNode child in doc.ChildNodes)
            {
                sketchElement = child as XmlElement;
                if (sketchElement != null && sketchElement.Name == "Sketch")
                {
                    break;
                }
                // Resetting here makes a non-Sketch node count as not found, so the check after
                // the loop sees null when no Sketch element exists.
                sketchElement = null;
            }

            if (sketchElement == null)
            {
                // A file without a Sketch root yields an empty document rather than an error.
                return document;
            }

            // First create a mapping of the old document page identifiers to the
            // new identifiers assigned when loading the file.
            Dictionary<int, int> pageMap = new Dictionary<int, int>();
            // First pass: every page is created before any Parent is resolved, so a child page may
            // come before its parent in the file. For example, if the file holds pages 5 and 9 and
            // AddPage assigns 1 and 2, pageMap becomes 5 to 1 and 9 to 2.
            foreach (XmlNode pageNode in sketchElement.ChildNodes)
            {
                XmlElement pageElement = pageNode as XmlElement;
                if (pageElement == null || pageElement.Name != "Page")
                {
                    continue;
                }

                // Identifier and Name are required; a Page missing either fails with an exception
                // here because the attribute lookup is null.
                int identifier = int.Parse(pageElement.Attributes["Identifier"].InnerText, CultureInfo.InvariantCulture);
                string title = pageElement.Attributes["Name"].InnerText;
                // Files without a Style attribute load as Wireframe pages.
                string style = "Wireframe";
                if (pageElement.Attributes["Style"] != null)
                {
                    style = pageElement.Attributes["Style"].InnerText ?? "Wireframe";
                }

                // Create the page
                ISketchPage page = document.AddPage();
                // If two Page elements share an identifier, the map assignment below keeps the
                // later page, and in the second pass both elements resolve to that page.
                page.Name = title;
                page.Style = style;

                // Map the old page Identifier to the new Identifier of the newly added page
                pageMap[identifier] = page.Identifier;
            }

            // Read each page
            foreach (XmlNode pageNode in sketchElement.ChildNodes)
            {
                XmlElement pageElement = pageNode as XmlElement;
                if (pageElement == null || pageElement.Name != "Page")
                {
                    continue;
                }

                int identifier = int.Parse(pageElement.Attributes["Identifier"].InnerText, CultureInfo.InvariantCulture);
                // This lookup always finds an entry, because the first pass mapped every
                // identifier it parsed from these same elements.
                ISketchPage page = document.PageWithId(pageMap[identifier]);

                if (pageElement.Attributes["Parent"] != null)
                {
                    int parentIdentifier = int.Parse(pageElement.Attributes["Parent"].InnerText, CultureInfo.InvariantCulture);
                    // A Parent that names no Page in the file is not in pageMap, so the indexer
                    // throws KeyNotFoundException. With the map above, Parent="5" attaches this
                    // page to the page whose new identifier is 1.
                    page.Parent = document.PageWithId(pageMap[parentIdentifier]);
                }

                foreach (XmlNode pageChild in pageNode.ChildNodes)
                {
                    XmlElement pageChildElement = pageChild as XmlElement;
                    if (pageChildElement == null)
                    {
                        continue;
                    }

                    // Read the items
                    ReadContainer(pageChildElement, page, pageMap);
                }
            }

            return document;
        }

        /// <summary>
        /// Builds one item per Item child, then recurses into nested Items elements with the new
        /// item as the container, so nesting depth in the file becomes nesting depth in the model.
        /// pageMap is passed down only for links in extended properties.
        /// </summary>
        private void ReadContainer(XmlElement items, ISketchItemContainer container, Dictionary<int, int> pageMap)
        {
            foreach (XmlNode inner in items.ChildNodes)
            {
                XmlElement itemElement = inner as XmlElement;
                if (itemElement == null || itemElement.Name != "Item")
                {
                    continue;
                }
                // Type, XPos, YPos, Width and Height are required; a missing attribute makes the
                // lookup null and the read fails with an exception.
                string type = itemElement.Attributes["Type"].InnerText;
                double xPosition = double.Parse(itemElement.Attributes["XPos"].InnerText, CultureInfo.InvariantCulture);
                double yPosition = double.Parse(itemElement.Attributes["YPos"].InnerText, CultureInfo.InvariantCulture);
                double width = double.Parse(itemElement.Attributes["Width"].InnerText, CultureInfo.InvariantCulture);
                double height = double.Parse(itemElement.Attributes["Height"].InnerText, CultureInfo.InvariantCulture);
                XmlAttribute lockedAttribute = itemElement.Attributes["Locked"];
                bool locked = false;

                if (lockedAttribute != null)
                {
                    // bool.Parse accepts "True" as the writer stores it, in any letter case.
                    locked = bool.Parse(lockedAttribute.InnerText);
                }

                // Create the item
                ISketchItem item = container.AddItem(type, new Point(xPosition, yPosition));
                // Size and lock are set after AddItem, so the values from the file replace
                // whatever the new item starts with.
                item.Width = width;
                item.Height = height;
                item.Locked = locked;

                // Check each child element in the item...
                foreach (XmlNode childItemNode in itemElement.ChildNodes)
                {
                    XmlElement childItemElement = childItemNode as XmlElement;
                    if (childItemElement == null)
                    {
                        continue;
                    }

                    // Children are matched by name in any order; unknown names are ignored, and a
                    // second Text element replaces the first.
                    switch (childItemElement.Name)
                    {
                        case "Text":
                            item.Text = childItemElement.InnerText;
                            break;
                        case "Items":
                            ReadContainer(childItemElement, item, pageMap);
                            break;
                        case "Properties":
                            // The item's existing ExtendedProperties object is filled in place
                            // rather than replaced.
                            ReadProperties(childItemElement, item.ExtendedProperties, pageMap);
                            break;
                    }
                }
            }
        }

        private void ReadProperties(XmlElement properties, ISketchItemExtendedProperties result, Dictionary<int, int> pageMap)
        {
            foreach (XmlNode propertyItemNode in properties.ChildNodes)
            {
                XmlElement propertyItemElement = propertyItemNode as XmlElement;
                if (propertyItemElement == null)
                {
                    continue;
                }

                // Each recognised child replaces one property of result; properties with no
                // element in the file keep whatever value the item already had.
                switch (propertyItemElement.Name)
                {
                    case "State":
                        result.State = ReadState(propertyItemElement);
                        break;
                    case "Foreground":
                        result.Foreground = ReadColor(propertyItemElement);
                        break;
                    case "Background":
                        result.Background = ReadColor(propertyItemElement);
                        break;
                    case "Link":
                        result.Link = ReadLink(propertyItemElement, pageMap);
                        break;
                    case "Image":
                        result.ImageProperties = ReadImage(propertyItemElement);
                        break;
                    case "TextStyle":
                        result.TextStyle = ReadTextStyle(propertyItemElement);
                        break;
                    case "ExtraText":
                        result.ExtraText = ReadExtraText(propertyItemElement);
                        break;
                }
            }
        }

        private ISketchItemImageProperties ReadImage(XmlElement image)
        {
            // A new ImageProperties is returned even when there is no Png element, matching the
            // empty Image element the writer emits for items without an image.
            ImageProperties imgProps = new ImageProperties();

            XmlElement pngElement = image["Png"];
            if (pngElement != null)
            {
                byte[] pngData = null;

                // If Png holds several CDATA sections the last one wins; plain text nodes are
                // ignored.
                foreach (object node in pngElement.ChildNodes)
                {
                    XmlCDataSection cdataSection = node as XmlCDataSection;
                    if (cdataSection != null)
                    {
                        pngData = Convert.FromBase64String(cdataSection.InnerText);
                    }
                }

                if (pngData != null)
                {
                    MemoryStream imageStream = new MemoryStream(pngData);
                    PngBitmapDecoder decoder = new PngBitmapDecoder(imageStream, BitmapCreateOptions.None, BitmapCacheOption.Default);
                    // Only the first frame is taken, matching the single frame the writer encodes.
                    imgProps.ImageSource = decoder.Frames[0];
                }
            }

            return imgProps;
        }

        private ISketchItemLink ReadLink(XmlElement link, Dictionary<int, int> pageMap)
        {
            // A link to a page that the file no longer holds keeps its stored identifier.
            int pageIdentifier = int.Parse(link.Attributes["Page"].InnerText, CultureInfo.InvariantCulture);
            int loadedIdentifier;
            // For example, with pageMap 5 to 1, Page="5" gives a link to page 1, while Page="8"
            // gives a link to 8.
            return new ItemLink(pageMap.TryGetValue(pageIdentifier, out loadedIdentifier) ? loadedIdentifier : pageIdentifier);
        }

        private ISketchItemColor ReadColor(XmlElement color)
        {
            // All four channels are required and parsed as invariant doubles, mirroring the color
            // writer.
            double red = double.Parse(color.Attributes["Red"].InnerText, CultureInfo.InvariantCulture);
            double green = double.Parse(color.Attributes["Green"].InnerText, CultureInfo.InvariantCulture);
            double blue = double.Parse(color.Attributes["Blue"].InnerText, CultureInfo.InvariantCulture);
            double alpha = double.Parse(color.Attributes["Alpha"].InnerText, CultureInfo.InvariantCulture);

            return new ItemColor
            {
                Red = red,
                Green = green,
                Blue = blue,
                Alpha = alpha
            };
        }

        private ISketchItemState ReadState(XmlElement state)
        {
            // All three flags are required, and bool.Parse throws on text that is not true or
            // false.
            bool enabled = bool.Parse(state.Attributes["Enabled"].InnerText);
            bool open = bool.Parse(state.Attributes["Open"].InnerText);
            bool selected = bool.Parse(state.Attributes["Selected"].InnerText);

            return new ItemState
            {
                Enabled = enabled,
                Open = open,
                Selected = selected
            };
        }

        private ISketchItemTextStyle ReadTextStyle(XmlElement style)
        {
            // Enum.Parse matches the member name the writer stored, such as "Left", with letter
            // case counted.
            return new ItemTextStyle
            {
                HorizontalAlignment = (Enum.Parse(typeof(HorizontalAlignment), style.Attributes["Alignment"].InnerText) as HorizontalAlignment?) ?? HorizontalAlignment.Center
            };
        }

        private ISketchItemExtraText ReadExtraText(XmlElement extraText)
        {
            // SelectedItem is required; the Text children are collected in document order and any
            // other child is skipped, so the list comes back in the order it was written.
            int selectedItem = int.Parse(extraText.Attributes["SelectedItem"].InnerText, CultureInfo.InvariantCulture);

            ObservableCollection<string> extraTextItems = new ObservableCollection<string>();

            foreach (Object node in extraText.ChildNodes)
            {
                XmlElement textElement = node as XmlElement;
                if (textElement == null || textElement.Name != "Text")
                {
                    continue;
                }

                extraTextItems.Add(textElement.InnerText);
            }

            return new ItemExtraText
            {
                SelectedItem = selectedItem,
                ExtraText = extraTextItems
            };
        }

        #endregion

    }
}
