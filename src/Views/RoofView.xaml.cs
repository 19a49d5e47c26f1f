/*
 * Accepts materials dragged onto the layer grid and passes each one to the RoofViewModel in the
 * DataContext to add as a layer.
 */
using System.Windows;
using System.Windows.Controls;
using UValueCalculator.Classes;
using UValueCalculator.ViewModels;

namespace UValueCalculator.Views
{
    public partial class RoofView : UserControl
    {
        public RoofView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Data is accepted under either the type-based format the material list uses or the plain
        /// name MaterialElement; anything else shows a no-drop cursor.
        /// </summary>
        private void LayerGrid_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(MaterialElement)) || e.Data.GetDataPresent("MaterialElement"))
            {
                e.Effects = DragDropEffects.Copy;
                e.Handled = true;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        private void LayerGrid_Drop(object sender, DragEventArgs e)
        {
            MaterialElement droppedMaterial = null;
            if (e.Data.GetDataPresent(typeof(MaterialElement)))
            {
                droppedMaterial = e.Data.GetData(typeof(MaterialElement)) as MaterialElement;
            }
            else if (e.Data.GetDataPresent("MaterialElement"))
            {
                droppedMaterial = e.Data.GetData("MaterialElement") as MaterialElement;
            }

            // If the DataContext isn't a RoofViewModel the drop is still marked handled, but
            // nothing is added.
            if (droppedMaterial != null)
            {
                (this.DataContext as RoofViewModel)?.AddLayerFromMaterial(droppedMaterial);
                e.Handled = true;
            }
        }
    }
}
