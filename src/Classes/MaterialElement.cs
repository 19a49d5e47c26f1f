/*
 * Holds one material row's values as plain settable properties. MaterialLoader fills them from a
 * file, and leaf tree nodes carry them. Numeric properties are nullable, so a blank or unparsable
 * cell stays null instead of becoming zero.
 */
using System;

namespace UValueCalculator.Classes
{
    public class MaterialElement
    {
        public int Index { get; set; }
        public string ElementType { get; set; } = string.Empty;
        public string ElementName { get; set; } = string.Empty;
        public double? Conductivity { get; set; }
        public double? NonBridgeWidth { get; set; }
        public double? NonBridgeHeight { get; set; }
        public double? Thickness { get; set; }
        public double? Density { get; set; }
        public double? ThermalResistance { get; set; }
        public string BridgeName { get; set; } = string.Empty;
        public double? BridgeWidth { get; set; }
        public double? BridgeConductivity { get; set; }
        public double? BridgeResistance { get; set; }
        public string Description { get; set; } = string.Empty;
        public double? SpecificHeatCapacity { get; set; }
    }
}
