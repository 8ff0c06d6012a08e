/*
 * Tests for page bookkeeping in a document: the PagesChanged count, lookup by identifier, parent
 * links, and reading a file whose page identifiers are renumbered on load.
 */
using System.IO;
using System.Linq;
using System.Text;
using UISketch.Model;
using UISketch.Model.Basic;
using UISketch.Model.Serializer;
using Xunit;

namespace UISketch.Tests
{
    /// <summary>
    /// Pages of a document, as the page panels and the Open command use them
    /// </summary>
    public class DocumentTests
    {
        [Fact]
        public void PagesAreFoundByIdentifierAndTheirParentThroughTheDocument()
        {
            ISketchDocument document = new SketchDocument();
            int changes = 0;
            document.PagesChanged += (sender, e) => changes++;

            // PagesChanged fires once for each AddPage; setting Parent afterwards does not raise
            // it, so the count stays at 2.
            ISketchPage first = document.AddPage();
            ISketchPage second = document.AddPage();
            second.Parent = first;

            Assert.Equal(2, changes);
            Assert.Same(second, document.PageWithId(second.Identifier));
            // An identifier that belongs to no page, such as -1, gives null.
            Assert.Null(document.PageWithId(-1));
            Assert.Same(first, second.Parent);
            Assert.Null(first.Parent);
        }

        [Fact]
        public void OpeningAFileMapsItsPageIdentifiersToTheLoadedPages()
        {
            // Page 2 was deleted before this file was saved: pages 1 and 3 load as pages 1 and 2
            const string file =
                "<?xml version=\"1.0\"?><Sketch format=\"1\">" +
                "<Page Name=\"Home\" Identifier=\"1\"><Items>" +
                "<Item Identifier=\"1\" Type=\"Button\" XPos=\"0\" YPos=\"0\" Width=\"75\" Height=\"23\">" +
                "<Properties><Link Page=\"3\" /></Properties></Item></Items></Page>" +
                "<Page Name=\"Details\" Identifier=\"3\" Style=\"Realistic\" Parent=\"1\" />" +
                "</Sketch>";

            // The serializer reads from any stream; here it reads UTF-8 bytes held in memory.
            ISketchDocument document = SerialFactory.DefaultSerializer.Read(new MemoryStream(Encoding.UTF8.GetBytes(file)));

            ISketchPage[] pages = document.Pages.ToArray();
            Assert.Equal(new[] { "Home", "Details" }, pages.Select(page => page.Name));
            Assert.Equal("Realistic", pages[1].Style);
            // Parent="1" in the file resolves to the first loaded page.
            Assert.Same(pages[0], pages[1].Parent);
            // The button's link to page 3 is rewritten to the new identifier of the second loaded
            // page, so links follow the renumbering.
            Assert.Equal(pages[1].Identifier, pages[0].Items.Single().ExtendedProperties.Link.LinkedPage);
        }
    }
}
