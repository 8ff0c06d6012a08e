/*
 * Keeps a horizontal alignment in step with three buttons. Setting Value checks the matching
 * button and raises ValueChanged, and each button's click handler sets Value in turn. Because of
 * the setter's equality check, clicking the button that is already chosen does not raise the event
 * again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace UISketch.ItemManipulation
{
	public partial class HorizontalAlignmentChooser 
	{
		#region Value DP

		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register(
				"Value", typeof (HorizontalAlignment), typeof (HorizontalAlignmentChooser), new PropertyMetadata(HorizontalAlignment.Left, OnValueChanged));

		public HorizontalAlignment Value
		{
			get
			{
				// If the stored value is not a HorizontalAlignment, Left is returned.
				return GetValue(ValueProperty) as HorizontalAlignment? ?? HorizontalAlignment.Left;
			}
			set
			{
				if (Equals(value, Value)) return;
				SetValue(ValueProperty, value);
			}
		}

		public event EventHandler ValueChanged;
		private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var self = d as HorizontalAlignmentChooser;
			if (self == null) return;
			// Stretch has no case, so the buttons keep their state while ValueChanged still fires.
			switch ((HorizontalAlignment)e.NewValue)
			{
				case HorizontalAlignment.Left:
					self.m_AlignLeft.IsChecked = true;
					break;

				case HorizontalAlignment.Center:
					self.m_AlignCenter.IsChecked = true;
					break;

				case HorizontalAlignment.Right:
					self.m_AlignRight.IsChecked = true;
					break;
			}
			var eh = self.ValueChanged;
			if (eh != null)
				eh.Invoke(self, EventArgs.Empty);
		}

		#endregion

		private void SetLeft(object sender, RoutedEventArgs e)
		{
			Value = HorizontalAlignment.Left;
		}
		private void SetCenter(object sender, RoutedEventArgs e)
		{
			Value = HorizontalAlignment.Center;
		}
		private void SetRight(object sender, RoutedEventArgs e)
		{
			Value = HorizontalAlignment.Right;
		}
	}
}
