/*
 * A WPF panel that stands for one sketch item: it points its data context and a shared
 * item-properties object at the represented item, and it fills in any missing part of the default
 * extended properties. Until a real item is assigned, it holds a placeholder item with fixed
 * values. Its snap lines are the item's own snap lines, shifted from the item's container
 * coordinates into this panel's Canvas coordinates. Every child is measured and arranged over the
 * whole panel area. Changes to PreferredSize, RepresentedItem and DefaultItemProperties raise
 * PropertyChanged.
 */
namespace UISketch.Items {
  using System.Windows;
  using System.Windows.Controls;
  using System.ComponentModel;
  using UISketch.Model;
  using System.Collections.Generic;
  using UISketch.Model.Basic;
  using UISketch.Changes.Interface;
  using UISketch.Changes;

  public class SketchItemUi : Panel, INotifyPropertyChanged, IItemRepresentation, ISnapLineSource
  {
    private Size m_PreferredSize;

    public SketchItemUi() 
    {
      // When the parent offers unbounded space, MeasureOverride uses this 300 by 200 size in place
      // of the infinite dimension.
      this.PreferredSize = new Size( 300, 200 );
      // With a placeholder here, RepresentedItem is not null before a real item is bound.
      this.RepresentedItem = new FakeItem();
      this.MinWidth = 0;
      this.MinHeight = 0;
      // Null runs through the setter, which turns it into a complete default set, so a new panel
      // starts with full defaults.
      this.DefaultItemProperties = null;
    }

    public Size PreferredSize
    {
        get { return m_PreferredSize; }
        set
        {
            // Size equality compares width and height, so assigning an equal size raises no
            // notification.
            if (Equals(value, m_PreferredSize)) return;
            m_PreferredSize = value;
            OnPropertyChanged ("PreferredSize");
        }
    }

    private ISketchItem m_RepresentedItem;
    public ISketchItem RepresentedItem
    {
      get { return m_RepresentedItem; }
      set
      {
        // The comparison is by reference, so only a different object updates DataContext and the
        // properties object and raises a notification.
        if (ReferenceEquals(value, m_RepresentedItem)) return;
        m_RepresentedItem = value;
        // Bindings in this panel and in its children then resolve against the item.
        DataContext = value;
        // m_Properties comes from a field initializer, which runs before the constructor body, so
        // it already exists when the constructor assigns the placeholder.
        this.m_Properties.Item = value;
        OnPropertyChanged ("RepresentedItem");
      }
    }

    /// <summary>
    /// The panel keeps one properties object for its whole life; setters replace only its Item and
    /// DefaultProperties.
    /// </summary>
    private readonly IItemProperties m_Properties = new Properties();
    public IItemProperties ItemProperties
    {
      get { return m_Properties; }
    }

    public ISketchItemExtendedProperties DefaultItemProperties
    {
      get { return m_Properties.DefaultProperties; }
      set 
      {
        // Null is replaced by a new set: a foreground with Alpha 1 and RGB 0, and a background
        // with Alpha 0 and RGB 1.
        if (value == null)
        {
          value = new ExtendedProperties
                            {
                              State = new ItemState(), 
                              Foreground = new ItemColor() { Alpha = 1, Red = 0, Green = 0, Blue = 0 },
                              Background = new ItemColor() { Alpha = 0, Red = 1, Green = 1, Blue = 1 }
                            };
        }
        // A caller's object is completed in place: each of State, TextStyle, Foreground and
        // Background that is null gets a default, and values already set are kept.
        if(value.State == null)
        {
          value.State = new ItemState();
        }
        // The null branch above sets no TextStyle, so in that case it is filled here.
        if (value.TextStyle == null)
        {
          value.TextStyle = new ItemTextStyle();
        }
        if (value.Foreground == null)
        {
            value.Foreground = new ItemColor() { Alpha = 1, Red = 0, Green = 0, Blue = 0 };
        }
        if (value.Background == null)
        {
            value.Background = new ItemColor() { Alpha = 0, Red = 1, Green = 1, Blue = 1 };
        }
        this.m_Properties.DefaultProperties = value; 
        OnPropertyChanged("DefaultItemProperties");
      }
    }

