/*
 * Rebuilds the layer list of the selected entry's floor from a built-in table of default layers
 * for each floor construction type. ManageFloorElements first strips every layer except the two
 * surface resistances. When the entry's UseDefault flag is set, it then appends each table layer
 * whose type string equals the entry's Type, building each one through Add_Element. Finally it
 * moves External Surface Resistance to the end of the list. ElementConfig pairs a layer name and
 * its types with a factory delegate, so an element is built only when it is actually added.
 */
using System.Linq;
using System.Collections.Generic;
using System;

namespace UValueCalculator.Classes.FlrElements
{
    public class FloorElements
    {
        /// <summary>
        /// This property is separate from the floor that ManageFloorElements edits, which is read
        /// from CurrentData on each call; SetFloorType writes FloorType only through this property.
        /// </summary>
        private UFloor Floor { get; set; }
        public void SetFloorType(UFloor.FloorTypes type) => Floor.FloorType = type;

        /// <summary>
        /// Always acts on the selected entry's floor. Nothing happens if there is no selected
        /// entry, or if it has no Floor.
        /// </summary>
        public void ManageFloorElements()
        {
            // Both values come from the same SelectedUinfo read; the floor is read with ?. so that
            // a null entry gives a null floor instead of throwing.
            var floor = CurrentData.Instance.SelectedUinfo?.Floor;
            var currentUinfo = CurrentData.Instance.SelectedUinfo;
            // Returning here leaves DoCalcNow untouched, so the flag is cleared only when the
            // layer list is actually rebuilt.
            if (floor == null || currentUinfo == null) return;

            // Set to false before any layer is removed or added, and not set back anywhere in this
            // method.
            currentUinfo.DoCalcNow = false;

            // Remove all elements except External and Internal Surface Resistance
            for (int i = floor.Elements.Count - 1; i >= 0; i--)
            {
                // The loop runs from the end so that RemoveAt never shifts an index still to be
                // visited; a forward loop would skip the element that follows each removed one.
                string name = floor.Elements[i].Name;
                // Names are matched exactly and case-sensitively. Both surface resistance layers
                // survive in their existing order, and a list that has neither ends up empty.
                if (name != "External Surface Resistance" && name != "Internal Surface Resistance")
                    floor.Elements.RemoveAt(i);
            }

            // Default layers, grouped by floor Type string and appended in the order listed. Every
            // name in the table is distinct, e.g. Screed, Screed-, Screed-- and Screed with a
            // trailing space. The add step skips any layer whose name is already present, so a
            // repeated name within one type would be added only once. Each lambda defers its
            // Add_Element call until the row is chosen.
            var elementConfigs = new List<ElementConfig>
            {
                // Slab on Ground Floor
                new ElementConfig("Screed",
                    new List<string> { "Slab on Ground Floor" },
                    () => Add_Element(false, "Screed", "", 50, 1.150, 0, 0, 1800, 1000, 0.043, 0)),
                new ElementConfig("insulation",
                    new List<string> { "Slab on Ground Floor" },
                    () => Add_Element(false, "insulation", "", 80, 0.036, 0, 0, 20, 1030, 2.222, 0)),

                // Suspended Timber Floor
                new ElementConfig("Chipboard",
                    new List<string> { "Suspended Timber Floor" },
                    () => Add_Element(false, "Chipboard", "", 19, 0.13, 0, 0, 600, 1600, 0.146, 0)),
                new ElementConfig("insulation / joists",
                    new List<string> { "Suspended Timber Floor" },
                    () => Add_Element(true, "insulation / joists", "", 150, 0.04, 0.13, 0.11, 20, 1030, 3.75, 1.154)),

                // Suspended beam and block Floor
                new ElementConfig("Screed-",
                    new List<string> { "Suspended beam and block Floor" },
                    () => Add_Element(false, "Screed-", "", 65, 1.15, 0, 0, 1800, 1000, 0.057, 0)),
                new ElementConfig("insulation board",
                    new List<string> { "Suspended beam and block Floor" },
                    () => Add_Element(false, "insulation board", "", 50, 0.025, 0, 0, 20, 1400, 2, 0)),
                new ElementConfig("AAC (600 kg/m³)/concrete beams",
                    new List<string> { "Suspended beam and block Floor" },
                    () => Add_Element(true, "AAC (600 kg/m³)/concrete beams", "", 100, 0.18, 1.350, 0.137, 600, 1000, 0.556, 0.0741)),

                // Suspended Concrete beam Floor
                new ElementConfig("floor deck (from numerical analysis",
                    new List<string> { "Suspended Concrete beam Floor" },
                    () => Add_Element(false, "floor deck (from numerical analysis", "", 200, 2.50, 0, 0, 20, 1030, 2.500, 0)),

                // Suspended Precast Concrete Planks
                new ElementConfig("Screed--",
                    new List<string> { "Suspended Precast Concrete Planks" },
                    () => Add_Element(false, "Screed--", "", 65, 1.150, 0, 0, 1800, 1000, 0.057, 0)),
                new ElementConfig("insulation board-",
                    new List<string> { "Suspended Precast Concrete Planks" },
                    () => Add_Element(false, "insulation board-", "", 50, 0.037, 0, 0, 20, 1450, 1.351, 0)),
                new ElementConfig("concrete plank, upper part",
                    new List<string> { "Suspended Precast Concrete Planks" },
                    () => Add_Element(false, "concrete plank, upper part", "", 50, 1.13, 0, 0, 2000, 1000, 0.044, 0)),
                new ElementConfig("concrete plank / air void",
                    new List<string> { "Suspended Precast Concrete Planks" },
                    () => Add_Element(true, "concrete plank / air void", "", 50, 1.13, 0.256, 0.500, 1, 1000, 0.044, 0.256)),
                new ElementConfig("concrete plank, lower part",
                    new List<string> { "Suspended Precast Concrete Planks" },
                    () => Add_Element(false, "concrete plank, lower part", "", 50, 1.13, 0, 0, 2000, 1000, 0.044, 0)),

                // Suspended Composite steel and Concrete
                new ElementConfig("Screed ",
                    new List<string> { "Suspended Composite steel and Concrete" },
                    () => Add_Element(false, "Screed ", "", 65, 1.15, 0, 0, 1800, 1000, 0.057, 0)),
                new ElementConfig("profile steel sheet+insulation",
                    new List<string> { "Suspended Composite steel and Concrete" },
                    () => Add_Element(false, "profile steel sheet+insulation", "", 150, 2.5, 0, 0, 40, 1450, 2.500, 0)),

                // Suspended Steel Joists, Insulation between
                new ElementConfig("Plywood decking",
                    new List<string> { "Suspended Steel Joists, Insulation between" },
                    () => Add_Element(false, "Plywood decking", "", 19, 0.13, 0, 0, 500, 1600, 0.146, 0)),
                new ElementConfig("Insulation / joists-",
                    new List<string> { "Suspended Steel Joists, Insulation between" },
                    () => Add_Element(true, "Insulation / joists-", "", 150, 0.04, 50, 0.0058, 15, 1030, 3.75, 0.003)),

                // Suspended Steel Joists, Insulation above only
                new ElementConfig("Plywood flooring-",
                    new List<string> { "Suspended Steel Joists, Insulation above only" },
                    () => Add_Element(false, "Plywood flooring-", "", 19, 0.13, 0, 0, 500, 1600, 0.146, 0)),
                new ElementConfig("PU insulation",
                    new List<string> { "Suspended Steel Joists, Insulation above only" },
                    () => Add_Element(false, "PU insulation", "", 60, 0.023, 0, 0, 30, 1400, 2.609, 0)),
                new ElementConfig("Air layer unventilated",
                    new List<string> { "Suspended Steel Joists, Insulation above only" },
                    () => Add_Element(true, "Air layer unventilated", "", 150, 2.3, 50, 0.0028, 1, 1000, 0.23, 0.003)),

                // Exposed floor
                new ElementConfig("chipboard flooring-",
                    new List<string> { "Exposed floor" },
                    () => Add_Element(false, "chipboard flooring-", "", 19, 0.13, 0, 0, 500, 1600, 0.146, 0)),
                new ElementConfig("insulation between joists",
                    new List<string> { "Exposed floor" },
                    () => Add_Element(true, "insulation between joists", "", 150, 0.04, 0.13, 0.11, 20, 1030, 3.75, 1.154)),
                new ElementConfig("Plasterboard-",
                    new List<string> { "Exposed floor" },
                    () => Add_Element(false, "Plasterboard-", "", 12.5, 0.21, 0, 0, 700, 1000, 0.06, 0)),
                new ElementConfig("Unheated space - garage",
                    new List<string> { "Exposed floor" },
                    () => Add_Element(false, "Unheated space - garage", "", 0, 0.33, 0, 0, 1, 1000, 0.33, 0)),

                // Internal Intermediate Floor
                new ElementConfig("Chipboard- I",
                    new List<string> { "Internal Intermediate Floor" },
                    () => Add_Element(false, "Chipboard- I", "", 19, 0.13, 0, 0, 500, 1600, 0.146, 0)),
                new ElementConfig("Air layer unventilated-",
                    new List<string> { "Internal Intermediate Floor" },
                    () => Add_Element(true, "Air layer unventilated-", "", 150, 2.3, 0.130, 0.110, 1, 1000, 0.23, 1.154)),
                new ElementConfig("Plasterboard-I",
                    new List<string> { "Internal Intermediate Floor" },
                    () => Add_Element(false, "Plasterboard-I", "", 12.5, 0.21, 0, 0, 700, 1000, 0.06, 0))
            };

            // Layers are appended after the surviving surface resistances. If UseDefault is false,
            // or the Type matches no group, nothing is added and only the surface resistances
            // remain.
            foreach (var config in elementConfigs)
            {
                // Type must equal a group string exactly; for example, "Exposed floor" selects its
                // four layers. The Any check compares names only, so a layer already present is
                // kept as it is rather than replaced.
                if (currentUinfo.UseDefault && config.ApplicableTypes.Contains(currentUinfo.Type) &&
                    !floor.Elements.Any(el => el.Name == config.Name))
                {
                    // Each call runs the factory and so builds a new UElement. Its Category stays
                    // the empty string passed in, unlike roof layers, which receive the roof Type.
                    floor.Elements.Add(config.CreateElement());
                }
            }

            // Move External Surface Resistance to last position
            var extSurface = floor.Elements.FirstOrDefault(e => e.Name == "External Surface Resistance");
            // Example for Slab on Ground Floor: survivors [Internal, External] plus Screed and
            // insulation give [Internal, External, Screed, insulation], and moving External gives
            // [Internal, Screed, insulation, External]. Only the first element with that name is
            // moved, and nothing happens if it is absent or already last.
            if (extSurface != null && floor.Elements.IndexOf(extSurface) != floor.Elements.Count - 1)
            {
                // Remove takes out the first matching reference and Add appends that same object,
                // so its values and the other elements' relative order are kept.
                floor.Elements.Remove(extSurface);
                floor.Elements.Add(extSurface);
            }
        }

