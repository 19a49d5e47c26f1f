/*
 * Keeps a basement's list of construction layers in step with the selected record's settings.
 * HandleBasementDefaults binds the record's Basement (creating one if absent) and caches it, so it
 * must run before SetBasementType or ManageBasementElements. When defaults are on,
 * ManageBasementElements strips every layer except the two surface resistances, then runs
 * ManageElement over a fixed table of layers. Each layer is added or removed by its heated or
 * unheated flag and the basement's wall and floor switches. Finally, External Surface Resistance
 * is moved to the end of the list.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace UValueCalculator.Classes.BasElemenets
{
    public class BElements
    {
        /// <summary>
        /// Set only by HandleBasementDefaults; it is the same object as the selected record's
        /// Basement, which ManageElement reads directly.
        /// </summary>
        private Basement Basement { get; set; }



        /// <summary>
        /// Requires HandleBasementDefaults to have run first, since Basement starts unset.
        /// </summary>
        public void SetBasementType(Basement.BasementTypes type)
        {
            Basement.BasementType = type;

        }



        public void HandleBasementDefaults()
        {
            var uInfo = CurrentData.Instance.SelectedUinfo;
            if (uInfo == null) return;

            // Cleared here and again in ManageElement while fields and layers change.
            uInfo.DoCalcNow = false;

            // Reuses an existing basement so user values survive, and writes it back so later
            // reads through the record find the same instance.
            Basement = uInfo.Basement ?? new Basement();
            uInfo.Basement = Basement;

            if (uInfo.UseDefault)
            {
                Basement.GroundType = "Clay/Silt";
                Basement.ExposedPerimeter = 100.0;
                Basement.FloorArea = 10.0;
                Basement.WallThickness = 300.0;

                Basement.AveDepth = 2.5;
                Basement.Rse = 0.04;
                Basement.LambdaGround = 1.5;

                Basement.ExposedPerimeter = 100.0;
                Basement.FloorArea = 10.0;
            }
        }

        /// <summary>
        /// Removes before adding, so with defaults on the layer set is rebuilt from scratch on each
        /// call.
        /// </summary>
        public void ManageBasementElements()
        {
            // Remove non-standard elements; without defaults the user's layers stay, as ManageElement
            // then adds nothing back.
            for (int i = Basement.Elements.Count - 1; i >= 0; i--)
            {
                // Walks backwards so RemoveAt does not shift entries not yet visited.
                string name = Basement.Elements[i].Name;
                if (CurrentData.Instance.SelectedUinfo?.UseDefault == true &&
                    name != "External Surface Resistance" && name != "Internal Surface Resistance")
                {
                    Basement.Elements.RemoveAt(i);
                }
            }

            // Define all manageable elements
            var elementConfigs = new List<ElementConfig>
            {
                new ElementConfig("screed",
                    [false, "screed", "Basement", 75, 1.2, 0, 0, 1800, 1000, 0.062, 0],
                    requiresIncludeFloor: true),

                new ElementConfig("insulation board",
                    [false, "insulation board", "Basement", 50, 0.038, 0, 0, 20, 1030, 1.316, 0],
                    requiresIncludeFloor: true),

                new ElementConfig("Plasterboard",
                    [false, "Plasterboard", "Basement", 12.5, 0.21, 0, 0, 700, 1000, 0.06, 0],
                    requiresIncludeWalls: true),

                new ElementConfig("Vapour control Layer",
                    [false, "Vapour control Layer", "Basement", 0, 0, 0, 0, 0, 0, 0, 0],
                    requiresIncludeWalls: true),

                new ElementConfig("insulation between battens",
                    [true, "insulation between battens", "Basement", 60, 0.04, 0.13, 0.118, 20, 1030, 1.5, 0.462],
                    requiresIncludeWalls: true),

                new ElementConfig("masonry",
                    [false, "masonry", "Basement", 200, 1.21, 0, 0, 2000, 1000, 0.165, 0],
                    requiresIncludeWalls: true),

                new ElementConfig("Chipboard flooring",
                    [false, "Chipboard flooring", "Basement", 19, 0.13, 0, 0, 600, 1600, 0.146, 0],
                    isUnheated: true),

                new ElementConfig("joists / airspace",
                    [true, "joists / airspace", "Basement", 50, 0.221, 0.13, 0.11, 1, 1000, 0.221, 0.385],
                    isUnheated: true),

                new ElementConfig("joists / insulation",
                    [true, "joists / insulation", "Basement", 100, 0.04, 0.13, 0.11, 20, 1030, 2.5, 0.769],
                    isUnheated: true),

                new ElementConfig("plasterboard-",
                    [false, "plasterboard-", "Basement", 12.5, 0.21, 0, 0, 700, 1000, 0.06, 0],
                    isUnheated: true)
            };
            // Process each element
            foreach (var config in elementConfigs)
            {
                // Table order is add order, so default layers appear in the order listed.
                ManageElement(config);
            }
            // Special handling for External Surface Resistance
            var extSurfResistance = Basement.Elements.FirstOrDefault(e => e.Name == "External Surface Resistance");
            // Surface resistances survive the purge above and new layers are appended after them,
            // so this keeps the external one last.
            if (extSurfResistance != null &&
                Basement.Elements.IndexOf(extSurfResistance) != Basement.Elements.Count - 1)
            {
                Basement.Elements.Remove(extSurfResistance);
                Basement.Elements.Add(extSurfResistance);
            }
        }

        /// <summary>
        /// Does nothing unless defaults are on; the add and remove conditions can never both be
        /// true.
        /// </summary>
        private void ManageElement(ElementConfig config)
        {
            var uInfo = CurrentData.Instance.SelectedUinfo;
            var basement = uInfo?.Basement;
            if (basement == null || uInfo == null) return;

            uInfo.DoCalcNow = false;

            // Matching is by exact name, so a renamed layer is treated as absent.
            bool elementExists = basement.Elements.Any(el => el.Name == config.Name);

            // Any other value, including null, counts as unheated.
            bool isHeated = uInfo.Type == "Heated";

            if (uInfo.UseDefault)
            {
                // A heated basement with walls included and floor excluded gets Plasterboard but
                // not screed, and never Chipboard flooring. An unheated one gets only the four
                // layers flagged unheated.
                bool addLayer = (isHeated && !config.IsUnheated &&
                               (!config.RequiresIncludeWalls || basement.IncludeWalls) &&
                               (!config.RequiresIncludeFloor || basement.IncludeFloor)) ||
                               (!isHeated && config.IsUnheated);

                if (addLayer && !elementExists)
                {
                    basement.Elements.Add(Add_Element(config.AddParameters));
                    return;
                }

                // The first test removes heated layers from unheated basements and unheated layers
                // from heated ones.
                bool removeLayer = isHeated == config.IsUnheated ||
                                  (isHeated && config.RequiresIncludeWalls && !basement.IncludeWalls) ||
                                  (isHeated && config.RequiresIncludeFloor && !basement.IncludeFloor);
                if (removeLayer && elementExists)
                {
                    var elementToRemove = basement.Elements.FirstOrDefault(el => el.Name == config.Name);
                    if (elementToRemove != null) basement.Elements.Remove(elementToRemove);
                }
            }
        }
        private UElement Add_Element(params object[] parameters) => new()
        {
            IsBridged = (bool)parameters[0],
            Name = (string)parameters[1],
            Category = (string)parameters[2],
            Thickness = Convert.ToDouble(parameters[3]),
            ThermalConductivity = Convert.ToDouble(parameters[4]),
            BridgeConductivity = Convert.ToDouble(parameters[5]),
            BridgePortion = Convert.ToDouble(parameters[6]),
            Density = Convert.ToDouble(parameters[7]),
            HeatFlow = Convert.ToDouble(parameters[8]),
            ThermalResistance = Convert.ToDouble(parameters[9]),
            BridgeResistance = Convert.ToDouble(parameters[10])
        };
        /// <summary>
        /// One row of the default layer table, consumed only by ManageElement.
        /// </summary>
        private class ElementConfig
        {
            public string Name { get; }
            public bool RequiresIncludeWalls { get; }
            public bool RequiresIncludeFloor { get; }
            public bool IsUnheated { get; }
            public object[] AddParameters { get; }

            /// <summary>
            /// All flags default to false, so a row without flags is added to any heated basement
            /// regardless of the wall and floor switches.
            /// </summary>
            public ElementConfig(string name, object[] addParams,
                bool requiresIncludeWalls = false,
                bool requiresIncludeFloor = false,
                bool isUnheated = false)
            {
                Name = name;
                AddParameters = addParams;
                RequiresIncludeWalls = requiresIncludeWalls;
                RequiresIncludeFloor = requiresIncludeFloor;
                IsUnheated = isUnheated;
            }
        }
    }
}
