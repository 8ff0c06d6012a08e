/*
 * Palette of item templates that the user drags out as copies. A left-button press walks up the
 * visual tree from the clicked element to find the nearest IItemRepresentation. The next mouse
 * move with the button still held asks Factory for a second representation, places it on an
 * overlay canvas beside the pointer, and runs a blocking copy drag-and-drop carrying the pressed
 * item. A finally block then removes that overlay copy and resets the drag flags. PaletteItem
 * implements ISketchItem with fixed, mostly empty values, and CopyToContainer turns one into a
 * real item of the same type and text.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using UISketch.Model;
using UISketch.Model.Basic;
using UISketch.Changes.Interface;
using System.ComponentModel;
using UISketch.Items;

namespace UISketch.ItemManipulation
{
    /// <summary>
    /// Interaction logic for ItemPalette.xaml
    /// </summary>
    public partial class ItemPalette : UserControl
    {
        #region Static Properties

        /// <summary>
        /// The default SketchItemFactory is created once, in the metadata, so every ItemPalette
        /// that leaves Factory unset shares that one instance.
        /// </summary>
        public static readonly DependencyProperty FactoryProperty = DependencyProperty.Register("Factory", 
            typeof(IItemUiFactory), typeof(ItemPalette), 
            new PropertyMetadata(new SketchItemFactory()));
        #endregion

        #region Variables
        /// <summary>
        /// Overlay copy shown during a drag; it is non-null only from drag setup until the finally
        /// block clears it.
        /// </summary>
        private IItemRepresentation m_DragRepresentation;
        // m_WillDrag is set on left-button-down over an item, and starts the drag operation
        // on the next mouse move; it is cleared again if the button has been released by then.
        private bool m_WillDrag;
        /// <summary>
        /// Item found under the pointer at the last left-button press, or null if the press hit no
        /// item; it becomes the drag payload.
        /// </summary>
        private IItemRepresentation m_DragItem;
        private Point m_DragStart;
        /// <summary>
        /// True while DoDragDrop is running; MouseDidMove returns early on it so mouse moves during
        /// the drag cannot start a second one.
        /// </summary>
        private bool m_Dragging;

        #endregion

        public ItemPalette()
        {
            InitializeComponent();
        }

        public IItemUiFactory Factory
        {
            get { return GetValue(FactoryProperty) as IItemUiFactory; }
            set { SetValue(FactoryProperty, value); }
        }

        #region Event Handlers
        /// <summary>
        /// Stops at the first element, starting with the hit one, that implements
        /// IItemRepresentation. Reaching the palette ends the walk before the palette itself is
        /// tested, and a parent that is not a FrameworkElement also ends it. Only a hit marks the
        /// event handled and arms the drag.
        /// </summary>
        private void LeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_DragItem = null;
            FrameworkElement v = e.OriginalSource as FrameworkElement;
            while (v != null && m_DragItem == null)
            {
                m_DragItem = v as IItemRepresentation;
                v = VisualTreeHelper.GetParent(v) as FrameworkElement;
                if (v == this)
                {
                    v = null;
                }
            }
            if (m_DragItem != null)
            {
                e.Handled = true;
                m_WillDrag = true;
                m_DragStart = e.GetPosition(m_DragItem.Representation);
            }
        }

        /// <summary>
        /// Starts the drag on the first move after an armed press. DoDragDrop blocks until a drop
        /// or a cancel, so the finally block runs only once the drag has ended, whether it
        /// completed, was cancelled or threw.
        /// </summary>
        private void MouseDidMove(object sender, MouseEventArgs e)
        {
            if (m_Dragging)
            {
                return;
            }
            // The button was released since the press, so the pending drag is dropped and a plain
            // move does not start one.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                m_WillDrag = false;
            }
            if (m_WillDrag)
            {
                Point p = e.GetPosition(m_DragItem.Representation);
                // Factory builds a fresh representation of the same model item for the overlay;
                // the cast throws InvalidCastException if the returned panel is not an
                // IItemRepresentation.
                m_DragRepresentation = (IItemRepresentation)Factory.PanelForItem(m_DragItem.RepresentedItem);
                m_DragRepCanvas.Children.Add(m_DragRepresentation.Representation);
                // While the drag runs, each PreviewDragOver that the overlay copy receives moves
                // it to the pointer position.
                m_DragRepresentation.Representation.PreviewDragOver += DragRepMouseMove;
                PositionDragRepresentation(Mouse.GetPosition(m_DragRepCanvas));
                // Set before DoDragDrop so that mouse moves raised during the drag return early.
                m_Dragging = true;
                m_DragRepresentation.Representation.CaptureMouse();
                try
                {
                    e.Handled = true;
                    // The payload is the palette's own representation, m_DragItem, not the overlay
                    // copy, and targets are offered only the copy effect.
                    DragDrop.DoDragDrop(m_DragRepresentation.Representation, new DataObject(m_DragItem), 
                        DragDropEffects.Copy);
                }
                finally
                {
                    // Reverses the setup in this order: the handler is unhooked, the overlay copy
                    // is removed and the flags are cleared, returning the palette to its idle
                    // state.
                    m_DragRepresentation.Representation.PreviewDragOver -= DragRepMouseMove;
                    m_DragRepCanvas.Children.Remove(m_DragRepresentation.Representation);
                    m_DragRepresentation = null;
                    m_Dragging = false;
                    m_WillDrag = false;
                    m_DragItem.Representation.ReleaseMouseCapture();
                }
            }
        }

        private void PositionDragRepresentation(Point pos)
        {
            // Offsets the overlay copy 8 units right and 8 units down from the point. For example,
            // a pointer at (100, 40) on the canvas puts its top-left corner at (108, 48), beside
            // the pointer rather than under it.
            Canvas.SetLeft(m_DragRepresentation.Representation, pos.X + 8.0);
            Canvas.SetTop(m_DragRepresentation.Representation, pos.Y + 8.0);
        }

        private void DragRepMouseMove(object sender, DragEventArgs e)
        {
            // The position is taken relative to the overlay canvas, the same space that
            // Canvas.SetLeft and SetTop use.
            PositionDragRepresentation(e.GetPosition(m_DragRepCanvas));
        }

        #endregion

        #region Nested Classes
        /// <summary>
        /// ISketchItem for palette entries. It has no position, container or extended properties,
        /// reports a preferred size of zero and Identifier -1, and keeps only Type, Text, Width and
        /// Height.
        /// </summary>
        public class PaletteItem : ISketchItem
        {
            #region ISketchItem Members

            public bool Locked
            {
                get
                {
                    return false;
                }
                set
                {
                }
            }

            /// <summary>
            /// The setter discards the value, so the getter returns Guid.Empty for every palette
            /// item.
            /// </summary>
            public Guid ChangeIdentifier
            {
                get
                {
                    return Guid.Empty;
                }
                set
                {
                }
            }

            public IEnumerable<IChangeable> OwnedTargets
            {
                get { yield break; }
            }

            public double PreferredWidth
            {
                get { return 0.0; }
            }

            public double PreferredHeight
            {
                get { return 0.0; }
            }

            public void RefreshIdentification()
            {
                throw new NotImplementedException();
            }

            #endregion

            #region IChangeable Members


            public bool Owns(IChangeable target)
            {
                throw new NotImplementedException();
            }

            #endregion

            #region ISketchItemContainer Members
            
            public IChange BeginChange()
            {
                throw new NotImplementedException();
            }

            public IChange GetRestoreState()
            {
                throw new NotImplementedException();
            }

            public void EndChange(IChange change)
            {
                throw new NotImplementedException();
            }

            public IChangeable FindTarget(Guid changeIdentifier)
            {
                throw new NotImplementedException();
            }

            #region ISketchItemContainer Members

            public int Identifier
            {
                get { return -1; }
            }

            public int OrderForItem(ISketchItem item)
            {
                return 0;
            }

            public ISketchItem AddItem(string itemType, Point position)
            {
                throw new NotImplementedException();
            }

            public Point PositionOfItem(ISketchItem item)
            {
                throw new NotImplementedException();
            }

            public void SetPositionOfItem(ISketchItem item, Point position)
            {
                throw new NotImplementedException();
            }

            public void SetOrderForItem(ISketchItem item, int newOrder)
            {
            }

            public void MoveItem(ISketchItem item, bool undoing)
            {
            }

            /// <summary>
            /// Creates an item of this Type at (0, 0) in newPage through AddItem, then copies Text.
            /// With no text set, the copied text is the Type name, through the Text getter; Width
            /// and Height are not copied.
            /// </summary>
            public ISketchItem CopyToContainer(ISketchItemContainer newPage)
            {
                ISketchItem result = newPage.AddItem(this.Type, new Point(0.0, 0.0));
                result.Text = this.Text;
                return result;
            }

            #endregion

            #region ISketchItemContainer Members


            public ISketchItemContainer Container
            {
                get { return null; }
            }

            #region ISketchItem Members

            public string Type { get; set; }

            private string m_Text;
            /// <summary>
            /// Falls back to Type when no text is set. For example, Type "Button" with Text null or
            /// "" reads back "Button", so assigning an empty string also shows the type name.
            /// </summary>
            public string Text
            {
                get 
                {
                    if (string.IsNullOrEmpty(m_Text))
                    {
                        return Type;
                    }
                    return m_Text;
                }
                set
                {
                    m_Text = value;
                }
            }

            /// <summary>
            /// The position setters ignore their values, so XPos and YPos read 0 whatever is
            /// assigned.
            /// </summary>
            public double XPos
            {
                get { return 0.0; }
                set { }
            }

            public double YPos
            {
                get { return 0.0; }
                set { }
            }

            public double Width { get; set; }

            public double Height { get; set; }

            public void PropagateChange(IChange change, IChangeable source)
            {
                throw new NotImplementedException();
            }

            public IEnumerable<ISketchItem> Items
            {
                get { yield break; }
            }

            public IEnumerable<ISnapLine> SnapLines
            {
                get { yield break; }
            }



            public void RemoveItem(ISketchItem item)
            {
            }

            public ISketchItemExtendedProperties ExtendedProperties
            {
                get { return null; }
            }


            #region INotifyPropertyChanged Members

            public event PropertyChangedEventHandler PropertyChanged;

            #endregion
            #endregion
            #endregion
            #endregion
        }
        #endregion
    }
}
