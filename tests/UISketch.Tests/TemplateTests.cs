using System.Linq;
using System.Windows;
using UISketch.Model;
using UISketch.Model.Basic;
using UISketch.Model.Templates;
using Xunit;

namespace UISketch.Tests
{
    /// <summary>
    /// The finder's template search over the pages of a document
    /// </summary>
    public class TemplateTests
    {
        private static ISketchDocument Document()
        {
            ISketchDocument document = new SketchDocument();
            ISketchPage login = document.AddPage();
            login.Name = "Login";
            login.AddItem("TextBox", new Point(0, 0));
            ISketchPage dialog = document.AddPage();
            dialog.Name = "Save dialog";
            dialog.AddItem("Window", new Point(0, 0));
            // A page with no items is never a template
            document.AddPage().Name = "Log";
            return document;
        }

        [Fact]
        public void APageIsFoundByTheStartOfItsNameOrByAnyPartOfIt()
        {
            var manager = new DocumentTemplateManager(Document());

            // Case is ignored, and a page found by the start of its name is not a partial match
            Assert.Equal(new[] { "Login" }, manager.ExactMatches("LOG").Select(item => item.Name));
            Assert.Equal(new[] { "Save dialog" }, manager.PartialMatches("log").Select(item => item.Name));
        }

        [Fact]
        public void TheFindersManagerNamesEachTemplateByItsManagerAndFindsItAgain()
        {
            ISketchDocument document = Document();
            var manager = new MultiTemplateManager(new ISketchTemplateManager[] { new DocumentTemplateManager(new SketchDocument()), new DocumentTemplateManager(document) });

            ISketchTemplateItem found = manager.ExactMatches("save").Single();

            Assert.Equal("1_2", found.Identifier);
            Assert.Equal("Save dialog", manager.ItemWithIdentifier(found.Identifier).Name);
            // A single-item page offers the item itself
            Assert.Same(document.PageWithId(2).Items.Single(), manager.ItemWithIdentifier("1_2").Template);
            Assert.Null(manager.ItemWithIdentifier("2_2"));
            Assert.Null(manager.ItemWithIdentifier("2"));
        }
    }
}
