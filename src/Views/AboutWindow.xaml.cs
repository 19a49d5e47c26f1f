/*
 * Code-behind for the about dialog: a hyperlink opens a website through the shell, reporting any
 * launch failure in a message box, and OK closes the window.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace UValueCalculator.Views
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // UseShellExecute must be true so the shell opens the address in the default
                // browser instead of trying to run it as a program.
                Process.Start(new ProcessStartInfo
                {
                    FileName = "https://company.example",
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Unable to open website. {ex.Message}");
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
