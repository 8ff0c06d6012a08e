/*
 * A type-down search control. Each text change runs PerformFiltering, which rebuilds PossibleTypes
 * from the factory's supported types and the template manager's matches. It ranks those matches,
 * then appends special button entries and a label entry. Pressing Return picks the first entry,
 * and a single left click picks the FoundItemPanel under the mouse. Picking builds the item and a
 * preview panel through FactoryConverter, raises ItemFound with the item and the preview's
 * measured size, and then raises Finished.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using UISketch.Items;
using UISketch.Model;
using UISketch.Model.Templates;

namespace UISketch.Controls.ItemFinder
{
    /// <summary>
    /// Lets a user find items from a predefined list
    /// </summary>
    public partial class ItemFinder : UserControl
    {
        /// <summary>
        /// Defines the type of items this finder can find
        /// </summary>
        public static readonly DependencyProperty ItemFactoryProperty =
            DependencyProperty.Register("ItemFactory", typeof(IItemUiFactory), typeof(ItemFinder));

        /// <summary>
        /// Defines which possible types where found
        /// </summary>
        public static readonly DependencyProperty PossibleTypesProperty =
            DependencyProperty.Register("PossibleTypes", typeof(ObservableCollection<string>), typeof(ItemFinder));

        /// <summary>
        /// Defines the partially written word
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ItemFinder));
    
        /// <summary>
        /// Defines the manager that holds the template items
        /// </summary>
        public static readonly DependencyProperty TemplateManagerProperty = DependencyProperty.Register(
            "TemplateManager", typeof(ISketchTemplateManager), typeof(ItemFinder), 
            new PropertyMetadata(new DefaultTemplateManager()));

        /// <summary>
        /// CTOR
        /// </summary>
        public ItemFinder()
        {
            InitializeComponent();
            ItemFactory = new Items.SketchItemFactory();
            // These seed entries show only until the first text change, which clears and rebuilds
            // the list.
            PossibleTypes = new ObservableCollection<string>();

            // seed the items
            PossibleTypes.Add("Label");
            PossibleTypes.Add("Button");
            PossibleTypes.Add("Window");
        }

        /// <summary>
        /// The factory that creates the items
        /// </summary>
        public IItemUiFactory ItemFactory
        {
            get { return GetValue(ItemFactoryProperty) as IItemUiFactory; }
            set { SetValue(ItemFactoryProperty, value); }
        }

        /// <summary>
        /// The possible types that were found
        /// </summary>
        public ObservableCollection<string> PossibleTypes
        {
            get { return GetValue(PossibleTypesProperty) as ObservableCollection<string>; }
            set { SetValue(PossibleTypesProperty, value); }
        }

        /// <summary>
        /// The partial text as it is being written
        /// </summary>
        public string Text
        {
            get { return GetValue(TextProperty) as string; }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// The manager that holds the template items
        /// </summary>
        public ISketchTemplateManager TemplateManager
        {
            get { return GetValue(TemplateManagerProperty) as ISketchTemplateManager; }
            set { SetValue(TemplateManagerProperty, value); }
        }

        /// <summary>
        /// Fires when the user is finished
        /// </summary>
        public event EventHandler Finished;
        
        /// <summary>
        /// Fires when the user has picked an item
        /// </summary>
        public event EventHandler<ItemFoundEventArgs> ItemFound;

        /// <summary>
        /// Helper to fire the event
        /// </summary>
        private void OnFinished()
        {
            EventHandler localHandler = Finished;
            if (localHandler != null) { localHandler(this, EventArgs.Empty); }
        }

        /// <summary>
        /// Helper to fire the event
        /// </summary>
        public void OnItemFound(ItemFoundEventArgs e)
        {
            EventHandler<ItemFoundEventArgs> localHandler = ItemFound;
            if (localHandler != null) { localHandler(this, e); }
        }

        /// <summary>
        /// The caret goes to the end before focusing, so typing adds to the text rather than
        /// replacing a selection.
        /// </summary>
        private void MoveFocusToTextBox(object sender, RoutedEventArgs e)
        {
            m_SearchTextBox.Select(m_SearchTextBox.Text.Length, 0);
            m_SearchTextBox.Focus();
        }

        private void PerformFiltering(object sender, TextChangedEventArgs e)
        {
            // The list is cleared first, so it stays empty when there is no factory. Empty text
            // raises Finished instead of listing anything.
            PossibleTypes.Clear();
            IItemUiFactory localFactory = ItemFactory;
            // Matching ignores case because both sides are lowered. The entries themselves keep
            // their original casing.
            string text = m_SearchTextBox.Text.ToLowerInvariant();
            if (localFactory == null){ return;}
            if (string.IsNullOrEmpty(text)) { OnFinished(); return; }
            List<string> prefixMatches = new List<string>();
            List<string> containedMatches = new List<string>();

            // A type that matches as a prefix is not added again to the contained group.
            foreach (string item in localFactory.SupportedTypes)
            {
                if (item.ToLowerInvariant().StartsWith(text))
                {
                    prefixMatches.Add(item);
                }
                else if (item.ToLowerInvariant().Contains(text))
                {
                    containedMatches.Add(item);
                }
            }

            // Templates are listed as "_template_" plus their Identifier, which GetItem and
            // ItemNameConverter later decode. Exact template matches join the prefix group, and
            // partial matches join the contained group.
            if (TemplateManager != null)
            {
                foreach (ISketchTemplateItem item in TemplateManager.ExactMatches(text))
                {
                    prefixMatches.Add("_template_" + item.Identifier);
                }

                foreach (ISketchTemplateItem item in TemplateManager.PartialMatches(text))
                {
                    containedMatches.Add("_template_" + item.Identifier);
                }
            }

            // sort the items: the shortest prefix match is the closest, and comes first
            prefixMatches.Sort((a,b) => a.Length.CompareTo(b.Length));
            // Prefix matches are ordered by length, so "Bar" (3) comes before "Button" (6).
            // Contained matches are ordered by where the text occurs; for "box", "ListBox" (index
            // 4) comes before "ComboBox" (index 5). Template entries are compared using their full
            // encoded string, prefix included.
            containedMatches.Sort((a, b) => a.ToLowerInvariant().IndexOf(text).CompareTo(b.ToLowerInvariant().IndexOf(text)));

            // copy them across
            foreach (string item in prefixMatches)
            {
                PossibleTypes.Add(item);
            }
            foreach (string item in containedMatches)
            {
                PossibleTypes.Add(item);
            }

            // specials
            switch (text)
            {
                // These entries appear only when the whole text matches a word exactly. They use
                // the "_special_Type_Text" form, where dots stand for spaces, which GetItem reads
                // back.
                case "ok": PossibleTypes.Add("_special_Button_OK"); break;
                case "cancel": PossibleTypes.Add("_special_Button_Cancel"); break;
                case "yes": PossibleTypes.Add("_special_Button_Yes"); break;
                case "no": PossibleTypes.Add("_special_Button_No"); break;
                case "next": PossibleTypes.Add("_special_Button_Next.>"); break;
                case "back": PossibleTypes.Add("_special_Button_<.Back"); break;
                case "finish": PossibleTypes.Add("_special_Button_Finish"); break;
            }

            // also accept that this may be a label
            PossibleTypes.Add("_label_" + m_SearchTextBox.Text);
        }

        private void TextKeyDown(object sender, KeyEventArgs e)
        {
            // Marking the key handled stops the TextBox from processing Return. Finished is raised
            // whether or not an entry was picked.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                if (PossibleTypes.Count > 0)
                {
                    string name = PossibleTypes[0];
                    OnFoundItem(name);
                }
                OnFinished();
            }
        }

        private void OnFoundItem(string name)
        {
            // The event's item and the preview come from separate GetItem calls. The suggested
            // size is the DesiredSize from the unconstrained measure in Convert, or 100 by 100
            // when Convert returns null.
            ISketchItem item = FactoryConverter.GetItem(name, ItemFactory, TemplateManager);
            Panel panel 
                = new FactoryConverter().Convert(new object[]{name, ItemFactory, TemplateManager}, 
                                                 typeof(Panel), 
                                                 null, 
                                                 System.Globalization.CultureInfo.CurrentCulture) as Panel;
            Size suggestedSize = new Size(100, 100);
            if (panel != null) { suggestedSize = panel.DesiredSize; }
            OnItemFound(new ItemFoundEventArgs(item, suggestedSize));
        }

        private void PreviewClick(object sender, MouseButtonEventArgs e)
        {
            // Only single left clicks count. The loop walks up the visual tree from the clicked
            // element to the nearest FoundItemPanel, and stops at this control or at a parent that
            // is not a FrameworkElement.
            if (e.LeftButton != MouseButtonState.Pressed || e.ClickCount != 1) { return; }
            FrameworkElement element = e.OriginalSource as FrameworkElement;
            while (element != null && element != this)
            {
                FoundItemPanel panel = element as FoundItemPanel;
                if (panel != null)
                {
                    OnFoundItem(panel.ItemName);
                    OnFinished();
                    e.Handled = true;
                    return;
                }

                element = VisualTreeHelper.GetParent(element) as FrameworkElement;
            }
        }
    }
}
