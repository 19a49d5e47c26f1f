using System.Windows;
using UValueCalculator.Views;

namespace UValueCalculator
{
    public partial class App : Application
    {
        /// <summary>
        /// The splash preloads the materials and closes itself before the main window opens, so
        /// the application runs with explicit shutdown until the main window takes over.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var splash = new SplashWindow();
            splash.Show();
            await splash.AnimateProgressAsync();

            var main = new MainWindow();
            MainWindow = main;
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            main.Show();
        }
    }
}
