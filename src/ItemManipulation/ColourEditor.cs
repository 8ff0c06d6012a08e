/*
 * Keeps a colour and its hue, saturation, value and alpha components in step, with hue held as a
 * fraction of a turn and multiplied by 360 whenever a colour or brush is built. A change to any
 * component rebuilds Color and moves that component's slider, and a change to hue, saturation or
 * value also repaints the other sliders' gradient backgrounds. A Color set from outside is split
 * back into the four components. Two flags shared by all the handlers stop these paths from
 * feeding each other: m_UpdatingHsv marks a component-driven change and m_SplittingColor marks a
 * split in progress.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace UISketch.ItemManipulation
{
	/// <summary>
	/// Colour editor
	/// </summary>
	public partial class ColourEditor
	{
		#region Hue DP

		/// <summary>
		/// Hue is a fraction of a full turn: 0.5 reaches ColorSlider.ColorFromHSV as 180.
		/// </summary>
		private static readonly DependencyProperty HueProperty =
			DependencyProperty.Register(
				"Hue", typeof(double), typeof(ColourEditor), new PropertyMetadata((double)0, OnHueChanged));

		public double Hue
		{
			get { return (double)GetValue(HueProperty); }
			set
			{
				// Skipping an unchanged value keeps a value echoed back from the slider from
				// re-entering the change handler.
				if (value == Hue) return;
				SetValue(HueProperty, value);
			}
		}

		private static void OnHueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var self = d as ColourEditor;
			if (self == null) return;
			// Set before Color is rebuilt, so that OnColorChanged sees a component-driven change
			// and does not split the new colour back into components.
			self.m_UpdatingHsv = true;
			try
			{
				self.OnPropertyChanged("Hue");
				// During a split, Color already holds the incoming colour, so it is kept rather
				// than rebuilt from components that are only partly updated.
				if (!self.m_SplittingColor) self.Color = ColorSlider.ColorFromHSV((float)self.Hue * 360, (float)self.Saturation, (float)self.Value, (float)self.Alpha);
				self.m_HueSlider.Value = (float)self.Hue;
				// The other gradients depend on hue and are repainted; the hue slider's own brush
				// depends only on saturation and value.
				self.m_SaturationSlider.BackgroundBrush = self.m_SaturationSlider.SaturationBrush((float)self.Hue * 360, (float)self.Value);
				self.m_AlphaSlider.BackgroundBrush = self.m_AlphaSlider.AlphaBrush((float)self.Hue * 360, (float)self.Saturation, (float)self.Value);
				self.m_ValueSlider.BackgroundBrush = self.m_ValueSlider.ValueBrush((float)self.Hue * 360, (float)self.Saturation);
			}
			finally
			{
				// Reset in finally so a failing slider or brush update cannot stop later outside
				// colours from being split.
				self.m_UpdatingHsv = false;
			}
		}
		#endregion

		#region Saturation DP

		private static readonly DependencyProperty SaturationProperty =
			DependencyProperty.Register(
				"Saturation", typeof(double), typeof(ColourEditor), new PropertyMetadata((double)0, OnSaturationChanged));

		public double Saturation
		{
			get { return (double)GetValue(SaturationProperty); }
			set
			{
				if (value == Saturation) return;
				SetValue(SaturationProperty, value);
			}
		}

		private static void OnSaturationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var self = d as ColourEditor;
			if (self == null) return;
			self.m_UpdatingHsv = true;
			try
			{
				self.OnPropertyChanged("Saturation");
				if (!self.m_SplittingColor) self.Color = ColorSlider.ColorFromHSV((float)self.Hue * 360, (float)self.Saturation, (float)self.Value, (float)self.Alpha);
				self.m_SaturationSlider.Value = (float)self.Saturation;
				// Every gradient except the saturation slider's own uses saturation; that one
				// depends only on hue and value.
				self.m_HueSlider.BackgroundBrush = self.m_HueSlider.HueBrush((float)self.Saturation, (float)self.Value);
				self.m_AlphaSlider.BackgroundBrush = self.m_AlphaSlider.AlphaBrush((float)self.Hue * 360, (float)self.Saturation, (float)self.Value);
				self.m_ValueSlider.BackgroundBrush = self.m_ValueSlider.ValueBrush((float)self.Hue * 360, (float)self.Saturation);
			}
			finally
			{
				self.m_UpdatingHsv = false;
			}
		}
		#endregion

		#region Value DP

		private static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register(
				"Value", typeof(double), typeof(ColourEditor), new PropertyMetadata((double)1, OnValueChanged));

		public double Value
		{
			get { return (double)GetValue(ValueProperty); }
			set
			{
				if (value == Value) return;
				SetValue(ValueProperty, value);
			}
		}

		private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var self = d as ColourEditor;
			if (self == null) return;

			self.OnPropertyChanged("Value");
			self.m_UpdatingHsv = true;
			try
			{
				if (!self.m_SplittingColor) self.Color = ColorSlider.ColorFromHSV((float)self.Hue * 360, (float)self.Saturation, (float)self.Value, (float)self.Alpha);
				self.m_ValueSlider.Value = (float)self.Value;
				// Value feeds the saturation, alpha and hue gradients, but not the value slider's
				// own, which uses hue and saturation.
				self.m_SaturationSlider.BackgroundBrush = self.m_SaturationSlider.SaturationBrush((float)self.Hue * 360, (float)self.Value);
				self.m_AlphaSlider.BackgroundBrush = self.m_AlphaSlider.AlphaBrush((float)self.Hue * 360, (float)self.Saturation, (float)self.Value);
				self.m_HueSlider.BackgroundBrush = self.m_HueSlider.HueBrush((float)self.Saturation, (float)self.Value);
			}
			finally
			{
				self.m_UpdatingHsv = false;
			}
		}
		#endregion

		#region Alpha DP

		private static readonly DependencyProperty AlphaProperty =
			DependencyProperty.Register(
				"Alpha", typeof(double), typeof(ColourEditor), new PropertyMetadata((double)1, OnAlphaChanged));

		public double Alpha
		{
			get { return (double)GetValue(AlphaProperty); }
			set
			{
				if (value == Alpha) return;
				SetValue(AlphaProperty, value);
			}
		}

		private static void OnAlphaChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var self = d as ColourEditor;
			if (self == null) return;
			self.m_UpdatingHsv = true;
			try
			{
				self.OnPropertyChanged("Alpha");
				if (!self.m_SplittingColor) self.Color = ColorSlider.ColorFromHSV((float)self.Hue * 360, (float)self.Saturation, (float)self.Value, (float)self.Alpha);
				// None of the gradient brushes uses alpha, so only the colour and the alpha slider
				// change.
				self.m_AlphaSlider.Value = (float)self.Alpha;
			}
			finally
			{
				self.m_UpdatingHsv = false;
			}
		}
		#endregion

		#region Color DP

		private static readonly DependencyProperty ColorProperty =
			DependencyProperty.Register(
				"Color", typeof(Color), typeof(ColourEditor), new PropertyMetadata(Color.FromArgb(255, 255, 255, 255), OnColorChanged));

		public Color Color
		{
			get { return (Color)GetValue(ColorProperty); }
			set
			{
				// An equal colour causes no update and no ColorChanged event.
				if (Equals(Color, value)) return;
				SetValue(ColorProperty, value);
			}
		}

		private static void OnColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var self = d as ColourEditor;
			if (self == null) return;
			self.OnPropertyChanged("Color");
			self.m_ColourSample.Fill = new SolidColorBrush ((Color) e.NewValue);
			// Raised for every colour change, whether it came from a component or from outside.
			self.OnColorChanged(EventArgs.Empty);

			// When the colour comes from outside, it is split back into its components; while it
			// is split the component handlers move the sliders but keep this colour as it is.
			if (!self.m_UpdatingHsv)
			{
				self.m_SplittingColor = true;
				// Example: A = 128 gives Alpha 128 / 255 ≈ 0.502, and a hue of 180 from
				// HSVFromColor is stored as Hue 0.5. Only components that actually differ run
				// their handlers.
				var hsv = ColorSlider.HSVFromColor((Color)e.NewValue);
				self.Hue = hsv[0] / 360;
				self.Saturation = hsv[1];
				self.Value = hsv[2];
				self.Alpha = ((Color)e.NewValue).A / 255.0f;
				self.m_SplittingColor = false;
			}
		}

		#endregion

		#region ColorChanged

		/// <summary>
		/// True while a component handler runs, so OnColorChanged does not split a colour that was
		/// just built from the components.
		/// </summary>
		private bool m_UpdatingHsv;
		/// <summary>
		/// True while OnColorChanged writes the components; the component handlers then leave Color
		/// as it is.
		/// </summary>
		private bool m_SplittingColor;

		public event EventHandler ColorChanged;
		public void OnColorChanged(EventArgs e)
		{
			var changed = ColorChanged;
			if (changed != null) changed(this,e);
		}

		/// <summary>
		/// Slider input goes through the component properties, so it takes the same handler path as
		/// code that sets them.
		/// </summary>
		private void HueChanged(object sender, EventArgs e)
		{
			Hue = m_HueSlider.Value;
		}

		private void ValueChanged(object sender, EventArgs e)
		{
			Value = m_ValueSlider.Value;
		}

		private void SaturationChanged(object sender, EventArgs e)
		{
			Saturation = m_SaturationSlider.Value;
		}

		private void AlphaChanged(object sender, EventArgs e)
		{
			Alpha = m_AlphaSlider.Value;
		}

		#endregion
	}
}
