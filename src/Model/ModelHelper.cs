using System.Collections.Generic;
using System.Windows;
using UISketch.Model;

namespace UISketch.Model {
	/// <summary>
	/// Provides various methods for working with data from the model
	/// </summary>
	internal static class ModelHelper {
		/// <summary>
		/// Transform a point from one item to another
		/// </summary>
		/// <param name="target">The target item</param>
		/// <param name="oldPoint">The point to transform</param>
		/// <param name="source">The source item</param>
		/// <returns>The point after transform</returns>
		public static Point ConvertPoint(this ISketchItem target, Point oldPoint, ISketchItem source) {
			// The position of the source and of each of its ancestors is added, and that of the
			// target and each of its ancestors removed; with the source at (2,2) in a window at
			// (10,10) and the target at (5,5) on the page, (1,1) becomes (8,8).
			Point result = oldPoint;

			ISketchItem current = source;
			while (current != null) {
				// Increment for each parent up from the source object
				result.X += current.Position().X;
				result.Y += current.Position().Y;
				current = current.Container as ISketchItem;
			}

			Stack<ISketchItem> s = new Stack<ISketchItem>();
			current = target;
			while (current != null) {
				s.Push(current);
				current = current.Container as ISketchItem;
			}

			while (s.Count > 0) {
				current = s.Pop();
				// Decrement for each parent down from the target object
				result.X -= current.Position().X;
				result.Y -= current.Position().Y;
			}

			return result;
		}

		/// <summary>
		/// Get the location of an item from its container
		/// </summary>
		/// <param name="item">The item in question</param>
		/// <returns>The point where the item resides</returns>
		public static Point Position(this ISketchItem item) {
			// An item with no container is treated as sitting at the origin.
			if (item.Container == null) return new Point(0, 0);
			return item.Container.PositionOfItem(item);
		}

		/// <summary>
		/// Set the position of an item in its container
		/// </summary>
		/// <param name="item">The item to move</param>
		/// <param name="newPos">The point where to move the item</param>
		public static void SetPosition(this ISketchItem item, Point newPos) {
			// Setting the position of an item with no container is silently ignored.
			if (item.Container == null) return;
			item.Container.SetPositionOfItem(item, newPos);
		}
	}
}
