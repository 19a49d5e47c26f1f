/*
 * Fades in, fills the shared material cache in background phases while updating a progress bar and
 * message, then fades out and closes itself. Materials are loaded into CurrentData.Instance first
 * and grouped second, because grouping reads the loaded list.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;
using UValueCalculator.Classes;

namespace UValueCalculator.Views
{
    public partial class SplashWindow : Window
    {
        public SplashWindow()
        {
            InitializeComponent();
        }

        public async Task AnimateProgressAsync()
        {
            var fadeIn = new DoubleAnimation(0, 1, TimeSpan.FromSeconds(0.5));
            this.BeginAnimation(OpacityProperty, fadeIn);

            // Phase 1: Init
            UpdateProgress(10, "Initializing modules...");
            await Task.Delay(300); // Brief visual hold

            // Phase 2: Load Materials
            UpdateProgress(30, "Loading materials...");
            // Runs off the UI thread; any failure is swallowed and leaves the cache empty, so
            // grouping is skipped and the list control later reads the file itself.
            await Task.Run(() => 
            { 
                try
                {
                    string materialPath = System.IO.Path.Combine(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Material"), "MasterMaterials.el");
                    if (System.IO.File.Exists(materialPath))
                    {
                        var mats = MaterialLoader.LoadMaterials(materialPath);
                        // Save to CurrentData
                        CurrentData.Instance.CachedMaterials = mats;
                    }
                }
                catch(Exception) {} 
            });

            // Phase 3: Group Materials
            UpdateProgress(60, "Organizing material groups...");
            await Task.Run(() => 
            {
                try
                {
                    if (CurrentData.Instance.CachedMaterials != null && CurrentData.Instance.CachedMaterials.Count > 0)
                    {
                        var grouped = MaterialLoader.BuildGroupedMaterials(CurrentData.Instance.CachedMaterials);
                        // The grouped result is stored on the UI thread; errors in this phase are
                        // shown in a message box rather than swallowed.
                        Application.Current.Dispatcher.Invoke(() => 
                            CurrentData.Instance.CachedGroupedMaterials = grouped);
                    }
                }
                catch(Exception ex) 
                {
                    Application.Current.Dispatcher.Invoke(() => MessageBox.Show("Splash Load Error: " + ex.Message));
                } 
            });

            // Phase 4: Finish
            UpdateProgress(90, "Finalizing interface...");
            await Task.Delay(300);

            UpdateProgress(100, "Starting...");
            await Task.Delay(200);

            // Close runs when the fade completes; the final 500 ms wait matches the fade, so the
            // caller's await ends about when the window closes.
            DoubleAnimation fadeOut = new DoubleAnimation(1, 0, TimeSpan.FromSeconds(0.5));
            fadeOut.Completed += (s, e) => Close();
            this.BeginAnimation(OpacityProperty, fadeOut);

            await Task.Delay(500);
        }

        private void UpdateProgress(int value, string message)
        {
            LoadingProgress.Value = value;
            LoadingText.Text = message;
        }
    }
}
