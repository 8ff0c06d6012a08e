/*
 * Property panel for a sketch item that slides between a page selector and one editor page, and
 * writes colour edits back into the item's properties. Choosing a selector entry animates the
 * display grid 234 units to the left and makes the matching editor the chooser's current page. The
 * way back animates the grid to a zero margin and clears the page only when that animation
 * completes. When Props changes to a non-null value, the two colour editors are loaded from it
 * with m_LoadingEditors set, so only user edits produce new ItemColor values on Props.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Ink;
using System.ComponentModel;


using UISketch.Model;
using UISketch.Model.Basic;
using UISketch.Items;
using IItemProperties = UISketch.Items.IItemProperties;

namespace UISketch.ItemManipulation
{
    /// <summary>
    /// Interaction logic for ItemProperties.xaml
    /// </summary>
    public partial class ItemProperties : UserControl, INotifyPropertyChanged
    {
        #region Static Variables
        /// <summary>
        /// The change callback runs however the value is set, through a binding or SetValue, but
        /// only the Props setter raises PropertyChanged.
        /// </summary>
        public static DependencyProperty PropsProperty = DependencyProperty.Register("Props", 
            typeof(IItemProperties), typeof(ItemProperties), new PropertyMetadata(null, OnPropertiesChanged));

        public static DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", 
            typeof(PropertiesOrientation), typeof(ItemProperties), new PropertyMetadata(PropertiesOrientation.Above, 
                OnOrientationChanged));
        #endregion


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        public ItemProperties()
        {
            InitializeComponent();
            // The control is its own data context, so bindings inside it resolve against Props and
            // Orientation here.
            DataContext = this;
        }

        /// <summary>
        /// Animates the left margin from its current value to -234, shifting the content left.
        /// Starting from the current margin lets an interrupted slide turn back without a jump.
        /// Over 0.2 s, the 0.4 ratios give 0.08 s of speeding up, 0.04 s at steady speed and 0.08 s
        /// of slowing down.
        /// </summary>
        private void ShowPropertyPage(EventHandler completed)
        {
            ThicknessAnimation a = new ThicknessAnimation();
            a.From = m_DisplayGrid.Margin;
            a.To = new Thickness(-234.0, 0.0, 0.0, 0.0);
            a.Duration = TimeSpan.FromSeconds(0.2);
            a.AccelerationRatio = 0.4;
            a.DecelerationRatio = 0.4;
            if (completed != null)
            {
                a.Completed += completed;
            }
            m_DisplayGrid.BeginAnimation(Grid.MarginProperty, a);
        }
        private void ShowPropertySelector(EventHandler completed)
        {
            ThicknessAnimation a = new ThicknessAnimation();
            a.From = m_DisplayGrid.Margin;
            a.To = new Thickness(0.0, 0.0, 0.0, 0.0);
            a.Duration = TimeSpan.FromSeconds(0.2);
            a.AccelerationRatio = 0.4;
            a.DecelerationRatio = 0.4;
            if (completed != null)
            {
                a.Completed += completed;
            }
            m_DisplayGrid.BeginAnimation(Grid.MarginProperty, a);
        }

        private void ShowPropertySelection(object sender, MouseButtonEventArgs e)
        {
            // The page is cleared in Completed, so the old editor stays visible while the grid
            // slides back.
            ShowPropertySelector(delegate(object a, EventArgs b)
                {
                    m_PageChooser.CurrentPage = null;
                });
        }

        private void ShowStatePage(object sender, MouseButtonEventArgs e)
        {
            // Here the page changes at once, while the slide is only starting, unlike the return
            // path, which waits for its animation.
            ShowPropertyPage(null);
            m_PageChooser.CurrentPage = m_StateEditor;
        }

        private void ShowForegroundPage(object sender, MouseButtonEventArgs e)
        {
            ShowPropertyPage(null);
            m_PageChooser.CurrentPage = m_ForeColorEditor;
        }

        private void ShowBackgroundPage(object sender, MouseButtonEventArgs e)
        {
            ShowPropertyPage(null);
            m_PageChooser.CurrentPage = m_BackColorEditor;
        }

        private void ShowLinkPage(object sender, MouseButtonEventArgs e)
        {
            ShowPropertyPage(null);
            m_PageChooser.CurrentPage = m_LinkEditor;
        }

        private void ShowImagePage(object sender, MouseButtonEventArgs e)
        {
            ShowPropertyPage(null);
            m_PageChooser.CurrentPage = m_ImageEditor;
        }

        private void ShowTextPage(object sender, MouseButtonEventArgs e)
        {
            ShowPropertyPage(null);
            m_PageChooser.CurrentPage = m_TextEditor;
        }

        public IItemProperties Props
        {
            get { return (IItemProperties)GetValue(PropsProperty); }
            set
            {
                // A reference check skips both SetValue and the notification when the same object
                // is assigned again, so the editors are not reloaded.
                if (object.ReferenceEquals(value, Props)) return;
                SetValue(PropsProperty, value);
                OnPropertyChanged("Props");
            }
        }

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Reads the new value through p.Props rather than e.NewValue, which gives the same object
        /// inside this callback.
        /// </summary>
        private static void OnPropertiesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ItemProperties p = d as ItemProperties;
            if (p == null)
                return;
            // On null the editors keep their last colours; they are loaded only when a new props
            // object arrives. The colours they report while loading are not edits of the item.
            if (p.Props != null)
            {
                p.m_LoadingEditors = true;
                p.m_ForeColorEditor.Color = p.Props.ForegroundColor;
                p.m_BackColorEditor.Color = p.Props.BackgroundColor;
                p.m_LoadingEditors = false;
            }
        }

        /// <summary>
        /// True while the colour editors are loaded from new properties
        /// </summary>
        private bool m_LoadingEditors;

        public PropertiesOrientation Orientation
        {
            get
            {
                // A value that is not a PropertiesOrientation falls back to Above, the registered
                // default.
                return GetValue(OrientationProperty) as PropertiesOrientation? ?? PropertiesOrientation.Above;
            }
            set
            {
                // object.Equals compares the boxed enum values, so assigning the same orientation
                // again raises nothing.
                if (object.Equals(value, Orientation)) return;
                SetValue(OrientationProperty, value);
                OnPropertyChanged("Orientation");
            }
        }

        private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Converts the editor's 0-255 channels to 0-1 floats, for example R = 128 gives 128 / 255,
        /// about 0.502, and stores a new ItemColor as Props.Foreground. Nothing happens during an
        /// editor load or when Props is null.
        /// </summary>
        private void ForegroundChanged(object sender, EventArgs e)
        {
            if (m_LoadingEditors) return;
            Color c = m_ForeColorEditor.Color;
            ISketchItemColor newColor = new ItemColor();
            newColor.Red = c.R / 255.0f;
            newColor.Green = c.G / 255.0f;
            newColor.Blue = c.B / 255.0f;
            newColor.Alpha = c.A / 255.0f;
            if (Props != null)
            {
                Props.Foreground = newColor;
            }
        }
        /// <summary>
        /// Same conversion as ForegroundChanged, with the result written to Props.Background.
        /// </summary>
        private void BackgroundChanged(object sender, EventArgs e)
        {
            if (m_LoadingEditors) return;
            Color c = m_BackColorEditor.Color;
            ISketchItemColor newColor = new ItemColor();
            newColor.Red = c.R / 255.0f;
            newColor.Green = c.G / 255.0f;
            newColor.Blue = c.B / 255.0f;
            newColor.Alpha = c.A / 255.0f;
            if (Props != null)
            {
                Props.Background = newColor;
            }
        }
    }
}
