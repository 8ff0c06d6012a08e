/*
 * A PropertyPageContents page whose only code-behind state is the ItemProperties dependency
 * property. The XAML loaded by InitializeComponent can bind to it.
 */
namespace UISketch.ItemManipulation
{
    using System.Windows;
    using System.Windows.Controls;
    using UISketch.Items;

    /// <summary>
    /// Interaction logic for StateEditor.xaml
    /// </summary>
    public partial class StateEditor : PropertyPageContents
    {
        public StateEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered without metadata, so it defaults to null and has no change callback.
        /// </summary>
        public static readonly DependencyProperty ItemPropertiesProperty =
            DependencyProperty.Register( "ItemProperties", typeof( IItemProperties ), typeof( StateEditor ) );

        public IItemProperties ItemProperties
        {
            get
            {
                return (IItemProperties)GetValue( ItemPropertiesProperty );
            }
            set
            {
                SetValue( ItemPropertiesProperty, value );
            }
        }
    }
}
