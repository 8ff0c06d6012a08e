/*
 * A templated WPF control that stands for one change in a change tree. It holds the change's Guid,
 * its status and the node it hangs under, all as dependency properties so templates and bindings
 * can use them. The panel that lays nodes out reads ParentNode to draw connecting lines, and
 * assigning a new parent invalidates the node's arrange.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using UISketch.Changes.Interface;

namespace UISketch.ItemManipulation.Changes
  {
  public class ChangeNode : Control
    {
    public static readonly DependencyProperty ParentNodeProperty =
      DependencyProperty.Register("ParentNode", typeof(ChangeNode), typeof(ChangeNode),
        new PropertyMetadata(null, OnParentChanged));
    public static readonly DependencyProperty ChangeGuidProperty =
      DependencyProperty.Register("ChangeGuid", typeof (Guid), typeof (ChangeNode),
        new PropertyMetadata(Guid.Empty));
    public static readonly DependencyProperty ChangeStatusProperty =
      DependencyProperty.Register("ChangeStatus", typeof (ChangeStatus), typeof (ChangeNode),
        new PropertyMetadata(ChangeStatus.Inactive));

    static ChangeNode()
      {
      // Points the default style key at this type, so the control's look comes from a theme style
      // keyed by ChangeNode.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(ChangeNode),
        new FrameworkPropertyMetadata(typeof(ChangeNode)));
      }

    public ChangeNode ParentNode
      {
      get { return GetValue(ParentNodeProperty) as ChangeNode; }
      set { SetValue(ParentNodeProperty, value); }
      }

    public Guid ChangeGuid
      {
      get
        {
        // The as-cast with ?? falls back to Guid.Empty if the stored value is not a Guid.
        return GetValue(ChangeGuidProperty) as Guid? ?? Guid.Empty;
        }

      set { SetValue(ChangeGuidProperty, value); }
      }

    public ChangeStatus ChangeStatus
      {
      get
        {
        return GetValue(ChangeStatusProperty) as ChangeStatus? ?? ChangeStatus.Inactive;
        }

      set { SetValue(ChangeStatusProperty, value); }
      }

    private static void OnParentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
      ChangeNode node = d as ChangeNode;
      if (node == null)
        return;
      node.InvalidateArrange();
      }
    }
  }
