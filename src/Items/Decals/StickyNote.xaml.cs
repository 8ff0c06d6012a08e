namespace UISketch.Items.Decals {

    public partial class StickyNote : SketchItemUi {

        /// <summary>
        /// Appearance comes entirely from the XAML; the base constructor has already set the size
        /// and default properties.
        /// </summary>
        public StickyNote() {
            InitializeComponent();
        }
    }

}
