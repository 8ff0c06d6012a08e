/*
 * Holds an item's Enabled, Selected and Open flags as dependency properties. Every value change
 * goes through the shared StateChange callback, which records the old and new value as a
 * DependencyChange through AddChange and then raises PropertyChanged with the property's name.
 * Setters compare with the current value before calling SetValue, and Clone copies the three flags
 * into a fresh instance.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using UISketch.Changes;
using UISketch.Changes.Interface;

namespace UISketch.Model.Basic
{
    sealed class ItemState :
        DependencyChangeable, ISketchItemState
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Enabled defaults to true; Selected and Open default to false.
        /// </summary>
        static readonly DependencyProperty s_DpEnabled =
            DependencyProperty.Register(
                "Enabled",
                typeof(bool),
                typeof(ItemState),
                new PropertyMetadata(true, StateChange));
        public bool Enabled
        {
            get
            {
                var val = GetValue(s_DpEnabled) as bool?;
                return val ?? true;
            }
            set
            {
                if (Enabled == value)
                    return;
                SetValue(s_DpEnabled, value);
            }
        }

        static readonly DependencyProperty s_DpSelected =
            DependencyProperty.Register(
                "Selected",
                typeof(bool),
                typeof(ItemState),
                new PropertyMetadata(false, StateChange));
        public bool Selected
        {
            get
            {
                var val = GetValue(s_DpSelected) as bool?;
                return val ?? true;
            }
            set
            {
                if (Selected == value)
                    return;
                SetValue(s_DpSelected, value);
            }
        }

        static readonly DependencyProperty s_DpOpen =
            DependencyProperty.Register(
                "Open",
                typeof(bool),
                typeof(ItemState),
                new PropertyMetadata(false, StateChange));
        public bool Open
        {
            get
            {
                var val = GetValue(s_DpOpen) as bool?;
                return val ?? true;
            }
            set
            {
                if (Open == value)
                    return;
                SetValue(s_DpOpen, value);
            }
        }

        /// <summary>
        /// Shared by all three properties: e.Property tells which one changed, so both the recorded
        /// change and the notification name come from it. Senders that are not an ItemState are
        /// ignored, and the change is recorded before handlers are notified.
        /// </summary>
        static void StateChange(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var obj = d as ItemState;
            if (obj == null)
                return;
            obj.AddChange(
                new DependencyChange(
                    e.OldValue,
                    e.NewValue,
                    e.Property));
            obj.OnPropertyChanged(e.Property.Name);
        }

        /// <summary>
        /// The state has no children, so the only target it owns is itself.
        /// </summary>
        public override IEnumerable<IChangeable> OwnedTargets
        {
            get { return new[] { this }; }
        }

        /// <summary>
        /// The copy is a separate changeable: assigning a flag that differs from its registered
        /// default runs StateChange on the copy, so the copy records that change itself, while
        /// flags equal to the default record nothing.
        /// </summary>
        public ISketchItemState Clone()
        {
            return new ItemState
            {
                Enabled = Enabled,
                Open = Open,
                Selected = Selected
            };
        }

        public void OnPropertyChanged(string propertyName)
        {
            var eh = PropertyChanged;
            if (eh != null)
                eh(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
