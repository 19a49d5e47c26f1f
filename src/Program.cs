using System;
using System.Windows;
using Velopack;

namespace UValueCalculator
{
    internal static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // VelopackApp must be called at the very beginning of the app lifecycle
            VelopackApp.Build().Run();

            // App is constructed by hand, so InitializeComponent must run before Run to load the
            // resources declared in App.xaml.
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
