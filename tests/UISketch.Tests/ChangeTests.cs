using System;
using System.Linq;
using System.Windows;
using UISketch.Changes;
using UISketch.Changes.Interface;
using UISketch.Model;
using UISketch.Model.Basic;
using UISketch.Model.Changes;
using Xunit;

namespace UISketch.Tests
{
    /// <summary>
    /// Undo, redo and the history of a page's changes
    /// </summary>
    public class ChangeTests
    {
        /// <summary>
        /// A change of the page itself that counts how often it is in force
        /// </summary>
        private sealed class CountingChange : IChange
        {
            public int Count { get; private set; }

            public object Key { get { return this; } }
            public Guid Target { get { return Guid.Empty; } }
            public bool Empty { get { return false; } }
            public bool CanApplyTo(IChangeable target, IChangeOracle oracle) { return true; }
            public void Perform(IChangeable target, IChangeOracle oracle) { Count++; }
            public void Reverse(IChangeable target, IChangeOracle oracle) { Count--; }
        }

        private readonly IChangeManager m_History = new SketchDocument().AddPage().ChangeManager;
        private readonly CountingChange m_First = new CountingChange();
        private readonly CountingChange m_Second = new CountingChange();

        public ChangeTests()
        {
            m_History.AddChange(m_First, "First");
            m_History.AddChange(m_Second, "Second");
        }

        [Fact]
        public void UndoAndRedoFollowTheHistoryAndANewChangeDropsTheRedo()
        {
            Assert.True(m_History.Undo());
            Assert.Equal(-1, m_Second.Count);
            Assert.Equal(0, m_First.Count);
            Assert.True(m_History.Redo());
            Assert.Equal(0, m_Second.Count);

            m_History.Undo();
            m_History.AddChange(new CountingChange(), "Third");
            Assert.False(m_History.Redo());
        }

        [Fact]
        public void AChangeInTheHistoryIsRedoneWhileUndoneAndUndoneAloneWhileActive()
        {
            Guid firstId = m_History.FollowingChanges(Guid.Empty).Single();
            Guid secondId = m_History.FollowingChanges(firstId).Single();

            m_History.Undo();
            Assert.Equal(ChangeStatus.Undone, m_History.StatusForChange(secondId));
            Assert.True(m_History.RedoOnly(secondId, Guid.Empty));
            Assert.Equal(0, m_Second.Count);
            Assert.Equal(ChangeStatus.MostRecent, m_History.StatusForChange(secondId));

            // The older change is undone while the later one stays in force
            Assert.True(m_History.UndoOnly(firstId, Guid.Empty, true));
            Assert.Equal(-1, m_First.Count);
            Assert.Equal(0, m_Second.Count);
            Assert.Equal(ChangeStatus.Undone, m_History.StatusForChange(firstId));
        }

        [Fact]
        public void AnItemsCreationGoesWholeWithTheItemAndItsMoveIsFoundForIt()
        {
            ISketchPage page = new SketchDocument().AddPage();
            IChange create = page.BeginChange();
            ISketchItem item = page.AddItem("Button", new Point(0, 0));
            page.EndChange(create);

            // Undoing the creation for the item alone takes all of it, the adding included
            Assert.Same(create, ((ISplittableChange)create).Split(new IChangeable[] { item }, null).Single());

            page.ChangeManager.AddChange(create, "Create");
            page.ChangeManager.AddChange(new ItemPositionChange(item.ChangeIdentifier, new Point(0, 0), new Point(5, 5)), "Move");
            Assert.Equal(page.ChangeManager.ActiveChanges.Last(), page.ChangeManager.MostRecentChangeForTarget(item.ChangeIdentifier));
        }
    }
}
