/*
 * Routed event data that carries the mouse click count and the Guid of the clicked change node.
 * Both values are set at construction and are read-only.
 */
using System;
using System.Windows;

namespace UISketch.ItemManipulation.Changes
  {
  public class ChangeClickEventArgs : RoutedEventArgs
    {
    private readonly int m_ClickCount;
    private readonly Guid m_ChangeGuid;

    public ChangeClickEventArgs(RoutedEvent routedEvent, int clickCount, Guid changeGuid) : base(routedEvent)
      {
      m_ClickCount = clickCount;
      m_ChangeGuid = changeGuid;
      }

    public int ClickCount
      {
      get { return m_ClickCount; }
      }

    public Guid ChangeGuid
      {
      get { return m_ChangeGuid; }
      }
    }
  }