    #region IItemRepresentation Members

    public ContainedItemRegion ContainerRegion
    {
      get;
      set;
    }

    public TextItemRegion TextItemRegion
    {
      get;
      set;
    }

    /// <summary>
    /// The panel itself is the visual element for the item.
    /// </summary>
    public FrameworkElement Representation
    {
      get { return this; }
    }

    #endregion

    public bool CanMove
    {
      // Only a panel whose direct parent is a Canvas reports it can move, since its position comes
      // from Canvas.Left and Canvas.Top.
      get { return Parent is Canvas; }
    }

    #region ISnapLineSource Members

    public IEnumerable<ISnapLine> SnapLines
    {
      // The getter is an iterator, so positions are read when the sequence is enumerated, not when
      // the property is read.
      get
      {
        Point pos = RepresentedItem.Container.PositionOfItem(RepresentedItem);
        // The offset maps container coordinates to Canvas coordinates: an item at (10, 20) in its
        // container, shown at Left 110 and Top 70, gives an offset of (100, 50).
        Point offset = new Point(Canvas.GetLeft(this) - pos.X, Canvas.GetTop(this) - pos.Y);

        foreach( ISnapLine snapLine in RepresentedItem.SnapLines )
        {
          Point newOrigin = new Point(snapLine.Origin.X + offset.X, snapLine.Origin.Y + offset.Y);
          // A horizontal line moves its position by the y offset and a vertical line by the x
          // offset; edges are copied unchanged, and any other orientation yields nothing.
          switch( snapLine.Orientation )
          {
            case SnapOrientation.Horizontal:
              yield return new HorizontalSnapLine(snapLine.Position + offset.Y, newOrigin, snapLine.Edges);
              break;
            case SnapOrientation.Vertical:
              yield return new VerticalSnapLine(snapLine.Position + offset.X, newOrigin, snapLine.Edges);
              break;
            default:
              break;
          }
        }
      }
    }
    #endregion

    /// <summary>
    /// The placeholder item and container: getters return fixed values (100 by 100 at the origin,
    /// identifier -1, an empty Guid), setters ignore their input, and most change-tracking and
    /// container operations throw NotSupportedException.
    /// </summary>
    protected class FakeItem : ISketchItem, ISketchItemContainer
    {
      public FakeItem()
      { }

      /// <summary>
      /// Text can be set only through this constructor, because the Text setter ignores what it is
      /// given.
      /// </summary>
      public FakeItem( string text )
      { m_Text = text; }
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

      public double PreferredWidth
      {
        get
        {
          return 0;
        }
      }

      public double PreferredHeight
      {
        get
        {
          return 0;
        }
      }

      public int OrderForItem(ISketchItem item)
      {
        return 0;
      }

      public void SetOrderForItem(ISketchItem item, int newOrder)
      {
      }

      public ISketchItemExtendedProperties ExtendedProperties
      {
        get { return null; }
      }

      public void RefreshIdentification()
      {
        throw new System.NotSupportedException();
      }

      public void MoveItem(ISketchItem item, bool undoing)
      {
      }

      public ISketchItemContainer Container
      {
        get { return null; }
      }

      public ISketchItem CopyToContainer(ISketchItemContainer newPage)
      {
        return null;
      }

      public int Identifier
      {
        get { return -1; }
      }

      public string Type
      {
        get { return "Fake Item"; }
      }

      private string m_Text = "Item Text";
      public string Text
      {
        get { return m_Text; }
        set { ; }
      }

      public double XPos
      {
        get { return 0; }
        set { ; }
      }

      public double YPos
      {
        get { return 0; }
        set { ; }
      }

