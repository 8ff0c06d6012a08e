/*
 * Stores an item's horizontal text alignment as a dependency property that defaults to Center. Any
 * change passes through OnDepPropChanged, which records a DependencyChange with the old and new
 * values via AddChange and then raises PropertyChanged under the property's registered name. Clone
 * copies the alignment into a new style, and OwnedTargets names only the style itself.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using UISketch.Changes;
using UISketch.Changes.Interface;

namespace UISketch.Model.Basic
{
    sealed class ItemTextStyle :
        DependencyChangeable, ISketchItemTextStyle
    {
        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string name)
        {
            var eh = PropertyChanged;
            if (eh != null)
                eh(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Ignores senders that are not an ItemTextStyle; the change is recorded before handlers
        /// are notified.
        /// </summary>
        private static void OnDepPropChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var obj = d as ItemTextStyle;
            if (obj == null)
                return;
            obj.AddChange(
                new DependencyChange(
                    e.OldValue,
                    e.NewValue,
                    e.Property));
            obj.OnPropertyChanged(e.Property.Name);
        }

        public static readonly DependencyProperty HorizontalAlignmentProperty =
            DependencyProperty.Register(
                "HorizontalAlignment",
                typeof(HorizontalAlignment),
                typeof(ItemTextStyle),
                new PropertyMetadata(HorizontalAlignment.Center,
                    OnDepPropChanged));
        public HorizontalAlignment HorizontalAlignment
        {
            get
            {
                var value = GetValue(HorizontalAlignmentProperty) as HorizontalAlignment?;
                return value ?? HorizontalAlignment.Center;
            }
            set
            {
                // There is no equality check here, unlike ItemState; the value goes straight to
                // SetValue.
                SetValue(HorizontalAlignmentProperty, value);
            }
        }

        /// <summary>
        /// Setting Left or Right on the copy records a change on the copy, since those differ from
        /// the Center default; copying Center records nothing.
        /// </summary>
        public ISketchItemTextStyle Clone()
        {
            return new ItemTextStyle
            {
                HorizontalAlignment = this.HorizontalAlignment
            };
        }

        public override IEnumerable<IChangeable> OwnedTargets
        {
            get { return new[] { this }; }
        }
    }
}
