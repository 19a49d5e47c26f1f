/*
 * Reads a comma-separated materials file into MaterialElement objects and arranges them into a
 * three-level tree. LoadMaterials keeps only suitable rows and picks one of two column layouts per
 * row. It parses every number through ParseNullableDouble. BuildGroupedMaterials then groups that
 * list by ElementName, then ElementType, and puts one leaf MaterialNode per material under its
 * type node.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace UValueCalculator.Classes
{
    public static class MaterialLoader
    {
        // Loads the materials.txt file and returns elements
        public static List<MaterialElement> LoadMaterials(string filePath)
        {
            var materials = new List<MaterialElement>();

            try
            {
                // A missing file yields an empty list, not an exception.
                if (!File.Exists(filePath))
                    return materials;

                var lines = File.ReadAllLines(filePath);
                foreach (var line in lines)
                {
                    var parts = line.Split(',');
                    // Every row past this point has at least 14 fields. So the length checks
                    // against 9 to 13 below always pass, and only column 14 (specific heat
                    // capacity) can be missing.
                    if (parts.Length < 14) continue; // strict count check

                    // Check if third column is index (int)
                    if (!int.TryParse(parts[2], out int index)) continue;

                    var element = new MaterialElement();

                    // Detect if this specific CSV row has the old "Name" format or the new "Code" format
                    bool hasName = double.TryParse(parts[3], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out _);

                    element.Index = index;
                    element.ElementType = parts[1];

                    // For example, a row with 0.77 in column 3 takes this branch: its name comes
                    // from column 0 and its numbers from column 3 on. A row with text in column 3
                    // takes the other branch, which shifts every number one column to the right.
                    if (hasName)
                    {
                        // Old format: 14 columns (Name at 0)
                        element.ElementName = parts[0];
                        element.Conductivity = ParseNullableDouble(parts[3]);
                        element.NonBridgeWidth = ParseNullableDouble(parts[4]);
                        element.NonBridgeHeight = ParseNullableDouble(parts[5]);
                        element.Thickness = ParseNullableDouble(parts[6]);
                        element.Density = ParseNullableDouble(parts[7]);
                        element.ThermalResistance = ParseNullableDouble(parts[8]);
                        element.BridgeName = parts.Length > 9 ? parts[9] : string.Empty;
                        element.BridgeWidth = parts.Length > 10 ? ParseNullableDouble(parts[10]) : (double?)null;
                        element.BridgeConductivity = parts.Length > 11 ? ParseNullableDouble(parts[11]) : (double?)null;
                        element.BridgeResistance = parts.Length > 12 ? ParseNullableDouble(parts[12]) : (double?)null;
                        // Skip description at 13
                        element.SpecificHeatCapacity = parts.Length > 14 ? ParseNullableDouble(parts[14]) : (double?)null;
                    }
                    else
                    {
                        // New format: 14 columns (Name at 3), no Description
                        element.ElementName = parts[3];
                        // In this layout column 13 holds bridge resistance, so both layouts read
                        // specific heat capacity from column 14.
                        element.Conductivity = ParseNullableDouble(parts[4]);
                        element.NonBridgeWidth = ParseNullableDouble(parts[5]);
                        element.NonBridgeHeight = ParseNullableDouble(parts[6]);
                        element.Thickness = ParseNullableDouble(parts[7]);
                        element.Density = ParseNullableDouble(parts[8]);
                        element.ThermalResistance = ParseNullableDouble(parts[9]);
                        element.BridgeName = parts.Length > 10 ? parts[10] : string.Empty;
                        element.BridgeWidth = parts.Length > 11 ? ParseNullableDouble(parts[11]) : (double?)null;
                        element.BridgeConductivity = parts.Length > 12 ? ParseNullableDouble(parts[12]) : (double?)null;
                        element.BridgeResistance = parts.Length > 13 ? ParseNullableDouble(parts[13]) : (double?)null;
                        element.SpecificHeatCapacity = parts.Length > 14 ? ParseNullableDouble(parts[14]) : (double?)null;
                    }

                    // Check if the description is empty and default it to elementName
                    if (string.IsNullOrEmpty(element.Description)) 
                        element.Description = element.ElementName;

                    // Neither branch assigns Description, so the check above always copies
                    // ElementName into it. The tree later uses that value to label and sort
                    // leaves.
                    materials.Add(element);
                }
            }
            catch (Exception ex)
            {
                // An exception is only written to debug output. The caller still gets the list
                // built so far, which is empty if reading the file failed.
                System.Diagnostics.Debug.WriteLine($"Error loading materials: {ex.Message}");
            }

            return materials;
        }

        public static ObservableCollection<MaterialNode> BuildGroupedMaterials(List<MaterialElement> materials)
        {
            var root = new ObservableCollection<MaterialNode>();
            // A null list gives an empty root instead of throwing.
            if (materials == null) return root;

            // Top-level groups are ordered by key with the default string comparer. A null
            // ElementName would be shown as Unknown.
            var byElementName = materials.GroupBy(m => m.ElementName).OrderBy(g => g.Key);
            foreach (var nameGroup in byElementName)
            {
                var elementNode = new MaterialNode(nameGroup.Key ?? "Unknown");

                var byElementType = nameGroup.GroupBy(m => m.ElementType).OrderBy(g => g.Key);
                foreach (var typeGroup in byElementType)
                {
                    var typeNode = new MaterialNode(typeGroup.Key ?? "Generic");

                    foreach (var m in typeGroup.OrderBy(m => m.Description))
                    {
                        // Only leaves have IsElement true and a Material set. Group nodes keep
                        // false and null, which is how a consumer can tell the two apart.
                        var materialNode = new MaterialNode(m.Description, isElement: true, material: m);
                        typeNode.Children.Add(materialNode);
                    }

                    elementNode.Children.Add(typeNode);
                }

                root.Add(elementNode);
            }

            return root;
        }

        /// <summary>
        /// The invariant culture makes the dot the decimal separator on any system locale. Empty or
        /// unparsable text returns null rather than zero, e.g. "" gives null and "0.04" gives 0.04.
        /// </summary>
        private static double? ParseNullableDouble(string value)
        {
            if (double.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double result))
                return result;
            return null;
        }
    }

    public class MaterialNode
    {
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Children starts as an empty observable collection, so nodes can be added at once and
        /// bound views are notified.
        /// </summary>
        public ObservableCollection<MaterialNode> Children { get; set; } = new ObservableCollection<MaterialNode>();
        public MaterialElement Material { get; set; }
        public bool IsElement { get; set; }

        public MaterialNode(string name, bool isElement = false, MaterialElement material = null)
        {
            Name = name;
            IsElement = isElement;
            Material = material;
        }
    }
}
