/*
 * Checks single layers and a layer stack: surface resistances surviving a JSON round trip of a
 * project, a layer's resistance from thickness and conductivity, its lower bound, and the surface
 * resistance used beyond a well-ventilated cavity.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using UValueCalculator.Classes;
using Xunit;

namespace UValueCalculator.Tests
{
    public class LayerTests
    {
        [Fact]
        public void SurfaceLayersKeepTheirResistanceThroughAProjectFile()
        {
            CurrentData.Instance.SelectedUinfo = null;
            var floor = new UFloor();
            floor.Elements.Add(new UElement { Name = "Internal Surface Resistance", Category = "ISA", ThermalResistance = 0.17, IsSurfaceLayer = true });
            floor.Elements.Add(new UElement { Name = "Chipboard", Thickness = 19, ThermalConductivity = 0.13 });
            floor.Elements.Add(new UElement { Name = "External Surface Resistance", Category = "ESA", ThermalResistance = 0.04, IsSurfaceLayer = true });
            var project = new UProj();
            project.SAPUValues.Add(new UValueInfo { Name = "Floor 1", EntityType = UValueInfo.EntityTypes.Floor, Floor = floor });
            // The options with which MainWindow saves and opens a project.
            var options = new JsonSerializerOptions
            {
                WriteIndented = true,
                ReferenceHandler = ReferenceHandler.Preserve,
                NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
            };

            // The project goes to text and back with the saving options. With
            // ReferenceHandler.Preserve the JSON carries $id and $ref markers, so it has to be
            // read with the same options.
            var opened = JsonSerializer.Deserialize<UProj>(JsonSerializer.Serialize(project, options), options);

            var layers = opened.SAPUValues[0].Floor.Elements;
            Assert.Equal(0.17, layers[0].ThermalResistance);
            Assert.Equal(0.04, layers[2].ThermalResistance);
            // Chipboard has no set resistance, so its value comes from thickness in metres over
            // conductivity: 0.019 / 0.13 ≈ 0.1462.
            Assert.Equal(0.019 / 0.13, layers[1].ThermalResistance, 4);
        }

        [Fact]
        public void LayerWithThicknessAndNoConductivityHasNoResistance()
        {
            var layer = new UElement { Thickness = 100, ThermalConductivity = 0.04 };

            // Conductivity is cleared after construction, so the resistance must follow the change
            // and come out as 0 rather than as a division by zero.
            layer.ThermalConductivity = 0;

            Assert.Equal(0, layer.ThermalResistance);
        }

        [Fact]
        public void UnbridgedLayerHasItsOwnResistanceAsLowerBound()
        {
            var layer = new UElement { Thickness = 100, ThermalConductivity = 0.04 };

            // 100 mm at 0.04 gives 0.1 / 0.04 = 2.5; with no bridging, the lower bound is that
            // same value.
            layer.Calculate_rLower();

            Assert.Equal(2.5, layer.RLower, 6);
        }

        [Fact]
        public void SurfaceBeyondAWellVentilatedCavityTakesTheInternalSurfaceResistance()
        {
            CurrentData.Instance.SelectedUinfo = null;
            var calc = new BaseCalculation();
            calc.Elements.Add(new UElement { Name = "Internal Surface Resistance", ThermalResistance = 0.13 });
            calc.Elements.Add(new UElement { Name = "Block", Thickness = 100, ThermalConductivity = 1.13 });
            calc.Elements.Add(new UElement { Name = "Cavity", IsAirLayer = true, Thickness = 50, AirVentilation = "Well Ventilated" });
            calc.Elements.Add(new UElement { Name = "Cladding", Thickness = 20, ThermalConductivity = 0.13 });
            calc.Elements.Add(new UElement { Name = "External Surface Resistance", ThermalResistance = 0.04 });

            calc.CalculationUValue();

            // 0.13 + 0.0885 + 0.13 ≈ 0.3485: the cavity, the cladding and the 0.04 external
            // surface all drop out, and the outer side takes the 0.13 of the internal surface.
            Assert.Equal(0.13 + 0.1 / 1.13 + 0.13, calc.TotalThermalResistance, 6);
        }
    }
}
