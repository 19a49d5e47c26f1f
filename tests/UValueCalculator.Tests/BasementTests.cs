/*
 * xUnit tests for the basement. They check the heated floor result against the ground formulas for
 * narrow and wide floors, the resistance correction, and the unheated basement's air and wall
 * terms. They also check the view model's layer handling and its BRE defaults. Every test shares
 * CurrentData.Instance and sets SelectedUinfo itself, because a selected entry with DoCalcNow
 * false stops CalculationUValue from changing the result. HeatedBasementWithFloorLayers builds the
 * common case: two layers between the surface resistances, clay/silt ground, a 100 m² floor, a 40
 * m perimeter, 2 m depth and a 300 mm wall.
 */
using System.Linq;
using UValueCalculator.Classes;
using UValueCalculator.Classes.BasElemenets;
using UValueCalculator.ViewModels;
using Xunit;

namespace UValueCalculator.Tests
{
    public class BasementTests
    {
        private static Basement HeatedBasementWithFloorLayers()
        {
            var basement = new Basement();
            basement.Elements.Add(new UElement { Name = "Internal Surface Resistance", ThermalResistance = 0.17 });
            basement.Elements.Add(new UElement { Name = "Screed", Thickness = 65, ThermalConductivity = 1.15 });
            basement.Elements.Add(new UElement { Name = "PIR board", Thickness = 100, ThermalConductivity = 0.035 });
            basement.Elements.Add(new UElement { Name = "External Surface Resistance", ThermalResistance = 0.04 });
            basement.BasementType = Basement.BasementTypes.Heated;
            basement.IncludeFloor = true;
            basement.GroundType = "Clay/Silt";
            basement.ExposedPerimeter = 40;
            basement.FloorArea = 100;
            basement.AveDepth = 2;
            basement.WallThickness = 300;
            return basement;
        }

        [Fact]
        public void HeatedBasementFloorFollowsTheGroundFormula()
        {
            CurrentData.Instance.SelectedUinfo = null;

            var basement = HeatedBasementWithFloorLayers();

            // Total resistance with the thicknesses in metres: 0.17 + 0.0565 + 2.8571 + 0.04 ≈
            // 3.124 m²K/W.
            double r = 0.17 + 0.065 / 1.15 + 0.1 / 0.035 + 0.04;
            // B' = A / (0.5 P) = 100 / 20 = 5 m.
            double bDash = 100 / (0.5 * 40);
            // Uses the 1.5 conductivity that the user-defined case below replaces, plus the 300 mm
            // wall as 0.3 m: 1.5 × 3.124 + 0.3 ≈ 4.986 m.
            double zDash = 1.5 * r + 0.3;
            // 4.986 + 1 = 5.986 is at least B' = 5, so the narrow-floor form applies. This asserts
            // the branch that the next line checks.
            Assert.True(zDash + 0.5 * 2 >= bDash);
            // U = 1.5 / (0.457 × 5 + 5.986) ≈ 0.181, compared to six decimals.
            Assert.Equal(1.5 / (0.457 * bDash + zDash + 0.5 * 2), basement.UValue, 6);

            // A wide floor takes the logarithmic form, a U-value with no surface resistance taken off.
            basement.FloorArea = 400;
            basement.ExposedPerimeter = 20;
            // B' becomes 400 / 10 = 40, now larger than 5.986.
            bDash = 400 / (0.5 * 20);
            Assert.True(zDash + 0.5 * 2 < bDash);
            // 2 × 1.5 / (π × 40) × ln(1 + 125.66 / 5.986) ≈ 0.0738.
            Assert.Equal(2 * 1.5 / (System.Math.PI * bDash) * System.Math.Log(1 + System.Math.PI * bDash / (zDash + 0.5 * 2)), basement.UValue, 6);

            // A user-defined ground takes its own conductivity at once.
            basement.GroundType = "User Defined";
            basement.LambdaGround = 1.0;
            // Only the conductivity term changes: 1.0 × 3.124 + 0.3 ≈ 3.424, while B' stays at 40.
            zDash = 1.0 * r + 0.3;
            Assert.Equal(2 * 1.0 / (System.Math.PI * bDash) * System.Math.Log(1 + System.Math.PI * bDash / (zDash + 0.5 * 2)), basement.UValue, 6);
        }

