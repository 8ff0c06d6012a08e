using System;
using System.ComponentModel;
using System.Windows;
using UISketch.Changes.Interface;

namespace UISketch.Model
{
    /// <summary>
    ///     Interface for well, what does it look like?  UISketch is (mostly!) a WYSIWYG type tool, so a Sketch Item
    ///     represents what someone sees on the page.
    /// </summary>
    public interface ISketchItem : ISketchItemContainer, IChangePropagator, ISnapLineSource, INotifyPropertyChanged, IChangeable
    {
        /// <summary>
        ///     Unique identifier for this item.
        /// </summary>
        int Identifier { get; }

        /// <summary>
        ///     A type of this item.  Types of items are defined via strings.
        /// </summary>
        string Type { get; }

        /// <summary>
        ///     <para>Returns the container - the thing that this object is in.</para>
        ///     <para>
        ///         This is useful for determining the parent of some item without needing to do complicated bookkeeping -
        ///         simply query for the container of the item.
        ///     </para>
        /// </summary>
        ISketchItemContainer Container { get; }

        /// <summary>
        ///     Creates a copy of this item, setting the new container to the specified new page.
        /// </summary>
        ISketchItem CopyToContainer(ISketchItemContainer newPage);

        /// <summary>
        ///     Fetches the text property of this Item.  Text is what is represented on the label for things.
        /// </summary>
        string Text { get; set; }

        /// <summary>
        ///     Width of the item in WPF pixel points; PreferredWidth is what the item wants to be by default.
        /// </summary>
        double Width { get; set; }
        /// <summary>
        ///     Height of the item in WPF pixel points; PreferredHeight is what the item wants to be by default.
        /// </summary>
        double Height { get; set; }

        /// <summary>
        /// Default read/write for the locked state.  UISketch-proper will not move items that are locked; if behaviors
        /// use this properly, they should not firmly move locked controls either.
        /// </summary>
        bool Locked { get; set; }

        /// <summary>
        /// Extended properties are a set of properties that are attached to an object, but are not exposed directly
        /// to the item being controlled.
        /// </summary>
        ISketchItemExtendedProperties ExtendedProperties { get; }

        /// <summary>
        ///     Width the item wants to be by default.
        /// </summary>
        double PreferredWidth { get; }

        /// <summary>
        ///     Height the item wants to be by default.
        /// </summary>
        double PreferredHeight { get; }
    }


    /// <summary>
    /// ISketchItem extends this interface too, so an item can hold items of its own, and Container
    /// on a child can be either a page or another item.
    /// </summary>
    public interface ISketchItemContainer : IChangeable, IChangePropagator
    {
        /// <summary>
        ///     Returns a list of all the items in the container.
        /// </summary>
        System.Collections.Generic.IEnumerable<ISketchItem> Items { get; }

        /// <summary>
        ///     Adds an ISketchItem of the given type at the given location; 
        /// </summary>
        ISketchItem AddItem(string itemType, Point position);

        /// <summary>
        ///     Returns the position of the given item in the container.
        /// </summary>
        Point PositionOfItem(ISketchItem item);

        /// <summary>
        ///     Sets the position of the given item in the container.
        /// </summary>
        void SetPositionOfItem(ISketchItem item, Point position);

        /// <summary>
        /// Removes the item from the container.
        /// </summary>
        void RemoveItem(ISketchItem item);

        /// <summary>
        /// Attempts to move the item from one page to another.
        /// </summary>
        /// <param name="item">Item to move</param>
        /// <param name="undoing">
        ///     True, if the item is being moved as a result of an undo operation.
        ///     False otherwise.
        /// </param>
        void MoveItem(ISketchItem item, bool undoing);

        /// <summary>
        ///     Returns the render order of the given Item.  Render order puts things on top and below other elements in the page.
        /// </summary>
        int OrderForItem(ISketchItem item);

        /// <summary>
        ///     Sets the render order of a given item.
        /// </summary>
        void SetOrderForItem(ISketchItem item, int newOrder);
    }

    /// <summary>
    /// Each extended property group below inherits ICloneable of its own type, so CopyToContainer
    /// can give a copied item its own groups rather than sharing them with the source.
    /// </summary>
    public interface ISketchItemTextStyle : IChangeable, INotifyPropertyChanged, ICloneable<ISketchItemTextStyle>
    {
        /// <summary>
        /// This uses the WPF HorizontalAlignment enum, so its values follow WPF layout, Stretch
        /// included.
        /// </summary>
        HorizontalAlignment HorizontalAlignment { get; set; }
    }

    /// <summary>
    /// All three flags are plain booleans with no stated link between them; nothing here stops
    /// Selected or Open from being set while Enabled is false.
    /// </summary>
    public interface ISketchItemState : IChangeable, INotifyPropertyChanged, ICloneable<ISketchItemState>
    {
        bool Enabled { get; set; }
        bool Selected { get; set; }
        bool Open { get; set; }
    }

    /// <summary>
    /// The four channels are doubles, not bytes. The valid range is set by the implementing class,
    /// not by this interface.
    /// </summary>
    public interface ISketchItemColor : IChangeable, INotifyPropertyChanged, ICloneable<ISketchItemColor>
    {
        double Alpha { get; set; }
        double Red { get; set; }
        double Green { get; set; }
        double Blue { get; set; }
    }

    /// <summary>
    /// This holds a WPF BitmapSource, which has thread affinity unless it is frozen.
    /// </summary>
    public interface ISketchItemImageProperties : IChangeable, INotifyPropertyChanged, ICloneable<ISketchItemImageProperties> 
    {
        System.Windows.Media.Imaging.BitmapSource ImageSource { get; set; }
    }

    /// <summary>
    /// The link target is an int, not a page reference.
    /// </summary>
    public interface ISketchItemLink : IChangeable, INotifyPropertyChanged, ICloneable<ISketchItemLink> 
    {
        int LinkedPage { get; set; }
    }

    /// <summary>
    /// The setter can swap in a whole new collection, so anyone observing changes must subscribe
    /// again after a set, not only to CollectionChanged.
    /// </summary>
    public interface ISketchItemExtraText : IChangeable, INotifyPropertyChanged, ICloneable<ISketchItemExtraText>
    {
        System.Collections.ObjectModel.ObservableCollection<string> ExtraText { get; set; }
        /// <summary>
        /// This is an int paired with the ExtraText list. Its meaning when the list is empty is
        /// left to implementations.
        /// </summary>
        int SelectedItem { get; set; }
    }
    /// <summary>
    /// Every group is settable, so a whole group can be replaced at once, not only edited.
    /// </summary>
    public interface ISketchItemExtendedProperties : IChangeable, INotifyPropertyChanged, ICloneable<ISketchItemExtendedProperties>
    {
        ISketchItemState State { get; set; }
        ISketchItemImageProperties ImageProperties { get; set; }
        ISketchItemColor Foreground { get; set; }
        ISketchItemColor Background { get; set; }
        ISketchItemLink Link { get; set; }
        ISketchItemTextStyle TextStyle { get; set; }
        ISketchItemExtraText ExtraText { get; set; }
    }
}
