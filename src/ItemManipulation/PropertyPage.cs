/*
 * A XAML user control exposing Title and Image dependency properties. It mirrors every change to
 * either through INotifyPropertyChanged, so bindings that listen for PropertyChanged also refresh.
 * Both change callbacks route to OnPropertyChanged, which reads the handler field written by the
 * custom event accessors.
 */
namespace UISketch.ItemManipulation
{
    using System.ComponentModel;
    using System.Windows;

    /// <summary>
    /// Interaction logic for PropertyPage.xaml
    /// </summary>
    public partial class PropertyPage : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        public PropertyPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Backing delegate for PropertyChanged. Only the add and remove accessors write it, and
        /// always through Interlocked.CompareExchange.
        /// </summary>
        private PropertyChangedEventHandler m_PropertyChanged;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler snapshot;
                PropertyChangedEventHandler propertyChanged = this.m_PropertyChanged;
                // Compare-and-swap loop: it builds the combined delegate from a snapshot and
                // stores it only if the field still holds that snapshot. If another thread changed
                // the field in between, CompareExchange returns the newer value and the loop
                // retries with it, so no concurrent subscription is lost.
                do
                {
                    snapshot = propertyChanged;
                    propertyChanged = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(
                        ref this.m_PropertyChanged, (PropertyChangedEventHandler)System.Delegate.Combine( snapshot, value ), snapshot );
                }
                while ( propertyChanged != snapshot );
            }
            remove
            {
                PropertyChangedEventHandler snapshot;
                PropertyChangedEventHandler propertyChanged = this.m_PropertyChanged;
                // Same retry loop as add, but with Delegate.Remove. Removing a handler that is not
                // subscribed leaves the list as it was.
                do
                {
                    snapshot = propertyChanged;
                    propertyChanged = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(
                        ref this.m_PropertyChanged, (PropertyChangedEventHandler)System.Delegate.Remove( snapshot, value ), snapshot );
                }
                while ( propertyChanged != snapshot );
            }
        }

        /// <summary>
        /// <para>Raises this object's PropertyChanged event.</para>
        /// </summary>
        /// <param name="name">
        /// <para>The property that has a new value.</para>
        /// </param>
        public void OnPropertyChanged( string name )
        {
            // Copying the field to a local first means a concurrent unsubscribe cannot null it
            // between the check and the Invoke.
            var propertyChanged = this.m_PropertyChanged;
            if ( propertyChanged != null )
            {
                propertyChanged.Invoke( this, new PropertyChangedEventArgs( name ) );
            }
        }

        /// <summary>
        /// Defaults to an empty string. OnTitleChanged raises PropertyChanged("Title") after each
        /// change, so INotifyPropertyChanged listeners see dependency property updates too.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register( 
            "Title", typeof( string ), typeof( PropertyPage ), new PropertyMetadata( "", OnTitleChanged ) );

        public string Title
        {
            get
            {
                return (string)GetValue( TitleProperty );
            }
            set
            {
                SetValue( TitleProperty, value );
            }
        }

        /// <summary>
        /// Defaults to null. OnImageChanged raises PropertyChanged("Image") after each change.
        /// </summary>
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register( 
            "Image", typeof( System.Windows.Media.ImageSource ), typeof( PropertyPage ), new PropertyMetadata( null, OnImageChanged ) );

        public System.Windows.Media.ImageSource Image
        {
            get
            {
                return (System.Windows.Media.ImageSource)GetValue( ImageProperty );
            }
            set
            {
                SetValue( ImageProperty, value );
            }
        }

        private static void OnTitleChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            // The cast guard returns quietly for any object that is not a PropertyPage, so no
            // event is raised.
            var page = d as PropertyPage;
            if ( page == null )
            {
                return;
            }
            page.OnPropertyChanged( "Title" );
        }

        private static void OnImageChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            var page = d as PropertyPage;
            if ( page == null )
            {
                return;
            }
            page.OnPropertyChanged( "Image" );
        }
    }
}