        [Fact]
        public void CorrectionChangesTheLayerResistanceAndUnheatedBasementFollowsAirChangesAndFloorHeight()
        {
            CurrentData.Instance.SelectedUinfo = null;
            var basement = HeatedBasementWithFloorLayers();
            double heated = basement.UValue;
            double r = basement.TotalThermalResistance;
            // With the correction switched on and its delta left at its initial value, the U-value
            // must not move.
            basement.UValueCorrection = true;
            Assert.Equal(heated, basement.UValue, 10);
            basement.UValueCorrectionDelta = -0.5;
            // A delta of -0.5 lowers the layer resistance from r to r - 0.5, so the U-value rises
            // by the change in 1/r.
            Assert.Equal(heated + 1 / (r - 0.5) - 1 / r, basement.UValue, 10);
            basement.UValueCorrection = false;

            basement.BasementType = Basement.BasementTypes.Unheated;
            // The area and the weighted resistance are read once, while the basement is unheated.
            double area = basement.FloorArea, w = basement.WeightedAverageResistance;
            // The basement's own conductance: what stands in series with the floor path 1/(A/R).
            double Total() => 1 / (1 / (basement.UValue * area) - w / area);
            double unheated = Total();
            // Setting 0.3 leaves the total unchanged, which shows the basement already used that
            // rate.
            basement.AirChangeRate = 0.3;
            Assert.Equal(unheated, Total(), 6);
            basement.AirChangeRate = 1.3;
            // One more air change per hour adds 0.33 × 1.0 × 100 × 2 = 66.
            Assert.Equal(unheated + 0.33 * 1.0 * area * 2, Total(), 6);
            double ventilated = Total();
            basement.FloorHeight = 2.5;
            // The above-ground wall is counted from 0.001 up to 2.5 along the 40 m perimeter,
            // adding 0.5 × 2.499 × 40 ≈ 49.98.
            Assert.Equal(ventilated + 0.5 * (2.5 - 0.001) * 40, Total(), 6);
            double aboveGround = Total();
            basement.UValueWallAboveGround = 0.3;
            // Lowering the wall U-value from the 0.5 used above to 0.3 takes 0.2 × 2.5 × 40 = 20
            // off the total.
            Assert.Equal(aboveGround - 0.2 * 2.5 * 40, Total(), 6);
        }

        [Fact]
        public void SkippedCalculationKeepsTheUValue()
        {
            CurrentData.Instance.SelectedUinfo = null;
            var basement = HeatedBasementWithFloorLayers();
            double u = basement.UValue;
            // Because this entry's DoCalcNow is false, the direct call below must return without
            // touching UValue.
            CurrentData.Instance.SelectedUinfo = new UValueInfo { Basement = basement, DoCalcNow = false };

            basement.CalculationUValue();

            // Checking u > 0 stops the equality from passing on two untouched zeros.
            Assert.True(u > 0);
            Assert.Equal(u, basement.UValue);
        }

        [Fact]
        public void MaterialBecomesALayerAboveTheExternalSurface()
        {
            var basement = HeatedBasementWithFloorLayers();
            CurrentData.Instance.SelectedUinfo = new UValueInfo { EntityType = UValueInfo.EntityTypes.Basement, Basement = basement };
            // The view model subscribes to the basement and frames its layers with the surface
            // layers before the material is added.
            var vm = new BasementViewModel(basement);
            double before = basement.UValue;

            vm.AddLayerFromMaterial(new MaterialElement { ElementName = "Mineral wool batt", ElementType = "Insulation", Conductivity = 0.035, Thickness = 100 });

            // Second from last, because the new layer sits directly above the external surface
            // resistance.
            var layer = basement.Elements[basement.Elements.Count - 2];
            Assert.Equal("Mineral wool batt", layer.Name);
            Assert.Equal("Basement", layer.Category);
            // 100 mm at 0.035 W/mK gives 0.1 / 0.035 ≈ 2.857 m²K/W.
            Assert.Equal(0.1 / 0.035, layer.ThermalResistance, 6);
            Assert.Equal("External Surface Resistance", basement.Elements.Last().Name);
            Assert.True(basement.UValue < before);

            // With no element name, the layer takes its name from the description.
            vm.AddLayerFromMaterial(new MaterialElement { ElementName = null, ElementType = null, Description = "Cork board", Conductivity = 0.04, Thickness = 50 });

            Assert.Equal("Cork board", basement.Elements[basement.Elements.Count - 2].Name);
        }

