/*
 * Shows a searchable grid of every material in the master materials file, plus three built-in air
 * cavity layers, and returns the one the user picks. LoadMaterials parses each comma-separated row
 * using one of two column layouts, chosen from the fourth field. The rows are sorted by
 * ElementName into _allMaterials, which backs the grid. Typing in the search box sets a filter on
 * that collection's default view. Select or a double-click stores the selected row in
 * SelectedMaterial and closes with DialogResult true.
 */
using UValueCalculator.Classes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization; // Required for number parsing
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace UValueCalculator.Views
{
    public partial class MaterialLibraryWindow : Window
    {
        /// <summary>
        /// Stays null when the file is missing or the read throws, and FilterMaterials returns
        /// early in that case.
        /// </summary>
        private ObservableCollection<MaterialElement> _allMaterials;
        public MaterialElement SelectedMaterial { get; private set; }

        public MaterialLibraryWindow()
        {
            InitializeComponent();
            LoadMaterials();
        }

        private void LoadMaterials()
        {
            // This is the same Material folder path beside the executable that the insulation
            // picker reads.
            string filePath = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Material"), "MasterMaterials.el");

            if (!File.Exists(filePath))
            {
                MessageBox.Show($"Materials file not found at: {filePath}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // _allMaterials and the grid source are assigned only after every row is parsed, so an
            // exception while reading leaves the grid empty.
            try
            {
                // ------------------------------------------------------------------
                // MATERIAL READING LOGIC (Reading logic from .el file)
                // ------------------------------------------------------------------
                var materials = new List<MaterialElement>();
                var lines = File.ReadAllLines(filePath);

                foreach (string str in lines)
                {
                    // Blank lines are skipped before splitting, so trailing empty lines in the
                    // file are harmless.
                    if (string.IsNullOrWhiteSpace(str)) continue;
                    string[] parts = str.Split(',');

                    // Ensure minimum columns exist
                    if (parts.Length < 14) continue;

                    // Skip lines without a numeric index
                    if (!int.TryParse(parts[2], out int indexValue)) continue;

                    MaterialElement item = new MaterialElement();
                    item.Index = indexValue;
                    item.ElementType = parts[1];
                    // A number in the fourth field marks the layout where the name is in the first
                    // field and every later value sits one place to the left. For example
                    // "Brick,Masonry,5,0.77,..." gives ElementName Brick and Conductivity 0.77,
                    // while "Group,Insulation,5,Board,0.035,..." takes Board as the name and 0.035
                    // as conductivity. A name that itself parses as a number is therefore read as
                    // the first layout.
                    bool isNumericLayout = double.TryParse(parts[3], NumberStyles.Any, CultureInfo.InvariantCulture, out _);

                    if (isNumericLayout)
                    {
                        // OLD/ALT FORMAT: parts[3] is Lambda
                        item.ElementName = parts[0];
                        // This layout has no separate description column, so the name is reused.
                        item.Description = parts[0];
                        item.Conductivity = ParseNullableDouble(parts, 3);
                        item.NonBridgeWidth = ParseNullableDouble(parts, 4);
                        item.NonBridgeHeight = ParseNullableDouble(parts, 5);
                        item.Thickness = ParseNullableDouble(parts, 6);
                        item.Density = ParseNullableDouble(parts, 7);
                        item.ThermalResistance = ParseNullableDouble(parts, 8);
                        item.BridgeName = parts.Length > 9 ? parts[9] : "";
                        item.BridgeWidth = ParseNullableDouble(parts, 10);
                        item.BridgeConductivity = ParseNullableDouble(parts, 11);
                        item.BridgeResistance = ParseNullableDouble(parts, 12);
                        // One column earlier than the name layout's 14; a row that stops short
                        // gives null.
                        item.SpecificHeatCapacity = parts.Length > 13 ? ParseNullableDouble(parts, 13) : null;
                    }
                    else
                    {
                        // MASTER FORMAT: parts[3] is Name
                        item.ElementName = parts[3];
                        // In this layout the first field is not stored, whereas the insulation
                        // picker keeps it as ElementName; Description again equals the name.
                        item.Description = parts[3];
                        item.Conductivity = ParseNullableDouble(parts, 4);
                        item.NonBridgeWidth = ParseNullableDouble(parts, 5);
                        item.NonBridgeHeight = ParseNullableDouble(parts, 6);
                        item.Thickness = ParseNullableDouble(parts, 7);
                        item.Density = ParseNullableDouble(parts, 8);
                        item.ThermalResistance = ParseNullableDouble(parts, 9);
                        item.BridgeName = parts.Length > 10 ? parts[10] : "";
                        item.BridgeWidth = ParseNullableDouble(parts, 11);
                        item.BridgeConductivity = ParseNullableDouble(parts, 12);
                        item.BridgeResistance = ParseNullableDouble(parts, 13);
                        // This field needs a fifteenth column, so a row of exactly fourteen fields
                        // leaves it null.
                        item.SpecificHeatCapacity = parts.Length > 14 ? ParseNullableDouble(parts, 14) : null;
                    }

                    materials.Add(item);
                }
                // ------------------------------------------------------------------

                // --- Add air layer types at runtime ---
                if (materials != null)
                {
                    // The three air cavity layers are appended after parsing, so they are listed
                    // even if the file has none, and they are sorted in with the file rows. They
                    // share thickness and conductivity and differ only in ThermalResistance (0.18,
                    // 0.09, 0.0). Index is left at its default, and BridgeName stays null, which
                    // the search filter allows for.
                    materials.Add(new MaterialElement
                    {
                        ElementName = "Air Layer Unventilated",
                        Description = "Unventilated Air Cavity",
                        Thickness = 25,
                        ThermalResistance = 0.18,
                        Conductivity = 0.025,
                        ElementType = "Air"
                    });
                    materials.Add(new MaterialElement
                    {
                        ElementName = "Air Layer Slightly Ventilated",
                        Description = "Slightly Ventilated Air Cavity",
                        Thickness = 25,
                        ThermalResistance = 0.09,
                        Conductivity = 0.025,
                        ElementType = "Air"
                    });
                    materials.Add(new MaterialElement
                    {
                        ElementName = "Air Layer Well Ventilated",
                        Description = "Well Ventilated Air Cavity",
                        Thickness = 25,
                        ThermalResistance = 0.0,
                        Conductivity = 0.025,
                        ElementType = "Air"
                    });
                }

                // Populate library directly without filtering by ElementType
                // e.g. "Insulation", "Material", "Masonry", "Timber", etc.
                _allMaterials = new ObservableCollection<MaterialElement>(materials.OrderBy(m => m.ElementName));

                // The grid binds to the collection itself, so the filter FilterMaterials sets on
                // its default view applies to the grid.
                MaterialsGrid.ItemsSource = _allMaterials;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error reading materials file: {ex.Message}", "File Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// The filter is rebuilt on every keystroke.
        /// </summary>
        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            FilterMaterials();
        }

        private void FilterMaterials()
        {
            if (_allMaterials == null) return;

            string searchText = SearchBox.Text.ToLower();
            ICollectionView view = CollectionViewSource.GetDefaultView(_allMaterials);

            // Empty or whitespace-only text removes the filter and shows every row again.
            if (string.IsNullOrWhiteSpace(searchText))
            {
                view.Filter = null;
            }
            else
            {
                // A row matches when the text appears, ignoring case, in ElementName, ElementType
                // or BridgeName; Description is not searched. For example "air" matches the three
                // air layers through their ElementType, and "insul" matches every Insulation row.
                view.Filter = obj =>
                {
                    if (!(obj is MaterialElement m)) return false;
                    return (m.ElementName != null && m.ElementName.AsSpan().Contains(searchText.AsSpan(), StringComparison.CurrentCultureIgnoreCase)) ||
                           (m.ElementType != null && m.ElementType.AsSpan().Contains(searchText.AsSpan(), StringComparison.CurrentCultureIgnoreCase)) ||
                           (m.BridgeName != null && m.BridgeName.AsSpan().Contains(searchText.AsSpan(), StringComparison.CurrentCultureIgnoreCase));
                };
            }
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            // Without a selected row the window stays open and shows a prompt.
            if (MaterialsGrid.SelectedItem is MaterialElement material)
            {
                this.SelectedMaterial = material;
                // On a window shown with ShowDialog this makes ShowDialog return true and closes
                // it; SelectedMaterial is assigned first so it is ready when that call returns.
                this.DialogResult = true;
                this.Close();
            }
            else
            {
                MessageBox.Show("Please select a material from the list.", "Selection Required", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void MaterialsGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Select_Click does not read its event arguments, so null is passed; a double-click
            // with no selected row shows the same prompt.
            Select_Click(sender, null);
        }

        // Local parsing helpers
        private int TryParseInt(string s, int def = 0) => int.TryParse(s, out int v) ? v : def;

        /// <summary>
        /// Like the format check above, this parses with the invariant culture, as the file is
        /// written.
        /// </summary>
        private double? ParseNullableDouble(string[] parts, int index)
        {
            // A missing column or non-numeric text gives null, so a blank field reads as null
            // rather than 0.
            if (index >= parts.Length) return null;

            if (double.TryParse(parts[index], NumberStyles.Any, CultureInfo.InvariantCulture, out double result)) return result;
            return null;
        }
    }
}
