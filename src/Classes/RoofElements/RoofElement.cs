/*
 * Rebuilds a roof's layer list from a built-in table of default layers for each roof construction
 * type. ManageRoofElements edits the roof passed in, or failing that the selected entry's roof,
 * but it always takes the UseDefault flag and the Type from the selected entry. It removes every
 * layer except the two surface resistances, then appends the table layers for that Type, built
 * through Add_Element and stamped with the Type as Category. Finally it moves External Surface
 * Resistance to the end of the list. ElementConfig holds each table row's name, its applicable
 * types and a deferred factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UValueCalculator.Classes.RoofElements
{
    public class RoofElement
    {
        /// <summary>
        /// SetRoofType writes RoofType through this private property, which ManageRoofElements does
        /// not use; that method finds its roof through its parameter or CurrentData.
        /// </summary>
        private URoof Roof { get; set; }
        public void SetRoofType(URoof.RoofTypes type) => Roof.RoofType = type;

        /// <summary>
        /// Unlike the floor version, this method is public. Arguments map one-to-one onto UElement:
        /// d to Thickness, Lambda_layer to ThermalConductivity, Lambda_Bridge to
        /// BridgeConductivity, fraction to BridgePortion, p to Density, c to HeatFlow, and R_layer
        /// and R_Bridge to the two resistances. No resistance is derived here; the table supplies
        /// them, e.g. Mineral wool 170/1000/0.044 ≈ 3.864 and XPS 200/1000/0.03 ≈ 6.667.
        /// </summary>
        public UElement Add_Element(bool isBridged, string Name, string Category, double d, double Lambda_layer,
            double Lambda_Bridge, double fraction, double p, double c, double R_layer, double R_Bridge) =>
            new UElement
            {
                IsBridged = isBridged, Name = Name, Category = Category,
                Thickness = d, ThermalConductivity = Lambda_layer, BridgeConductivity = Lambda_Bridge,
                BridgePortion = fraction, Density = p, HeatFlow = c,
                ThermalResistance = R_layer, BridgeResistance = R_Bridge
            };

        /// <summary>
        /// A targetRoof, when given, is edited instead of the selected entry's roof. A selected
        /// entry is still required, and its UseDefault and Type decide which layers are added, so a
        /// targetRoof is filled with the selected entry's defaults.
        /// </summary>
        public void ManageRoofElements(URoof targetRoof = null)
        {
            // The null check allows a selected entry whose Roof is unset; this then falls through
            // to the early return below.
            var roof = targetRoof ?? CurrentData.Instance.SelectedUinfo?.Roof;
            // uInfo is read separately from the roof lookup, so it is needed even when targetRoof
            // supplies the roof.
            var uInfo = CurrentData.Instance.SelectedUinfo;
            // DoCalcNow is cleared before the roof null check, so an entry with no roof still has
            // the flag turned off even though nothing else changes. The floor method instead
            // returns first.
            if (uInfo is not null)
                uInfo.DoCalcNow = false;
            // Returning here skips every list change; with a null uInfo nothing at all is
            // modified.
            if (roof is null || uInfo is null) return;

            // Remove all elements except External and Internal Surface Resistance
            for (int i = roof.Elements.Count - 1; i >= 0; i--)
            {
                // The backward loop keeps the remaining indices valid while removing. Only the two
                // surface resistance names, matched exactly and case-sensitively, survive, and
                // they keep their original order.
                string name = roof.Elements[i].Name;
                if (name != "External Surface Resistance" && name != "Internal Surface Resistance")
                    roof.Elements.RemoveAt(i);
            }

            // Default layers, grouped by roof Type string and appended in the order listed. Some
            // names recur across groups (Roof space, Vapour control layer, PU insulation) but do
            // not clash, because each row applies to one type and every name within a group is
            // distinct. Repeated materials can carry different numbers, e.g. Roof space has a
            // resistance of 0.2 under Pitched Roof Insulated Ceiling and 0.160 under the
            // slope-with-flat-ceiling group. Bridged rows set IsBridged together with a bridge
            // conductivity and fraction, such as 0.130 and 0.09 for Mineral wool quilt.
            var elementConfigs = new List<ElementConfig>
            {
                // Pitched Roof Insulated Ceiling
                new ElementConfig("Plasterboard", new List<string> { "Pitched Roof Insulated Ceiling" },
                    () => Add_Element(false, "Plasterboard", "", 12.5, 0.21, 0, 0, 700, 1000, 0.06, 0)),
                new ElementConfig("Mineral wool quilt", new List<string> { "Pitched Roof Insulated Ceiling" },
                    () => Add_Element(true, "Mineral wool quilt", "", 100, 0.044, 0.130, 0.09, 12, 1030, 2.273, 0.769)),
                new ElementConfig("Mineral wool", new List<string> { "Pitched Roof Insulated Ceiling" },
                    () => Add_Element(false, "Mineral wool", "", 170, 0.044, 0, 0, 12, 1030, 3.864, 0)),
                new ElementConfig("Roof space", new List<string> { "Pitched Roof Insulated Ceiling" },
                    () => Add_Element(false, "Roof space", "", 0, 0.200, 0, 0, 1, 1000, 0.2, 0)),

                // Pitched Roof Insulated Slope
                new ElementConfig("Plasterboard-s", new List<string> { "Pitched Roof Insulated Slope" },
                    () => Add_Element(false, "Plasterboard-s", "", 12.5, 0.21, 0, 0, 700, 1000, 0.06, 0)),
                new ElementConfig("Insulation board / rafters", new List<string> { "Pitched Roof Insulated Slope" },
                    () => Add_Element(true, "Insulation board / rafters", "", 150, 0.022, 0.130, 0.080, 20, 1030, 6.818, 1.154)),
                new ElementConfig("Air layer ventilated-p", new List<string> { "Pitched Roof Insulated Slope" },
                    () => Add_Element(false, "Air layer ventilated-p", "", 50, 0.100, 0, 0, 1, 1000, 0.000, 0)),
                new ElementConfig("Sarking Felt", new List<string> { "Pitched Roof Insulated Slope" },
                    () => Add_Element(false, "Sarking Felt", "", 1, 0.230, 0, 0, 1100, 1000, 0.000, 0)),
                new ElementConfig("Air layer ventilated2", new List<string> { "Pitched Roof Insulated Slope" },
                    () => Add_Element(false, "Air layer ventilated2", "", 25, 0.100, 0, 0, 1, 1000, 0.000, 0)),
                new ElementConfig("Tiles (clay)", new List<string> { "Pitched Roof Insulated Slope" },
                    () => Add_Element(false, "Tiles (clay)", "", 15, 1.000, 0, 0, 2000, 800, 0.000, 0)),

                // Pitched Roof Insulated Slope flat Ceiling
                new ElementConfig("Plasterboard-f", new List<string> { "Pitched Roof Insulated Slope flat Ceiling" },
                    () => Add_Element(false, "Plasterboard-f", "", 12.5, 0.21, 0, 0, 700, 1000, 0.06, 0)),
                new ElementConfig("Roof space", new List<string> { "Pitched Roof Insulated Slope flat Ceiling" },
                    () => Add_Element(false, "Roof space", "", 0, 0.160, 0, 0, 1, 1000, 0.160, 0)),
                new ElementConfig("insulation board below rafters", new List<string> { "Pitched Roof Insulated Slope flat Ceiling" },
                    () => Add_Element(false, "insulation board below rafters", "", 50, 0.025, 0, 0, 20, 1030, 1.732, 0)),
                new ElementConfig("insulation board / rafters", new List<string> { "Pitched Roof Insulated Slope flat Ceiling" },
                    () => Add_Element(true, "insulation board / rafters", "", 120, 0.025, 0.140, 0.08, 20, 1030, 4.157, 0.742)),

                // Flat Roof Insulation between Timber joists
                new ElementConfig("Plasterboard-Joists", new List<string> { "Flat Roof Insulation between Timber joists" },
                    () => Add_Element(false, "Plasterboard-Joists", "", 12.5, 0.21, 0, 0, 700, 1000, 0.06, 0)),
                new ElementConfig("Vapour control layer", new List<string> { "Flat Roof Insulation between Timber joists" },
                    () => Add_Element(false, "Vapour control layer", "", 0, 0.000, 0, 0, 0, 0, 0.000, 0)),
                new ElementConfig("Insulation / joists", new List<string> { "Flat Roof Insulation between Timber joists" },
                    () => Add_Element(true, "Insulation / joists", "", 150, 0.04, 0.130, 0.09, 12, 1030, 3.75, 1.154)),
                new ElementConfig("Timber decking", new List<string> { "Flat Roof Insulation between Timber joists" },
                    () => Add_Element(false, "Timber decking", "", 12, 0.13, 0, 0, 500, 1600, 0.092, 0)),
                new ElementConfig("felt", new List<string> { "Flat Roof Insulation between Timber joists" },
                    () => Add_Element(false, "felt", "", 6, 0.20, 0, 0, 1100, 1000, 0.030, 0)),

                // Flat Roof Insulation between Steel beams
                new ElementConfig("Plasterboard ceiling", new List<string> { "Flat Roof Insulation between Steel beams" },
                    () => Add_Element(false, "Plasterboard ceiling", "", 15, 0.210, 0, 0, 700, 1000, 0.071, 0)),
                new ElementConfig("Vapour control layer-", new List<string> { "Flat Roof Insulation between Steel beams" },
                    () => Add_Element(false, "Vapour control layer-", "", 0, 0.000, 0, 0, 0, 0, 0.000, 0)),
                new ElementConfig("insulation / steel beams", new List<string> { "Flat Roof Insulation between Steel beams" },
                    () => Add_Element(true, "insulation / steel beams", "", 200, 0.038, 60, 0.1, 20, 1030, 5.263, 0.00333)),
                new ElementConfig("Cement-bonded particleboard", new List<string> { "Flat Roof Insulation between Steel beams" },
                    () => Add_Element(false, "Cement-bonded particleboard", "", 10, 0.23, 0, 0, 1200, 1500, 0.043, 0)),
                new ElementConfig("PU insulation", new List<string> { "Flat Roof Insulation between Steel beams" },
                    () => Add_Element(false, "PU insulation", "", 100, 0.023, 0, 0, 40, 1400, 4.348, 0)),
                new ElementConfig("Breather membrane", new List<string> { "Flat Roof Insulation between Steel beams" },
                    () => Add_Element(false, "Breather membrane", "", 0, 0.000, 0, 0, 0, 0, 0.000, 0)),
                new ElementConfig("Air layer ventilated", new List<string> { "Flat Roof Insulation between Steel beams" },
                    () => Add_Element(false, "Air layer ventilated", "", 50, 0.100, 0, 0, 1, 1000, 0.000, 0)),
                new ElementConfig("Plywood deck", new List<string> { "Flat Roof Insulation between Steel beams" },
                    () => Add_Element(false, "Plywood deck", "", 18, 0.13, 0, 0, 500, 1600, 0.000, 0)),
                new ElementConfig("Aluminium", new List<string> { "Flat Roof Insulation between Steel beams" },
                    () => Add_Element(false, "Aluminium", "", 5, 160, 0, 0, 0, 0, 0.000, 0)),

                // Flat Roof Warm decks
                new ElementConfig("Plasterboard Ceiling", new List<string> { "Flat Roof Warm decks" },
                    () => Add_Element(false, "Plasterboard Ceiling", "", 15, 0.21, 0, 0, 700, 1000, 0.071, 0)),
                new ElementConfig("Air layer unventilated / joists", new List<string> { "Flat Roof Warm decks" },
                    () => Add_Element(true, "Air layer unventilated / joists", "", 100, 0.16, 0.130, 0.09, 1, 1000, 0.16, 0.769)),
                new ElementConfig("OSB roof deck", new List<string> { "Flat Roof Warm decks" },
                    () => Add_Element(false, "OSB roof deck", "", 19, 0.13, 0, 0, 650, 1000, 0.146, 0)),
                new ElementConfig("Vapour control layer", new List<string> { "Flat Roof Warm decks" },
                    () => Add_Element(false, "Vapour control layer", "", 0, 0.000, 0, 0, 0, 0, 0.000, 0)),
                new ElementConfig("PU insulation", new List<string> { "Flat Roof Warm decks" },
                    () => Add_Element(false, "PU insulation", "", 80, 0.023, 0, 0, 40, 1450, 3.478, 0)),
                new ElementConfig("EPDM", new List<string> { "Flat Roof Warm decks" },
                    () => Add_Element(false, "EPDM", "", 2, 0.25, 0, 0, 1150, 1000, 0.008, 0)),

                // Flat Roof Inverted
                new ElementConfig("Concrete Deck", new List<string> { "Flat Roof Inverted" },
                    () => Add_Element(false, "Concrete Deck", "", 100, 2.00, 0, 0, 2400, 1000, 0.050, 0)),
                new ElementConfig("membrane", new List<string> { "Flat Roof Inverted" },
                    () => Add_Element(false, "membrane", "", 1, 1.00, 0, 0, 1100, 1000, 0.001, 0)),
                new ElementConfig("XPS", new List<string> { "Flat Roof Inverted" },
                    () => Add_Element(false, "XPS", "", 200, 0.03, 0, 0, 40, 1450, 6.667, 0)),

                // Flat Roof Tapered Insulation Layer
                new ElementConfig("Concrete deck", new List<string> { "Flat Roof Tapered Insulation Layer" },
                    () => Add_Element(false, "Concrete deck", "", 100, 2.00, 0, 0, 2400, 1000, 0.05, 0)),
                new ElementConfig("Insulation", new List<string> { "Flat Roof Tapered Insulation Layer" },
                    () => Add_Element(false, "Insulation", "", 100, 0.03, 0, 0, 30, 1450, 3.333, 0)),
                new ElementConfig("Felt", new List<string> { "Flat Roof Tapered Insulation Layer" },
                    () => Add_Element(false, "Felt", "", 6, 0.2, 0, 0, 1100, 1000, 0.03, 0)),

                // Twin Skin Metal Panel Bracket System
                new ElementConfig("Steel", new List<string> { "Twin Skin Metal Panel Bracket System" },
                    () => Add_Element(false, "Steel", "", 0.60, 50.00, 0, 0, 7800, 450, 0.000, 0)),
                new ElementConfig("Insulation-m", new List<string> { "Twin Skin Metal Panel Bracket System" },
                    () => Add_Element(false, "Insulation-m", "", 130, 0.04, 0, 0, 30, 1030, 3.25, 0)),
                new ElementConfig("Insulation / rail", new List<string> { "Twin Skin Metal Panel Bracket System" },
                    () => Add_Element(true, "Insulation / rail", "", 50, 0.04, 60, 0.102, 30, 1030, 1.25, 0.00083)),
                new ElementConfig("Steel2", new List<string> { "Twin Skin Metal Panel Bracket System" },
                    () => Add_Element(false, "Steel2", "", 0.60, 50.00, 0, 0, 7800, 450, 0.000, 0)),

                // Structural Insulated Panel
                new ElementConfig("SIP - OSB", new List<string> { "Structural Insulated Panel" },
                    () => Add_Element(false, "SIP - OSB", "", 19, 0.13, 0, 0, 650, 1800, 0.146, 0)),
                new ElementConfig("SIP - insulation with timber ", new List<string> { "Structural Insulated Panel" },
                    () => Add_Element(true, "SIP - insulation with timber ", "", 150, 0.025, 0.13, 0.02, 25, 1030, 6, 1.154)),
                new ElementConfig("SIP - OSB-", new List<string> { "Structural Insulated Panel" },
                    () => Add_Element(false, "SIP - OSB-", "", 19, 0.13, 0, 0, 650, 1700, 0.146, 0)),
                new ElementConfig("Air layer ventilated-s", new List<string> { "Structural Insulated Panel" },
                    () => Add_Element(false, "Air layer ventilated-s", "", 50, 0.10, 0, 0, 1, 1000, 0.000, 0)),
                new ElementConfig("roof tiles", new List<string> { "Structural Insulated Panel" },
                    () => Add_Element(false, "roof tiles", "", 12, 1.00, 0, 0, 2000, 800, 0.000, 0)),

                // Internal Intermediate Ceiling
                new ElementConfig("Plasterboard-i", new List<string> { "Internal Intermediate Ceiling" },
                    () => Add_Element(false, "Plasterboard-i", "", 12.5, 0.21, 0, 0, 700, 1000, 0.06, 0)),
                new ElementConfig("Air layer unventilated-i", new List<string> { "Internal Intermediate Ceiling" },
                    () => Add_Element(true, "Air layer unventilated-i", "", 150, 0.160, 0.130, 0.110, 1, 1000, 0.16, 1.154)),
                new ElementConfig("Chipboard flooring-i", new List<string> { "Internal Intermediate Ceiling" },
                    () => Add_Element(false, "Chipboard flooring-i", "", 19, 0.13, 0, 0, 500, 1600, 0.146, 0))
            };

            // If UseDefault is false, or the Type matches no group, nothing is added and only the
            // surviving surface resistances remain.
            foreach (var config in elementConfigs)
            {
                // The name check looks at the current list, including layers added earlier in this
                // loop; a layer already present is kept, not replaced.
                if (uInfo.UseDefault && config.ApplicableTypes.Contains(uInfo.Type) &&
                    !roof.Elements.Any(el => el.Name == config.Name))
                {
                    // Each call builds a fresh UElement from the row's factory.
                    var element = config.CreateElement();
                    // This overrides the empty Category passed to Add_Element, so every added roof
                    // layer records the Type it was chosen for, e.g. "Flat Roof Inverted" for
                    // Concrete Deck, membrane and XPS.
                    element.Category = uInfo.Type;
                    roof.Elements.Add(element);
                }
            }

            // Move External Surface Resistance to last position
            var extSurface = roof.Elements.FirstOrDefault(e => e.Name == "External Surface Resistance");
            // Example for Flat Roof Inverted: [Internal, External] becomes [Internal, External,
            // Concrete Deck, membrane, XPS] and then [Internal, Concrete Deck, membrane, XPS,
            // External]. Only the first External Surface Resistance is moved, and the list is left
            // alone if it is absent or already last.
            if (extSurface != null && roof.Elements.IndexOf(extSurface) != roof.Elements.Count - 1)
            {
                // Remove drops the first matching reference and Add appends that same object, so
                // its values and the other layers' order are kept.
                roof.Elements.Remove(extSurface);
                roof.Elements.Add(extSurface);
            }
        }

        /// <summary>
        /// This row type has the same shape as the floor class's: a name for the duplicate check,
        /// the applicable Type strings, and a factory that runs only when the row is chosen.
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