        [Fact]
        public void InputChangeAfterTheViewModelCalculatedIsRecalculated()
        {
            var basement = HeatedBasementWithFloorLayers();
            CurrentData.Instance.SelectedUinfo = new UValueInfo { EntityType = UValueInfo.EntityTypes.Basement, Basement = basement };
            // The view model is not kept in a variable, but it still reacts through its
            // subscription to the basement's events.
            new BasementViewModel(basement);
            double before = basement.UValue;

            basement.FloorArea = 200;

            // DoCalcNow is raised only while the view model calculates, so it is false again once
            // the setter returns.
            Assert.False(CurrentData.Instance.SelectedUinfo.DoCalcNow);
            Assert.NotEqual(before, basement.UValue);
        }

        [Fact]
        public void BreDefaultsLoadTheHeatedThenTheUnheatedReferenceLayers()
        {
            var basement = new Basement();
            var info = new UValueInfo { EntityType = UValueInfo.EntityTypes.Basement, Basement = basement };
            CurrentData.Instance.SelectedUinfo = info;
            var vm = new BasementViewModel(basement);

            // Switching the mode on marks the entry UseDefault and loads the heated reference
            // layers, since a new basement is heated.
            vm.IsBreTestMode = true;

            var names = basement.Elements.Select(e => e.Name).ToList();
            Assert.Equal("Heated", info.Type);
            Assert.True(info.UseDefault);
            Assert.Equal("Internal Surface Resistance", names.First());
            Assert.Equal("External Surface Resistance", names.Last());
            Assert.Contains("screed", names);
            Assert.Contains("masonry", names);
            Assert.Equal(100, basement.ExposedPerimeter);
            Assert.True(basement.UValue > 0);

            // In BRE mode a type change reloads the defaults instead of only recalculating, which
            // replaces the heated layers.
            basement.BasementType = Basement.BasementTypes.Unheated;

            names = basement.Elements.Select(e => e.Name).ToList();
            Assert.Equal("Unheated", info.Type);
            Assert.Contains("Chipboard flooring", names);
            Assert.DoesNotContain("screed", names);
            Assert.Equal("External Surface Resistance", names.Last());
        }

        [Fact]
        public void LayersWithoutDefaultsAreKeptWhenTheBasementLayersAreManaged()
        {
            var basement = HeatedBasementWithFloorLayers();
            CurrentData.Instance.SelectedUinfo = new UValueInfo { EntityType = UValueInfo.EntityTypes.Basement, Basement = basement, Type = "Heated" };
            // The entry's UseDefault stays false, so managing the elements must keep the four
            // fixture layers in their order.
            var elements = new BElements();

            elements.HandleBasementDefaults();
            elements.ManageBasementElements();

            Assert.Equal(new[] { "Internal Surface Resistance", "Screed", "PIR board", "External Surface Resistance" }, basement.Elements.Select(e => e.Name));
        }

        [Fact]
        public void FallbackViewModelLeavesTheSelectedEntryAlone()
        {
            var info = new UValueInfo { EntityType = UValueInfo.EntityTypes.Wall, Type = "Wall type" };
            CurrentData.Instance.SelectedUinfo = info;

            // A null basement only creates a new Basement. No calculation runs, so the entry's
            // Type, DoCalcNow and Basement keep their values.
            var vm = new BasementViewModel(null);

            Assert.NotNull(vm.Basement);
            Assert.Equal("Wall type", info.Type);
            Assert.True(info.DoCalcNow);
            Assert.Null(info.Basement);
        }
    }
}
