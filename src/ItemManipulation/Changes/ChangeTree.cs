/*
 * Lays out an IChangeTree as a top-down tree of ChangeNode controls joined by Line shapes, and
 * raises ChangeClick when a node is pressed. Setting Tree or Status, or either source raising its
 * change event, only sets m_NeedsPopulate and invalidates layout. The next MeasureOverride or
 * ArrangeOverride then rebuilds all children through Populate. Only milestone changes get a node,
 * and runs of single-child changes are folded into their nearest milestone ancestor. Layout runs
 * in two passes: MeasureChildren computes each subtree's width bottom-up into a Guid-keyed
 * dictionary, then ArrangeChildren places each row left to right inside those widths.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using UISketch.Changes.Interface;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Input;

namespace UISketch.ItemManipulation.Changes
  {
  public class ChangeTree : Panel
    {
    public static readonly DependencyProperty TreeProperty =
      DependencyProperty.Register("Tree", typeof(IChangeTree), typeof(ChangeTree), new PropertyMetadata(null, OnTreeChanged));
    public static readonly DependencyProperty StatusProperty =
      DependencyProperty.Register("Status", typeof(IChangeStatus), typeof(ChangeTree), new PropertyMetadata(null, OnStatusChanged));
    public static readonly RoutedEvent ChangeClickEvent =
      EventManager.RegisterRoutedEvent("ChangeClick", RoutingStrategy.Bubble, typeof(ChangeClickEventHandler), typeof(ChangeTree));
    
    /// <summary>
    /// Starts true so the first layout pass builds the nodes.
    /// </summary>
    private bool m_NeedsPopulate = true;
    /// <summary>
    /// Maps each visible change's Guid to its node, which lets MeasureChildren find a node's size
    /// from a Guid.
    /// </summary>
    private readonly Dictionary<Guid, ChangeNode> m_Nodes = new Dictionary<Guid, ChangeNode>();
    /// <summary>
    /// Keyed by the child's Guid. Only non-root nodes have an entry, and ArrangeChildren indexes it
    /// directly for every node with a ParentNode.
    /// </summary>
    private readonly Dictionary<Guid, Line> m_NodeLines = new Dictionary<Guid, Line>();
    /// <summary>
    /// Maps a parent's Guid to its visible children in insertion order. Root nodes are listed under
    /// Guid.Empty.
    /// </summary>
    private readonly Dictionary<Guid, List<ChangeNode>> m_NodeChildren = new Dictionary<Guid, List<ChangeNode>>();
    private static readonly SolidColorBrush s_LineBrush =
      new SolidColorBrush(Color.FromRgb(0x88, 0x88, 0x88));

    public IChangeTree Tree
      {
      get { return GetValue(TreeProperty) as IChangeTree; }
      set { SetValue(TreeProperty, value); }
      }

    public IChangeStatus Status
      {
      get { return GetValue(StatusProperty) as IChangeStatus; }
      set { SetValue(StatusProperty, value); }
      }

    /// <summary>
    /// Moves the TreeChanged subscription from the old tree to the new one and flags a rebuild. The
    /// rebuild itself waits for the next layout pass.
    /// </summary>
    private static void OnTreeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
      ChangeTree tree = d as ChangeTree;
      IChangeTree oldTree = e.OldValue as IChangeTree;
      IChangeTree newTree = e.NewValue as IChangeTree;
      if (tree != null)
        {
        if (oldTree != null)
          oldTree.TreeChanged -= tree.TargetTreeChanged;
        tree.m_NeedsPopulate = true;
        tree.InvalidateArrange();
        tree.InvalidateMeasure();
        if (newTree != null)
          newTree.TreeChanged += tree.TargetTreeChanged;
        }
      }

    /// <summary>
    /// Status changes share the tree's handler, because a status change can alter which changes are
    /// milestones and what each node shows.
    /// </summary>
    private static void OnStatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
      ChangeTree tree = d as ChangeTree;
      IChangeStatus oldStatus = e.OldValue as IChangeStatus;
      IChangeStatus newStatus = e.NewValue as IChangeStatus;
      if (tree != null)
        {
        if (oldStatus != null)
          oldStatus.StatusChanged -= tree.TargetTreeChanged;
        tree.m_NeedsPopulate = true;
        tree.InvalidateArrange();
        tree.InvalidateMeasure();
        if (newStatus != null)
          newStatus.StatusChanged += tree.TargetTreeChanged;
        }
      }

    private void TargetTreeChanged(object sender, EventArgs e)
      {
      m_NeedsPopulate = true;
      InvalidateArrange();
      InvalidateMeasure();
      }

    /// <summary>
    /// Clears all bookkeeping and visual children first, so no node from a previous tree survives.
    /// Roots are the changes that follow Guid.Empty.
    /// </summary>
    private void Populate(IChangeTree newTree)
      {
      m_NeedsPopulate = false;
      m_NodeChildren.Clear();
      m_NodeLines.Clear();
      m_Nodes.Clear();

      Children.Clear();
      if (newTree == null)
        return;

      foreach (Guid child in newTree.FollowingChanges(Guid.Empty))
        Populate(newTree, child, null);
      }

    /// <summary>
    /// Walks the change tree depth-first. A non-milestone change gets no node, and its children
    /// attach to the nearest milestone ancestor passed in as parent. For example, in a chain A→B→C
    /// where B has one child and the same status as A, the panel draws A joined straight to C.
    /// </summary>
    private void Populate(IChangeTree tree, Guid node, ChangeNode parent)
      {
      // Create node
      ChangeNode changeNode = parent;
      if (NodeIsMilestone(tree, node))
        {
        changeNode = new ChangeNode();
        changeNode.ChangeGuid = node;
        changeNode.ParentNode = parent;
        changeNode.ClipToBounds = false;

        if (Status != null)
          changeNode.ChangeStatus = Status.StatusForChange(node);

        Children.Add(changeNode);

        Line line;
        // Roots have no parent node, so they get no connecting line.
        if (parent != null)
          {
          line = m_NodeLines[node] = CreateNewLine();
          Children.Add(line);
          }

        m_Nodes[node] = changeNode;

        // Add node to known children for the parent
        Guid parentChange = (parent == null ? Guid.Empty : parent.ChangeGuid);
        List<ChangeNode> parentChildren;
        if (!m_NodeChildren.TryGetValue(parentChange, out parentChildren))
          m_NodeChildren[parentChange] = parentChildren = new List<ChangeNode>();

        parentChildren.Add(changeNode);
        }

      // Populate children
      foreach (Guid child in tree.FollowingChanges(node))
        Populate(tree, child, changeNode);

      InvalidateMeasure();
      }

    private static Line CreateNewLine()
      {
      return new Line { Stroke = s_LineBrush, StrokeThickness = 0.75 };
      }

    /// <summary>
    /// Roots, leaves and branches (two or more following changes) are always milestones. A
    /// single-child change is a milestone only when its status still differs from its parent's
    /// after the adjustments below.
    /// </summary>
    private bool NodeIsMilestone(IChangeTree tree, Guid node)
      {
      // Treat root as a milestone
      if (tree.ParentChange(node) == Guid.Empty)
        return true;

      // Count the following children. If we have more than 1, we're a milestone.
      int followingCount = 0;
      foreach (Guid following in tree.FollowingChanges(node))
        {
        followingCount++;
        // Counting stops at two, because only "more than one" matters.
        if (followingCount >= 2)
          return true;
        }

      IChangeStatus status = Status;

      // Leaf nodes are milestones
      if (followingCount == 0)
        return true;

      // Compare status with the parent.
      if (status != null)
        {
        Guid parent = tree.ParentChange(node);
        if (parent != Guid.Empty)
          {
          ChangeStatus parentStatus = status.StatusForChange(parent);
          ChangeStatus nodeStatus = status.StatusForChange(node);
          // Some transitions do not count as a difference. An Undone child of the MostRecent
          // change, and an Inactive child of an Active or MostRecent change, both take the
          // parent's status. For example, an Active parent with an Inactive single-child node is
          // not a milestone.
          if (parentStatus == ChangeStatus.MostRecent && nodeStatus == ChangeStatus.Undone)
            nodeStatus = parentStatus;
          if (parentStatus == ChangeStatus.Active || parentStatus == ChangeStatus.MostRecent)
            if (nodeStatus == ChangeStatus.Inactive)
              nodeStatus = parentStatus;
          if (parentStatus != nodeStatus)
            return true;
          }
        }

      return false;
      }

    /// <summary>
    /// Rebuilds the nodes immediately from the current Tree, and also clears m_NeedsPopulate.
    /// </summary>
    public void Refresh()
      {
      Populate(Tree);
      }

    /// <summary>
    /// A fixed 12×12 gap is added to each node's width and to each row's height.
    /// </summary>
    private Size NodeMargin
      {
      get { return new Size(12, 12); }
      }

    /// <summary>
    /// Recursively stores in positions the floored width the subtree under parent needs, and
    /// returns the subtree's height. Width is the larger of the node's own width plus margin and
    /// the sum of its child subtree widths. Height is the node's height plus margin plus the
    /// tallest child subtree. Example: a node 40 wide (52 with margin) with child subtrees 52 and
    /// 30 wide gets width 82.
    /// </summary>
    private double MeasureChildren(Guid parent, Dictionary<Guid, double> positions)
      {
      List<ChangeNode> kids;
      double returnValue = 0;
      double requiredWidth = 0;
      if (m_NodeChildren.TryGetValue(parent, out kids))
        {
        foreach (ChangeNode kid in kids)
          {
          double kidWidth = MeasureChildren(kid.ChangeGuid, positions);
          if (kidWidth > returnValue)
            returnValue = kidWidth;
          double childrenWidth;
          if (positions.TryGetValue(kid.ChangeGuid, out childrenWidth))
            requiredWidth += childrenWidth;
          }
        }

      // Add in the size of the node
      double nodeWidth = NodeMargin.Width;
      // Guid.Empty has no node, so the root level keeps the 12 default and takes its width from
      // the sum of root subtrees.
      if (m_Nodes.ContainsKey(parent))
        {
        ChangeNode node = m_Nodes[parent];
        if (!node.IsMeasureValid)
          node.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        nodeWidth = node.DesiredSize.Width + NodeMargin.Width;
        returnValue += (node.DesiredSize.Height + NodeMargin.Height);
        }

      if (nodeWidth > requiredWidth)
        requiredWidth = nodeWidth;

      positions[parent] = Math.Floor(requiredWidth);
      return returnValue;
      }

    /// <summary>
    /// Places the children of node side by side from xOffset, each centred within its subtree width
    /// from childWidth. It then recurses one row lower for each child's own children. Example: a
    /// subtree width of 82 and a node width of 40 put the node at xOffset + 21.
    /// </summary>
    private void ArrangeChildren(Guid node, Dictionary<Guid, double> childWidth, double xOffset, double ypos, int depth)
      {
      // Loop through the kids and construct their positions
      double maxHeight = 0;
      double xPosition = xOffset;
      if (!m_NodeChildren.ContainsKey(node))
        return;

      foreach (ChangeNode child in m_NodeChildren[node])
        {
        // This indexer expects MeasureChildren to have filled childWidth for every visible node
        // during the same pass.
        double childrenWidth = childWidth[child.ChangeGuid];

        if (!child.IsMeasureValid)
          child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        Size nodeSize = child.DesiredSize;
        Point nodeOrigin = new Point(xPosition + Math.Floor((childrenWidth - nodeSize.Width) / 2), ypos);

        // Nodes get a higher Z-index the shallower they are, while lines get the depth itself, so
        // nodes draw above connecting lines.
        Panel.SetZIndex(child, int.MaxValue - depth);
        child.InvalidateMeasure();
        child.Arrange(new Rect(nodeOrigin, nodeSize));

        // Layout line
        if (child.ParentNode != null)
          {
          Line line = m_NodeLines[child.ChangeGuid];
          Panel.SetZIndex(line, depth);
          // The parent was arranged earlier at a shallower row, so both centres are available for
          // the line.
          PositionLine(line, child);
          }

        xPosition = Math.Floor(xPosition + childrenWidth);

        if (nodeSize.Height > maxHeight)
          maxHeight = nodeSize.Height;
        }

      // Apply the kids
      double childYPosition = Math.Floor(ypos + maxHeight + NodeMargin.Height);
      xPosition = xOffset;
      foreach (ChangeNode child in m_NodeChildren[node])
        {
        double childrenWidth = childWidth[child.ChangeGuid];
        ArrangeChildren(child.ChangeGuid, childWidth, xPosition, childYPosition, depth + 1);
        xPosition = Math.Floor(xPosition + childrenWidth);
        }
      }

    /// <summary>
    /// Draws the connector between the centres of child and parent in panel coordinates. The line
    /// is arranged in the bounding box of the two centres, and its endpoints sit on opposite
    /// corners of that box. Example: child centre (100,60) and parent centre (50,10) give a 50×50
    /// box at (50,10) with X1=50, Y1=50, X2=0, Y2=0.
    /// </summary>
    private void PositionLine(Line line, ChangeNode child)
      {
      Point childPos = child.TranslatePoint(new Point(child.ActualWidth / 2, child.ActualHeight / 2), this);
      Point parentPos = child.ParentNode.TranslatePoint(new Point(child.ParentNode.ActualWidth / 2, child.ParentNode.ActualHeight / 2), this);

      Point nodePos = new Point(Math.Floor(Math.Min(childPos.X, parentPos.X)), Math.Floor(Math.Min(childPos.Y, parentPos.Y)));
      Size nodeSize = new Size(Math.Floor(Math.Abs(parentPos.X - childPos.X)), Math.Floor(Math.Abs(parentPos.Y - childPos.Y)));

      // The arranged box is one unit wider than the span, so a vertical connector still has width.
      // The width is restored before the endpoints are set.
      nodeSize.Width += 1;
      line.Arrange(new Rect(nodePos, nodeSize));
      nodeSize.Width -= 1;

      line.X1 = childPos.X < parentPos.X ? 0 : nodeSize.Width;
      line.Y1 = childPos.Y < parentPos.Y ? 0 : nodeSize.Height;
      line.X2 = childPos.X < parentPos.X ? nodeSize.Width : 0;
      line.Y2 = childPos.Y < parentPos.Y ? nodeSize.Height : 0;
      }

    /// <summary>
    /// Widths are recomputed from scratch on every arrange, and the roots are laid out from the
    /// panel's top-left corner.
    /// </summary>
    protected override Size ArrangeOverride(Size finalSize)
      {
      if (m_NeedsPopulate)
        Refresh();

      Dictionary<Guid, double> childWidth = new Dictionary<Guid, double>();
      MeasureChildren(Guid.Empty, childWidth);
      ArrangeChildren(Guid.Empty, childWidth, 0, 0, 0);

      return finalSize;
      }

    /// <summary>
    /// The desired size is the root-level width and the total height from MeasureChildren. An empty
    /// tree (height 0) falls back to availableSize, with infinite dimensions replaced by 100.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize)
      {
      if (m_NeedsPopulate)
        Refresh();

      if (double.IsInfinity(availableSize.Width))
        availableSize.Width = 100;
      if (double.IsInfinity(availableSize.Height))
        availableSize.Height = 100;

      Dictionary<Guid, double> positions = new Dictionary<Guid, double>();
      double y = MeasureChildren(Guid.Empty, positions);

      if (y > 0 && positions.ContainsKey(Guid.Empty))
        return new Size(positions[Guid.Empty], y);

      return availableSize;
      }

    public event ChangeClickEventHandler ChangeClick
      {
      add { AddHandler(ChangeClickEvent, value); }
      remove { RemoveHandler(ChangeClickEvent, value); }
      }

    /// <summary>
    /// Walks logical parents from the event source up to this panel to find the enclosing
    /// ChangeNode. If one is found, the press is marked handled and ChangeClick bubbles with the
    /// click count and that node's Guid. Presses outside any node pass through.
    /// </summary>
    protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
      {
      ChangeNode node = null;

      for (FrameworkElement element = e.Source as FrameworkElement; element != null && element != this; element = element.Parent as FrameworkElement)
        {
        node = element as ChangeNode;
        if (node != null)
          break;
        }

      if (node != null)
        {
        e.Handled = true;
        RaiseEvent(new ChangeClickEventArgs(ChangeClickEvent, e.ClickCount, node.ChangeGuid));
        }
      }
    }
  }
