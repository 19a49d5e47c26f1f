/*
 * Lets the user pick an insulation material from the master materials file through a two-level
 * tree. On construction the file is parsed, only rows typed Insulation are kept, and they are
 * grouped by ElementName into nodes whose leaves carry the MaterialElement in Tag. Selecting a
 * leaf copies the material, its conductivity and its description into the three Selected
 * properties and shows the lambda. Select closes with DialogResult true only when that lambda is
 * positive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using MaterialElement = UValueCalculator.Classes.MaterialElement;

namespace UValueCalculator.Views
{
    public partial class InsulationMaterialWindow : Window
    {
        /// <summary>
        /// Set together by the tree selection handler and never reset, so after Cancel they still
        /// hold the last leaf selected.
        /// </summary>
        public MaterialElement SelectedMaterial { get; private set; }
        public double SelectedLambda { get; private set; }
        public string SelectedMaterialName { get; private set; }

        public InsulationMaterialWindow()
        {
            InitializeComponent();
            LoadMaterials();
        }

        /// <summary>
        /// Builds a two-level tree: one node per ElementName, with materials sorted by Description beneath
        /// it. A missing file shows an error and leaves the tree empty.
        /// </summary>
        private void LoadMaterials()
        {
            // The file is looked up in a Material folder beside the executable, whatever the
            // current working directory is.
            string filePath = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Material"), "MasterMaterials.el");
            if (!File.Exists(filePath))
            {
                MessageBox.Show("Materials file not found!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Only Insulation rows come back; if reading fails partway, the rows parsed before the
            // failure are still returned.
            var allMaterials = ReadMaterialElements(filePath);
            var insulationItems = new List<TreeItem>();

            // Group by ElementName
            var groups = allMaterials.GroupBy(e => e.ElementName);

            // GroupBy keeps groups in the order their first row appears in the file; only the
            // materials inside each group are sorted.
            foreach (var group in groups)
            {
                var groupNode = new TreeItem { Name = group.Key };
                var sortedMaterials = group.OrderBy(e => e.Description).ToList();

                foreach (var mat in sortedMaterials)
                {
                    // A null conductivity shows as n/a; otherwise at most three decimals are
                    // shown, so 0.04 gives the label "Description (0.04)" and 0.035 gives
                    // "(0.035)".
                    string conductivityStr = mat.Conductivity?.ToString("0.###") ?? "n/a";
                    groupNode.Children.Add(new TreeItem
                    {
                        Name = $"{mat.Description} ({conductivityStr})",
                        Tag = mat
                    });
                }
                insulationItems.Add(groupNode);
            }

            MaterialsTree.ItemsSource = insulationItems;
        }

        // Reads the insulation materials from the .el file
        private static List<MaterialElement> ReadMaterialElements(string filePath)
        {
            var materialElements = new List<MaterialElement>();

            try
            {
                var lines = File.ReadAllLines(filePath);
                foreach (string str in lines)
                {
                    // Fields are plain comma-separated with no quoting, so each value is
                    // identified only by its position.
                    string[] parts = str.Split(',');
                    // Rows with fewer than ten fields are skipped. Columns 10 to 14 are optional:
                    // a ten-field row gets an empty BridgeName and null bridge and heat-capacity
                    // values. A non-numeric index becomes 0 rather than dropping the row.
                    if (parts.Length >= 10)
                    {
                        var materialElement = new MaterialElement
                        {
                            ElementName = parts[0],
                            ElementType = parts[1],
                            Index = TryParseInt(parts[2]),
                            Description = parts[3],
                            Conductivity = ParseNullableDouble(parts[4]),
                            NonBridgeWidth = ParseNullableDouble(parts[5]),
                            NonBridgeHeight = ParseNullableDouble(parts[6]),
                            Thickness = ParseNullableDouble(parts[7]),
                            Density = ParseNullableDouble(parts[8]),
                            ThermalResistance = ParseNullableDouble(parts[9]),
                            BridgeName = parts.Length > 10 ? parts[10] : "",
                            BridgeWidth = ParseNullableDouble(parts, 11),
                            BridgeConductivity = ParseNullableDouble(parts, 12),
                            BridgeResistance = ParseNullableDouble(parts, 13),
                            SpecificHeatCapacity = ParseNullableDouble(parts, 14)
                        };

                        // Exact, case-sensitive comparison, so a row typed "insulation" is left
                        // out.
                        if (materialElement.ElementType == "Insulation")
                        {
                            materialElements.Add(materialElement);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // After the message the list is still returned, holding every row added before the
                // exception.
                MessageBox.Show("Materials file could not be read: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return materialElements;
        }

        private static int TryParseInt(string s, int def = 0) => int.TryParse(s, out int v) ? v : def;

        /// <summary>
        /// A column past the end of the row gives null instead of an index exception.
        /// </summary>
        private static double? ParseNullableDouble(string[] parts, int index)
        {
            if (index >= parts.Length) return null;
            return ParseNullableDouble(parts[index]);
        }

        /// <summary>
        /// Parses with the invariant culture, as the file is written, whatever the system's
        /// decimal separator.
        /// </summary>
        private static double? ParseNullableDouble(string value)
        {
            if (double.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double d)) return d;
            return null;
        }

        private void MaterialsTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Group nodes have no Tag, so selecting one leaves the previous material selection
            // unchanged.
            if (e.NewValue is TreeItem selected && selected.Tag is MaterialElement mat)
            {
                SelectedMaterial = mat;
                // A null conductivity becomes 0, which Select_Click then refuses.
                SelectedLambda = mat.Conductivity ?? 0;
                SelectedMaterialName = mat.Description;
                // Always three decimals here, so 0.04 displays as 0.040.
                LambdaValue.Text = SelectedLambda.ToString("0.000");
            }
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            // A lambda of 0, from a missing conductivity or from no leaf having been chosen, keeps
            // the dialog open.
            if (SelectedLambda > 0)
            {
                this.DialogResult = true;
                this.Close();
            }
            else
            {
                MessageBox.Show("Please select a material with a valid Lambda value.");
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult makes ShowDialog return false and closes the window.
            this.DialogResult = false;
            this.Close();
        }
    }
}
