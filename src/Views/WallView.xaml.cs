using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using UValueCalculator.Classes;
using UValueCalculator.ViewModels;

namespace UValueCalculator.Views
{
    /// <summary>
    /// Represents a wall view component that integrates with wall-related functionality.
    /// </summary>
    /// <remarks>
    /// This user control extends from <see cref="UserControl"/> and initializes components defined in its XAML.
    /// It dynamically configures its data context if not explicitly provided and supports drag-and-drop operations.
    /// </remarks>
    public partial class WallView
    {
        /// <summary>
        /// Initializes a new instance of the WallView class.
        /// </summary>
        /// <remarks>
        /// This method sets up the WallView, including initializing its components, configuring drag-and-drop functionality, 
        /// and assigning a DataContext if one is not already set. The DataContext is initialized with a new WallViewModel instance, 
        /// which is subsequently used for data binding within the view.
        /// </remarks>
        public WallView()
        {
            InitializeComponent();

            // Opcjonalne: Jeśli ViewModel jest tworzony asynchronicznie lub wymaga przypisania po inicjalizacji
            this.Loaded += (s, e) =>
            {
                // The view model comes from the parent, set or inherited; a default one is made
                // only when none has arrived by load time.
                if (this.DataContext == null)
                {
                    this.DataContext = new WallViewModel(null);
                }
            };


            // Zapewnienie, że widok może przyjmować upuszczone elementy
            this.AllowDrop = true;
        }

        /// <summary>
        /// Handles the Drop event to add a material layer to the wall from a dragged MaterialElement.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The DragEventArgs containing the data associated with the drop operation.</param>
        /// <remarks>
        /// This event is triggered when a MaterialElement is dropped onto the view. It verifies if the dragged data type matches the expected MaterialElement type. If present, it retrieves the MaterialElement from the drop data and passes it to the view model as a new layer.
        /// </remarks>
        private void WallView_Drop(object sender, DragEventArgs e)
        {
            // Drops carrying anything other than a MaterialElement fall through unhandled, so the
            // event keeps routing and nothing is added.
            if (e.Data.GetDataPresent(typeof(MaterialElement)))
            {
                if (e.Data.GetData(typeof(MaterialElement)) is MaterialElement elementToAdd)
                {
                    if (DataContext is WallViewModel viewModel)
                    {
                        // Wywołaj metodę w ViewModel z właściwym typem
                        viewModel.AddLayerFromMaterial(elementToAdd);
                        // Handled is set only after the view model has taken the layer; drops with
                        // no WallViewModel as DataContext stay unhandled.
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Handles the Click event for a DataGridCheckBoxColumn, typically used when a CheckBox within a DataGrid is clicked.
        /// </summary>
        /// <param name="sender">The source of the event, expected to be a CheckBox.</param>
        /// <param name="e">The RoutedEventArgs that contain the event data.</param>
        /// <remarks>
        /// This method ensures that when a CheckBox in a DataGrid is clicked, the corresponding DataGridRow is selected and the DataGrid<br />
        /// commits the editing of the row. This is particularly useful for scenarios where the click needs visual and functional feedback<br />
        /// to be processed immediately, enhancing interactivity and responsiveness in data manipulation within the DataGrid.
        /// </remarks>
        private void BridgedCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox clickedCheckBox)
            {
                // The handler is attached inside a cell template, so the row is reached through
                // the visual tree rather than through the sender's own properties.
                DataGridRow currentRow = FindAncestor<DataGridRow>(clickedCheckBox);
                if (currentRow != null)
                {
                    // Selecting the row first makes the clicked layer the current selection before
                    // its edit is committed.
                    currentRow.IsSelected = true;
                    DataGrid dataGrid = FindAncestor<DataGrid>(currentRow);
                    if (dataGrid != null)
                    {
                        // Committing the whole row right away pushes the checkbox value into the
                        // bound item; without it the change stays pending in the cell's edit until
                        // the row loses focus.
                        dataGrid.CommitEdit(DataGridEditingUnit.Row, true);
                    }
                }
            }
        }

        /// <summary>
        /// Traverses up the visual tree to find an ancestor of the specified dependency object that is of the specified type.
        /// </summary>
        /// <typeparam name="T">The type of the ancestor dependency object to find, which must inherit from DependencyObject.</typeparam>
        /// <param name="current">The dependency object from which to start the upward traversal in the visual tree.</param>
        /// <returns>
        /// The ancestor of the specified type found in the visual tree, or null if no such ancestor exists.
        /// </returns>
        /// <remarks>
        /// This method is useful for operations that need to access an ancestor control in the visual structure, such as when bridging
        /// commands across components that are not directly related in terms of their visual or logical parentage.
        /// </remarks>
        private static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            // Starting from the element itself means a match on the starting object returns it
            // unchanged; a null start returns null without walking.
            while (current != null)
            {
                if (current is T ancestor)
                {
                    return ancestor;
                }
                // Only visual parents are followed, so elements reachable only through the logical
                // tree are never found.
                current = VisualTreeHelper.GetParent(current);
            }
            return null;
        }
    }
}
