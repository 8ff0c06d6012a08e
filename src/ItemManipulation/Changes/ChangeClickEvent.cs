using UISketch.Changes.Interface;
using System.Windows;
using UISketch.Util;

namespace UISketch.ItemManipulation.Changes
{
    /// <summary>
    /// Represents an event that fires when a "change" has been clicked/dragged
    /// in a representation.
    /// </summary>
    /// <param name="sender">The object raising the event.</param>
    /// <param name="e">Details of the click.</param>
    public delegate void ChangeClickEventHandler(object sender, ChangeClickEventArgs e);
}