      public double Width
      {
        get { return 100; }
        set { ; }
      }

      public double Height
      {
        get { return 100; }
        set { ; }
      }

      #endregion

      #region ISnapLineSource Members

      public IEnumerable<ISnapLine> SnapLines
      {
        get { yield break; }
      }

      #endregion

      #region IChangeable Members

      public IEnumerable<IChangeable> OwnedTargets
      {
        get { yield break; }
      }

      public IChange GetRestoreState()
      {
        throw new System.NotSupportedException();
      }

      public System.Guid ChangeIdentifier
      {
        get
        {
          return System.Guid.Empty;
        }
        set
        {
        }
      }

      public bool Owns(IChangeable target)
      {
        throw new System.NotSupportedException();
      }

      public IChange BeginChange()
      {
        throw new System.NotSupportedException();
      }

      public void EndChange(IChange change)
      {
        throw new System.NotSupportedException();
      }

      public IChangeable FindTarget(System.Guid changeIdentifier)
      {
        throw new System.NotSupportedException();
      }

      #endregion

      #region INotifyPropertyChanged Members

      private PropertyChangedEventHandler m_PropertyChanged;
      public event PropertyChangedEventHandler PropertyChanged
      {
        add { m_PropertyChanged += value; }
        remove { m_PropertyChanged -= value; }
      }

      #endregion

      #region IChangePropagator Members

      public void PropagateChange(IChange change, IChangeable source)
      {
        throw new System.NotSupportedException();
      }

      #endregion

      #region ISketchItemContainer Members


      public System.Collections.Generic.IEnumerable<ISketchItem> Items
      {
        get { throw new System.NotSupportedException(); }
      }

      public ISketchItem AddItem(string itemType, Point position)
      {
        throw new System.NotSupportedException();
      }

      public Point PositionOfItem(ISketchItem item)
      {
        throw new System.NotSupportedException();
      }

      public void SetPositionOfItem(ISketchItem item, Point position)
      {
        throw new System.NotSupportedException();
      }

      #endregion

      #region ISketchItemContainer Members


      public void RemoveItem(ISketchItem item)
      {
        throw new System.NotSupportedException();
      }

      #endregion
    }

    #region INotifyPropertyChanged Members

    private PropertyChangedEventHandler m_PropertyChanged;
    public event PropertyChangedEventHandler PropertyChanged
    {
      add { m_PropertyChanged += value; }
      remove { m_PropertyChanged -= value; }
    }

    #endregion

    private void OnPropertyChanged(string propName)
    {
      // The delegate is copied to a local before the null check, so a handler removed on another
      // thread between the check and the call cannot cause a null invocation.
      PropertyChangedEventHandler handler = m_PropertyChanged;
      if (handler != null)
        handler(this, new PropertyChangedEventArgs(propName));
    }

    /// <summary>
    /// An infinite dimension is replaced by PreferredSize, and the resulting size is returned as
    /// the desired size, so the panel claims all finite space it is offered: with the default
    /// preferred size, (Infinity, 150) becomes (300, 150).
    /// </summary>
    protected override Size MeasureOverride(Size availableSize)
    {
      if (double.IsInfinity(availableSize.Width))
      {
        availableSize.Width = this.PreferredSize.Width;
      }

      if (double.IsInfinity(availableSize.Height))
      {
        availableSize.Height = this.PreferredSize.Height;
      }
      foreach (UIElement element in this.Children)
      {
        // Invalidating first makes each child measure again even when the available size matches
        // its last measure.
        element.InvalidateMeasure();
        element.Measure(availableSize);
      }
      return availableSize;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
      foreach (UIElement element in this.Children)
      {
        element.InvalidateArrange();
        // Every child is placed at the origin with the full final size, so children overlap rather
        // than sit side by side.
        element.Arrange(new Rect(new Point(0, 0), finalSize));
      }
      return finalSize;
    }

  }
}