        /// <summary>
        /// Copies its arguments one-to-one onto a new UElement: d to Thickness, the two lambdas to
        /// ThermalConductivity and BridgeConductivity, fraction to BridgePortion, p to Density, c
        /// to HeatFlow, and the two R values to ThermalResistance and BridgeResistance. Resistances
        /// are taken as given, not computed. In the table they follow d/1000/λ, e.g. 80/1000/0.036
        /// = 2.222 for insulation, and a bridge of 150/1000/0.13 ≈ 1.154 for insulation / joists.
        /// </summary>
        private UElement Add_Element(bool isBridged, string Name, string Category, double d, double Lambda_layer,
            double Lambda_Bridge, double fraction, double p, double c, double R_layer, double R_Bridge) =>
            new UElement
            {
                IsBridged = isBridged, Name = Name, Category = Category,
                Thickness = d, ThermalConductivity = Lambda_layer, BridgeConductivity = Lambda_Bridge,
                BridgePortion = fraction, Density = p, HeatFlow = c,
                ThermalResistance = R_layer, BridgeResistance = R_Bridge
            };

        /// <summary>
        /// An immutable table row holding the layer name used by the duplicate check, the Type
        /// strings it applies to (one per row here), and a factory that builds the element on
        /// demand.
        /// </summary>
        private class ElementConfig
        {
            public string Name { get; }
            public List<string> ApplicableTypes { get; }
            public Func<UElement> CreateElement { get; }

            public ElementConfig(string name, List<string> applicableTypes, Func<UElement> createElement)
            {
                Name = name;
                ApplicableTypes = applicableTypes;
                CreateElement = createElement;
            }
        }
    }
}
