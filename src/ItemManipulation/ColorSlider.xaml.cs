/*
 * A slider user control for one colour channel, with static HSV/RGB conversion helpers and
 * gradient-brush builders that draw the channel's range behind the slider. Value mirrors the inner
 * slider: SliderChanged copies slider moves into Value, and setting Value pushes it to the slider
 * and raises PropertyChanged and ValueChanged. If the slider's change comes back through
 * SliderChanged, the setter finds the value already stored and returns. BackgroundBrush starts as
 * a full hue gradient and is rebuilt when Orientation changes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UISketch.ItemManipulation
  {
  public partial class ColorSlider : UserControl, INotifyPropertyChanged
    {
    public ColorSlider()
      {
      InitializeComponent();
      BackgroundBrush = HueBrush(1, 1);
      }

    public event PropertyChangedEventHandler PropertyChanged;
    public void OnPropertyChanged(string name)
      {
      var handler = PropertyChanged;
      if (handler != null)
        handler(this, new PropertyChangedEventArgs(name));
      }

    private Brush m_BackgroundBrush;
    private float m_Value;

    public Orientation Orientation
      {
      get
        {
        return m_Slider.Orientation;
        }
      set
        {
        if (value == m_Slider.Orientation)
          return;

        m_Slider.Orientation = value;
        OnPropertyChanged("Orientation");

        // Only a gradient background is rebuilt. A copy with the same stops is re-oriented and
        // assigned as a new object, so BackgroundBrush's reference check raises PropertyChanged.
        // The margin insets the background by 4 across the slider's thickness.
        LinearGradientBrush brush = BackgroundBrush as LinearGradientBrush;
        if (brush != null)
          {
          brush = new LinearGradientBrush(brush.GradientStops);
          SetOrientation(brush);
          switch (value)
            {
            case Orientation.Horizontal:
              m_SliderBackground.Margin = new Thickness(0, 4, 0, 4);
              break;
            case Orientation.Vertical:
              m_SliderBackground.Margin = new Thickness(4, 0, 4, 0);
              break;
            }
          BackgroundBrush = brush;
          }
        }
      }

    public Brush BackgroundBrush
      {
      get { return m_BackgroundBrush; }
      set
        {
        // The comparison is by reference, so a new brush with identical stops still notifies.
        if (Object.ReferenceEquals(m_BackgroundBrush, value))
          return;
        m_BackgroundBrush = value;
        OnPropertyChanged("BackgroundBrush");
        }
      }
    
    public float Value
      {
      get { return m_Value; }
      set
        {
        // Exact equality also ends the round trip through m_Slider and SliderChanged.
        if (m_Value == value)
          return;
        m_Value = value;
        m_Slider.Value = value;
        OnPropertyChanged("Value");

        var handler = ValueChanged;
        if (handler != null)
          handler(this, EventArgs.Empty);
        }
      }
    
    public event EventHandler ValueChanged;

    /// <summary>
    /// Takes r, g and b in 0..1 and returns [hue in degrees, saturation, value]. Example: (1, 0.5,
    /// 0) gives V=1, S=1 and H = 60 × (0.5 − 0) = 30.
    /// </summary>
    public static float[] HSVFromColor(float r, float g, float b)
      {
      float[] results = new float[3];

      // Value
      // V = MAX(RGB)
      float max = Math.Max(r, g);
      max = Math.Max(max, b);
      results[2] = max;

      // Black has no defined hue, so a fixed 180 is returned with zero saturation. Grey takes the
      // same path at the next check.
      if (max == 0)
        {
        // Undefined hue
        results[0] = 180;
        results[1] = 0;
        return results;
        }

      // Saturation
      // S = ( MAX(RGB) - MIN(RGB) ) / MAX(RGB)
      r = r / results[2];
      g = g / results[2];
      b = b / results[2];

      float min = Math.Min(r, g);
      min = Math.Min(min, b);

      max = Math.Max(r, g);
      max = Math.Max(max, b);

      results[1] = max - min;

      if (results[1] == 0)
        {
        results[0] = 180;
        return results;
        }

      // Stretching the channels so that min is 0 and max is 1 stands in for dividing by chroma in
      // the hue formulas.
      r = (r - min) / (max - min);
      g = (g - min) / (max - min);
      b = (b - min) / (max - min);
    
      // Hue
      // if MAX(RGB)=R then H= 0+60(G-B)
      // if MAX(RGB)=G then H=120+60(B-R)
      // if MAX(RGB)=B then H=240+60(R-G)
      max = Math.Max(r, g);
      max = Math.Max(max, b);
      if (max == r)
        {
        results[0] = 0 + 60 * (g - b);
        // Red-dominant colours with more blue than green give a negative hue, which is wrapped
        // into 0..360.
        if (results[0] < 0)
          results[0] += 360;
        }
      else if (max == g)
        {
        results[0] = 120 + 60 * (b - r);
        }
      else // max == b
        {
        results[0] = 240 + 60 * (r - g);
        }
      
      return results;
      }
    
    public static float[] HSVFromColor(Color c)
      {
      return HSVFromColor(c.R / 255f, c.G / 255f, c.B / 255f);
      }

    /// <summary>
    /// Takes h in degrees and s, v, a in 0..1. hi picks the 60-degree sector, chroma is v×s, X
    /// ramps within the sector, and m lifts every channel. Example: h=30, s=1, v=1 gives hi=0,
    /// X=0.5 and a colour of (255,127,0).
    /// </summary>
    public static Color ColorFromHSV(float h, float s, float v, float a)
      {
      // The % 6 folds 360 back to sector 0, so h=360 gives the same red as 0.
      int hi = (int)Math.Abs(Math.Floor(h / 60f)) % 6;
      float f = Math.Abs(h / 60f);
      float[] rgb = new float[3];

      float chroma = v * s;
      float X = chroma * (1 - Math.Abs(f % 2 - 1));
      switch ( hi )
        {
        case 0: // red
          rgb = new float[] { chroma, X, 0 };
          break;
        case 1: // Yellow
          rgb = new float[] { X, chroma, 0 };
          break;
        case 2: // Green
          rgb = new float[] { 0, chroma, X };
          break;
        case 3: // Cyan
          rgb = new float[] { 0, X, chroma };
          break;
        case 4: // Blue
          rgb = new float[] {X, 0, chroma};
          break;
        case 5: // Magenta
          rgb = new float[] { chroma, 0, X };
          break;
        }

      float m = v - chroma;
      rgb = new float[] { rgb[0] + m, rgb[1] + m, rgb[2] + m };
      
      // The byte cast truncates, so a channel of 0.5 becomes 127.
      return Color.FromArgb((byte)(255 * a), (byte)(255 * rgb[0]), (byte)(255 * rgb[1]), (byte)(255 * rgb[2]));
      }

    /// <summary>
    /// Seven stops at 0, 60, … 360 degrees with offset h/360, so the gradient starts and ends on
    /// red.
    /// </summary>
    public LinearGradientBrush HueBrush(float saturation, float value)
      {
      LinearGradientBrush returnValue = new LinearGradientBrush();
      for (float h = 0; h <= 360; h += 60)
        returnValue.GradientStops.Add(new GradientStop(ColorFromHSV(h, saturation, value, 1), h / 360.0));
      SetOrientation(returnValue);
      return returnValue;
      }

    /// <summary>
    /// This and the next two builders make two-stop gradients from one component's 0 to its 1, with
    /// the other components fixed.
    /// </summary>
    public LinearGradientBrush SaturationBrush(float hue, float value)
      {
      LinearGradientBrush returnValue = new LinearGradientBrush();
      returnValue.GradientStops.Add(new GradientStop(ColorFromHSV(hue, 0, value, 1), 0));
      returnValue.GradientStops.Add(new GradientStop(ColorFromHSV(hue, 1, value, 1), 1));
      SetOrientation(returnValue);
      return returnValue;
      }

    public LinearGradientBrush ValueBrush(float hue, float saturation)
      {
      LinearGradientBrush returnValue = new LinearGradientBrush();
      returnValue.GradientStops.Add(new GradientStop(ColorFromHSV(hue, saturation, 0, 1), 0));
      returnValue.GradientStops.Add(new GradientStop(ColorFromHSV(hue, saturation, 1, 1), 1));
      SetOrientation(returnValue);
      return returnValue;
      }

    public LinearGradientBrush AlphaBrush(float hue, float saturation, float value)
      {
      LinearGradientBrush returnValue = new LinearGradientBrush();
      returnValue.GradientStops.Add(new GradientStop(ColorFromHSV(hue, saturation, value, 0), 0));
      returnValue.GradientStops.Add(new GradientStop(ColorFromHSV(hue, saturation, value, 1), 1));
      SetOrientation(returnValue);
      return returnValue;
      }

    /// <summary>
    /// Horizontal gradients run left to right, and vertical ones run bottom to top.
    /// </summary>
    private void SetOrientation(LinearGradientBrush brush)
      {
      switch (Orientation)
        {
        case Orientation.Horizontal:
          brush.StartPoint = new Point(0, 0.5);
          brush.EndPoint = new Point(1, 0.5);
          break;
        case Orientation.Vertical:
          brush.StartPoint = new Point(0.5, 1);
          brush.EndPoint = new Point(0.5, 0);
          break;
        }
      }

    /// <summary>
    /// Narrows the slider's double to float before storing it.
    /// </summary>
    private void SliderChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
      {
      Value = (float)m_Slider.Value;
      }

    private void DraggingSlider(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
      {

      }

    private void SliderDragFinished(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
      {

      }
    }
  }
