/*
 * Hosts the floor layer editor: it makes sure a FloorViewModel is the DataContext and adds a layer
 * for each MaterialElement dropped onto the control.
 */
using System.Windows;
using System.Windows.Controls;
using UValueCalculator.ViewModels;

namespace UValueCalculator.Views
{
    public partial class FloorView : UserControl
    {
        public FloorView()
        {
            InitializeComponent();

            // DataContext is null after InitializeComponent unless the XAML assigns one, so a
            // fallback model built with a null argument is created.
            if (this.DataContext == null)
            {
                this.DataContext = new FloorViewModel(null);
            }

            // The check runs again on Loaded in case DataContext is null by then.
            this.Loaded += (s, e) => {
                if (this.DataContext == null)
                {
                    this.DataContext = new FloorViewModel(null);
                }
            };

            this.AllowDrop = true;
            this.Drop += FloorView_Drop;
        }

        private void FloorView_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(UValueCalculator.Classes.MaterialElement)))
            {
                var droppedMaterial = e.Data.GetData(typeof(UValueCalculator.Classes.MaterialElement)) as UValueCalculator.Classes.MaterialElement;
                if (droppedMaterial != null)
                {
                    var vm = this.DataContext as FloorViewModel;
                    if (vm != null)
                    {
                        vm.AddLayerFromMaterial(droppedMaterial);
                        // Marking the drop handled stops it from bubbling up to ancestors' Drop
                        // handlers.
                        e.Handled = true;
                    }
                }
            }
        }
    }
}
