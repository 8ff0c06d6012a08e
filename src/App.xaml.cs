/*
 * Starts the WPF application by hand: it shows a splash screen, then creates, initializes and runs
 * App.
 */
using System;
using System.Windows;

namespace UISketch
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application

    {
        [STAThread]
        public static void Main()
        {
            SplashScreen splash = new SplashScreen("sketchsplash.png");
            // Passing true makes the splash close itself once the application has loaded.
            splash.Show(true);
            App application = new App();
            application.InitializeComponent();
            application.Run();
        }
    }
}
