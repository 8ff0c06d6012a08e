/*
 * Tests for the change history of a page. xUnit builds a new instance for each test, so every test
 * starts from a fresh history holding First and then Second. AddChange records a change without
 * performing it: a CountingChange reads 0 while in force and -1 once undone. The tests drive Undo,
 * Redo, UndoOnly and RedoOnly, then read the counts and ChangeStatus to see which changes the
 * manager reversed. The last tests check list edits, and identifier changes made after a change
 * was recorded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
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
            /// <summary>
            /// Perform adds one and Reverse takes one away, so the count shows how many more times
            /// the change was performed than reversed.
            /// </summary>
            public int Count { get; private set; }

            /// <summary>
            /// Each change is its own key, targets Guid.Empty and accepts any target, so the counts
            /// are all the tests check.
            /// </summary>
            public object Key { get { return this; } }
            public Guid Target { get { return Guid.Empty; } }
            public bool Empty { get { return false; } }
            public bool CanApplyTo(IChangeable target, IChangeOracle oracle) { return true; }
            public void Perform(IChangeable target, IChangeOracle oracle) { Count++; }
            public void Reverse(IChangeable target, IChangeOracle oracle) { Count--; }
        }

        /// <summary>
        /// A change that splits into a part to undo and a part that stays in force
        /// </summary>
        private sealed class SplittingChange : ISplittableChange
        {
            /// <summary>
            /// The two parts that Split returns, in this order; Reverse undoes them in the opposite
            /// order to Perform.
            /// </summary>
            public readonly CountingChange Undone = new CountingChange();
            public readonly CountingChange Kept = new CountingChange();

            public object Key { get { return this; } }
            public Guid Target { get { return Guid.Empty; } }
            public bool Empty { get { return false; } }
            public bool CanApplyTo(IChangeable target, IChangeOracle oracle) { return true; }
            public void Perform(IChangeable target, IChangeOracle oracle) { Undone.Perform(target, oracle); Kept.Perform(target, oracle); }
            public void Reverse(IChangeable target, IChangeOracle oracle) { Kept.Reverse(target, oracle); Undone.Reverse(target, oracle); }
            /// <summary>
            /// Split ignores its targets and remap and returns the same two parts each time; the
            /// partial-undo test expects the first part to be reversed and the second to stay in
            /// force.
            /// </summary>
            public IChange[] Split(ICollection<Guid> targets, IChangeEquivalenceMap remap) { return new IChange[] { Undone, Kept }; }
        }

        /// <summary>
        /// The change recorded for one edit of a list, as ItemExtraText records it
        /// </summary>
        private static ObservableCollectionChange Recorded(ObservableCollection<string> list, Action edit)
        {
            // Holds the args of the last event raised during the edit; it stays null if the edit
            // raises none.
            ObservableCollectionChange change = null;
            NotifyCollectionChangedEventHandler record = (sender, e) => change = new ObservableCollectionChange(e, ItemExtraText.ExtraTextProperty);
            // The handler is attached only while the edit runs, so later edits of the list cannot
            // overwrite the recorded change; like AddChange, the edit is already applied when the
            // change is returned.
            list.CollectionChanged += record;
            edit();
            list.CollectionChanged -= record;
            return change;
        }

        /// <summary>
        /// Field initializers run before the constructor body, so the history exists before First
        /// and Second are added to it.
        /// </summary>
        private readonly IChangeManager m_History = new SketchDocument().AddPage().ChangeManager;
        private readonly CountingChange m_First = new CountingChange();
        private readonly CountingChange m_Second = new CountingChange();

        public ChangeTests()
        {
            // First is added before Second, so it is the root, and Second follows it in the
            // history.
            m_History.AddChange(m_First, "First");
            m_History.AddChange(m_Second, "Second");
        }

        [Fact]
        public void UndoAndRedoFollowTheHistoryAndANewChangeDropsTheRedo()
        {
            // Undo reverses only the newest change: Second goes from 0 to -1, First stays at 0,
            // and Redo brings Second back to 0.
            Assert.True(m_History.Undo());
            Assert.Equal(-1, m_Second.Count);
            Assert.Equal(0, m_First.Count);
            Assert.True(m_History.Redo());
            Assert.Equal(0, m_Second.Count);

            m_History.Undo();
            // Adding a change after an undo drops the undone Second from the redo path, so Redo
            // returns false.
            m_History.AddChange(new CountingChange(), "Third");
            Assert.False(m_History.Redo());
        }

        [Fact]
        public void AChangeInTheHistoryIsRedoneWhileUndoneAndUndoneAloneWhileActive()
        {
            // FollowingChanges(Guid.Empty) gives the roots; in this straight history each step has
            // one follower, so Single finds First and then Second.
            Guid firstId = m_History.FollowingChanges(Guid.Empty).Single();
            Guid secondId = m_History.FollowingChanges(firstId).Single();

            m_History.Undo();
            Assert.Equal(ChangeStatus.Undone, m_History.StatusForChange(secondId));
            // RedoOnly puts the undone Second back in force and makes it MostRecent again.
            Assert.True(m_History.RedoOnly(secondId, Guid.Empty));
            Assert.Equal(0, m_Second.Count);
            Assert.Equal(ChangeStatus.MostRecent, m_History.StatusForChange(secondId));

            // The older change is undone while the later one stays in force
            Assert.True(m_History.UndoOnly(firstId, Guid.Empty, true));
            // First goes to -1, Second stays at 0, and only First's status becomes Undone.
            Assert.Equal(-1, m_First.Count);
            Assert.Equal(0, m_Second.Count);
            Assert.Equal(ChangeStatus.Undone, m_History.StatusForChange(firstId));
        }

        [Fact]
        public void AnItemsCreationGoesWholeWithTheItemAndItsMoveIsFoundForIt()
        {
            ISketchPage page = new SketchDocument().AddPage();
            // The change returned by BeginChange and closed by EndChange records everything
            // AddItem does between the two calls.
            IChange create = page.BeginChange();
            ISketchItem item = page.AddItem("Button", new Point(0, 0));
            page.EndChange(create);

            // Undoing the creation for the item alone takes all of it, the adding included
            Assert.Same(create, ((ISplittableChange)create).Split(new IChangeable[] { item }, null).Single());

            // After Create and a Move of the item are recorded, the lookup by the item's
            // identifier returns the Move, which is the last active change.
            page.ChangeManager.AddChange(create, "Create");
            page.ChangeManager.AddChange(new ItemPositionChange(item.ChangeIdentifier, new Point(0, 0), new Point(5, 5)), "Move");
            Assert.Equal(page.ChangeManager.ActiveChanges.Last(), page.ChangeManager.MostRecentChangeForTarget(item.ChangeIdentifier));
        }

        [Fact]
        public void APartialUndoKeepsEveryChangeInTheHistory()
        {
            // Part of the oldest change is undone, then a new change straightens the history
            IChangeManager history = new SketchDocument().AddPage().ChangeManager;
            var both = new SplittingChange();
            history.AddChange(both, "Both");
            history.AddChange(new CountingChange(), "Second");
            // UndoOnly on the oldest change splits it: the Undone part drops to -1 while the Kept
            // part stays in force.
            Assert.True(history.UndoOnly(history.ActiveChanges.First(), Guid.NewGuid(), true));
            Assert.Equal(-1, both.Undone.Count);
            history.AddChange(new CountingChange(), "Third");

            // The part kept in force is a root of the history, and is undone in its turn
            Guid kept = history.ActiveChanges.First();
            // The kept part has no parent and is listed among the roots.
            Assert.Equal(Guid.Empty, history.ParentChange(kept));
            Assert.Contains(kept, history.FollowingChanges(Guid.Empty));
            // Three Undo calls reach the kept part, whose count then drops to -1.
            Assert.True(history.Undo());
            Assert.True(history.Undo());
            Assert.True(history.Undo());
            Assert.Equal(-1, both.Kept.Count);

            // A change redone while its parent is undone is in force again
            var third = new CountingChange();
            m_History.AddChange(third, "Third");
            m_History.AddChange(new CountingChange(), "Fourth");
            // The ids are First, Second, Third and Fourth, so ids[2] is Third and ids[0] is First.
            Guid[] ids = m_History.ActiveChanges.ToArray();
            m_History.UndoOnly(ids[2], Guid.Empty, true);
            m_History.UndoOnly(ids[0], Guid.Empty, true);
            // After both UndoOnly calls First reads -1; Redo brings it back to 0 and makes it
            // MostRecent.
            Assert.True(m_History.Redo());
            Assert.Equal(0, m_First.Count);
            Assert.Equal(ChangeStatus.MostRecent, m_History.StatusForChange(ids[0]));
        }

        [Fact]
        public void AListEditIsUndoneAndRedoneInPlace()
        {
            // A new ItemExtraText already holds Item 1 to Item 3, so after Item 4 is added the
            // list equals all.
            var lines = new ItemExtraText();
            ObservableCollection<string> list = lines.ExtraText;
            list.Add("Item 4");
            string[] all = { "Item 1", "Item 2", "Item 3", "Item 4" };

            // Two lines removed, or two added, at once
            var remove = new ObservableCollectionChange(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new[] { "Item 2", "Item 3" }, 1), ItemExtraText.ExtraTextProperty);
            // Removing two lines from index 1 leaves Item 1 and Item 4; Reverse inserts them again
            // at index 1.
            remove.Perform(lines, null);
            Assert.Equal(new[] { "Item 1", "Item 4" }, list);
            remove.Reverse(lines, null);
            var add = new ObservableCollectionChange(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new[] { "A", "B" }, 1), ItemExtraText.ExtraTextProperty);
            // Adding A and B at index 1 and then reversing removes them, which leaves the four
            // lines.
            add.Perform(lines, null);
            add.Reverse(lines, null);
            Assert.Equal(all, list);

            // A line moved later, then one moved earlier
            ObservableCollectionChange later = Recorded(list, () => list.Move(0, 2));
            later.Reverse(lines, null);
            later.Perform(lines, null);
            Assert.Equal(new[] { "Item 2", "Item 3", "Item 1", "Item 4" }, list);
            later.Reverse(lines, null);
            // Move(3, 1) gives Item 1, Item 4, Item 2, Item 3; Reverse returns Item 4 to index 3.
            ObservableCollectionChange earlier = Recorded(list, () => list.Move(3, 1));
            earlier.Reverse(lines, null);
            Assert.Equal(all, list);

            // The whole list replaced by other lines comes back on undo
            var replace = new ObservableCollectionChange(new[] { "Only" }, ItemExtraText.ExtraTextProperty);
            // This constructor takes the new lines. Perform sets the list to them, and Reverse
            // brings back all four old lines.
            replace.Perform(lines, null);
            Assert.Equal(new[] { "Only" }, list);
            replace.Reverse(lines, null);
            Assert.Equal(all, list);

            // A cleared list
            ObservableCollectionChange clear = Recorded(list, () => list.Clear());
            clear.Reverse(lines, null);
            clear.Perform(lines, null);
            Assert.Empty(list);
        }

        [Fact]
        public void AChangeMadeBeforeAnItemWasGivenNewIdentifiersStillFindsIt()
        {
            ISketchPage page = new SketchDocument().AddPage();
            // The button sits in a window on the page, so it belongs to the page only through its
            // container.
            ISketchItem window = page.AddItem("Window", new Point(0, 0));
            ISketchItem item = window.AddItem("Button", new Point(0, 0));
            var move = new ItemPositionChange(item.ChangeIdentifier, new Point(0, 0), new Point(5, 5));
            // ContainedByChange is true for the page's identifier and false for a Guid the manager
            // does not know.
            Assert.True(item.ContainedByChange(page.ChangeIdentifier, page.ChangeManager));
            Assert.False(item.ContainedByChange(Guid.NewGuid(), page.ChangeManager));

            // An item moved to another container is given new identifiers
            var rename = new IdentifierChange(item);
            rename.Perform(item, page.ChangeManager);

            // The move was built with the item's old identifier; paired with the rename, it still
            // applies to the item.
            Assert.True(new RemappedUndone(move, rename).CanApplyTo(item, page.ChangeManager));
            // The reversed move, split by the new identifier with the rename as remap, yields one
            // part.
            Assert.Single(new ReversedChange(move).Split(new[] { item.ChangeIdentifier }, rename));
        }
    }
}
