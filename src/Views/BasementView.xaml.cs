/*
 * Hosts the basement layer editor and turns material drops onto it into new layers. The
 * constructor makes sure a BasementViewModel is the DataContext, and the Drop handler passes each
 * dropped MaterialElement to its AddLayerFromMaterial.
 */
using UValueCalculator.Classes;
using UValueCalculator.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace UValueCalculator.Views
{
    public partial class BasementView : UserControl
    {
        public BasementView()
        {
            InitializeComponent();
            // DataContext is still null here unless the XAML sets one. A value assigned locally
            // here takes precedence over any value inherited from a parent later.
            if (this.DataContext == null)
            {
                this.DataContext = new BasementViewModel(null);
            }
            this.Loaded += (s, e) => {
                if (this.DataContext == null) this.DataContext = new BasementViewModel(null);
            };

            this.AllowDrop = true;
            this.Drop += BasementView_Drop;
        }

        private void BasementView_Drop(object sender, DragEventArgs e)
        {
            // Drops carrying anything other than a MaterialElement are ignored.
            if (e.Data.GetDataPresent(typeof(MaterialElement)))
            {
                MaterialElement draggedMaterial = e.Data.GetData(typeof(MaterialElement)) as MaterialElement;
                if (draggedMaterial != null)
                {
                    var vm = this.DataContext as BasementViewModel;
                    if (vm != null)
                    {
                        vm.AddLayerFromMaterial(draggedMaterial);
                    }
                }
            }
        }
    }
}
