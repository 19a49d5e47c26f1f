using UValueCalculator.Classes;
using Xunit;

namespace UValueCalculator.Tests
{
    public class WallTests
    {
        [Fact]
        public void WallBuiltFromLayersGivesTheLayerSumUValue()
        {
            CurrentData.Instance.SelectedUinfo = null;
            var wall = new UWall();
            wall.Elements.Add(new UElement { Name = "Internal Surface Resistance", ThermalResistance = 0.13 });
            wall.Elements.Add(new UElement { Name = "Brick", Thickness = 102.5, ThermalConductivity = 0.77 });
            wall.Elements.Add(new UElement { Name = "Mineral wool", Thickness = 100, ThermalConductivity = 0.035 });
            wall.Elements.Add(new UElement { Name = "External Surface Resistance", ThermalResistance = 0.04 });

            wall.CalculationUValue();

            double r = 0.13 + 0.1025 / 0.77 + 0.1 / 0.035 + 0.04;
            Assert.Equal(1 / r, wall.UValue, 4);
        }
    }
}
