/*
 * Builds a suspended steel-joist floor, reads its U-value without fixings, then adds fixings and
 * checks that their delta U goes into the joist part alone. The ground part is recovered from the
 * first reading, so the test relies on UValue following the current inputs each time it is read.
 */
using UValueCalculator.Classes;
using Xunit;

namespace UValueCalculator.Tests
{
    public class FloorTests
    {
        [Fact]
        public void SteelJoistFloorBuiltInSituCountsItsFixingsOnce()
        {
            CurrentData.Instance.SelectedUinfo = null;
            var floor = new UFloor();
            floor.Elements.Add(new UElement { Name = "Internal Surface Resistance", ThermalResistance = 0.17 });
            floor.Elements.Add(new UElement { Name = "Chipboard", Thickness = 22, ThermalConductivity = 0.13 });
            floor.Elements.Add(new UElement { Name = "Mineral wool", Thickness = 150, ThermalConductivity = 0.04 });
            floor.Elements.Add(new UElement { Name = "External Surface Resistance", ThermalResistance = 0.17 });
            floor.FloorType = UFloor.FloorTypes.SuspendedSteelJoistsInsulationBetween;
            floor.SuspenedSteelJoistHeldOn = true;
            floor.GroundType = "Clay/Silt";
            floor.FloorArea = 50;
            floor.ExposedPerimeter = 30;
            double withoutFixings = floor.UValue;
            double uJoists = 1 / (floor.DeltaStud * floor.RUpper + (1 - floor.DeltaStud) * floor.RLower);
            // Layers in series add as 1/U = 1/Ujoists + 1/Uground, so the ground share is what is
            // left once the joist resistance is taken out of the total.
            double uGround = 1 / (1 / withoutFixings - 1 / uJoists);

            floor.NumLayer = 2;
            floor.LambdaFixing = 50;
            floor.CrossSectionFixing = 20;
            floor.NumFixing = 4;

            // 0.53 × 4 × 50 × 0.00002 / 0.15 ≈ 0.01413: the 20 mm² cross-section becomes 0.00002
            // m², and 0.15 m is the 150 mm insulation.
            Assert.Equal(0.53 * 4 * 50 * 0.00002 / 0.15, floor.DeltaUFixing, 6);
            // The delta joins the joist part only, and the ground part stays in series, unchanged.
            Assert.Equal(1 / (1 / (uJoists + floor.DeltaUFixing) + 1 / uGround), floor.UValue, 6);
        }
    }
}
