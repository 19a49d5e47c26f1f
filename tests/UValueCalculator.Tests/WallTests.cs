/*
 * Checks UWall against hand-worked layer sums and against the deltas it adds: sheet profile,
 * twin-skin air gap, steel-frame fixings, rail fraction and a ventilated cavity. It also checks
 * the default layers of a SIP wall and a partial-fill wall. Inputs are written through SetInput,
 * and the calculation is called directly after each change.
 */
using System.Linq;
using System.Reflection;
using UValueCalculator.Classes;
using UValueCalculator.Classes.WallElements;
using Xunit;

namespace UValueCalculator.Tests
{
    public class WallTests
    {
        /// <summary>
        /// Writes an input's field: the setters of UWall and URoof queue their recalculation
        /// through WPF's dispatcher, which does not load here, so the tests call the calculation.
        /// </summary>
        internal static void SetInput(object element, string field, object value) =>
            element.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(element, value);

        /// <summary>
        /// Four layers with no bridging, so their U-value is the plain inverse of the layer sum;
        /// the other wall tests start from this wall.
        /// </summary>
        private static UWall BrickAndMineralWoolWall()
        {
            var wall = new UWall();
            wall.Elements.Add(new UElement { Name = "Internal Surface Resistance", ThermalResistance = 0.13 });
            wall.Elements.Add(new UElement { Name = "Brick", Thickness = 102.5, ThermalConductivity = 0.77 });
            wall.Elements.Add(new UElement { Name = "Mineral wool", Thickness = 100, ThermalConductivity = 0.035 });
            wall.Elements.Add(new UElement { Name = "External Surface Resistance", ThermalResistance = 0.04 });
            return wall;
        }

        [Fact]
        public void WallBuiltFromLayersGivesTheLayerSumUValue()
        {
            CurrentData.Instance.SelectedUinfo = null;
            var wall = BrickAndMineralWoolWall();

            wall.CalculationUValue();

            // 0.13 + 0.1331 + 2.8571 + 0.04 ≈ 3.1602, so U ≈ 0.3164.
            double r = 0.13 + 0.1025 / 0.77 + 0.1 / 0.035 + 0.04;
            Assert.Equal(1 / r, wall.UValue, 4);
        }

        [Fact]
        public void SheetProfileTwinSkinAirGapAndSteelFrameFixingsEachAddToTheUValue()
        {
            CurrentData.Instance.SelectedUinfo = null;
            var sheet = BrickAndMineralWoolWall();
            sheet.CalculationUValue();
            double plain = sheet.UValue;
            SetInput(sheet, "_sheetProfileWidth", 100.0);
            SetInput(sheet, "_sheetProfileSeperation", 1000.0);
            SetInput(sheet, "_sheetProfileDepth", 40.0);
            sheet.CalculationUValue();
            // A profile 100 mm wide and 40 mm deep, repeated every 1000 mm, gives a delta of 0.01,
            // which is added straight onto the plain U-value.
            Assert.Equal(0.01, sheet.SheetProfileDelta, 4);
            Assert.Equal(plain + 0.01, sheet.UValue, 4);

            var twinSkin = BrickAndMineralWoolWall();
            SetInput(twinSkin, "_wallType", UWall.WallTypes.TwinSkinMetalPanelSpacer);
            twinSkin.CalculationUValue();
            double noGap = twinSkin.UValue;
            SetInput(twinSkin, "_airLevel", 2);
            twinSkin.CalculationUValue();
            // Air level 2 on a twin-skin spacer wall adds 0.0366 to the U-value.
            Assert.Equal(noGap + 0.0366, twinSkin.UValue, 6);

            var steelFrame = BrickAndMineralWoolWall();
            SetInput(steelFrame, "_wallType", UWall.WallTypes.LightSteelFrameWarmFrame);
            steelFrame.CalculationUValue();
            double noFixings = steelFrame.UValue;
            SetInput(steelFrame, "_fixingNumber", 2.5);
            SetInput(steelFrame, "_fixingLambda", 17.0);
            SetInput(steelFrame, "_fixingCrossSection", 12.5);
            steelFrame.CalculationUValue();
            // The fixing delta reads 0.004 at four places and the total grows by 0.004 at six, so
            // the delta enters the U-value already rounded.
            Assert.Equal(0.004, steelFrame.FixingDeltaU, 4);
            Assert.Equal(noFixings + 0.004, steelFrame.UValue, 6);
        }

        [Fact]
        public void RailFractionAddsNothingAndASlightlyVentilatedCavityTakesTheVentilatedSurface()
        {
            CurrentData.Instance.SelectedUinfo = null;
            var rails = BrickAndMineralWoolWall();
            rails.CalculationUValue();
            double plain = rails.UValue;
            SetInput(rails, "_railWidth", 40.0);
            SetInput(rails, "_railSpace", 1200.0);
            rails.CalculationUValue();
            // The rail fraction is 1 − 40 / 1200 = 0.9667, yet the U-value stays as it was without
            // rails.
            Assert.Equal(0.9667, rails.DeltaRail, 4);
            Assert.Equal(plain, rails.UValue, 6);

            var vented = BrickAndMineralWoolWall();
            SetInput(vented, "_emissivity", UWall.EmissivityMode.Normal);
            SetInput(vented, "_ventilation", UWall.VentilationType.SlightlyVentilated);
            vented.CalculationUValue();
            // Normal emissivity with slight ventilation replaces the last layer's 0.04 with 0.74,
            // and the U-value is taken with that figure.
            Assert.Equal(0.74, vented.Elements[^1].ThermalResistance, 6);
            Assert.Equal(1 / (0.13 + 0.1025 / 0.77 + 0.1 / 0.035 + 0.74), vented.UValue, 6);
        }

        [Fact]
        public void DefaultLayersGiveTheSipWallBothPanelBoardsAndNameThePartialFillLayersByTheirData()
        {
            var info = new UValueInfo { EntityType = UValueInfo.EntityTypes.Wall, UseDefault = true, Type = "Structural Insulated Panels" };
            CurrentData.Instance.SelectedUinfo = info;
            var sip = new UWall();
            new WallElements().ManageWallElements(sip);
            // The defaults of a SIP wall hold three layers whose names begin with SIP - OSB, and
            // one of them comes directly after the insulation core.
            Assert.Equal(3, sip.Elements.Count(e => e.Name.StartsWith("SIP - OSB")));
            var names = sip.Elements.Select(e => e.Name).ToList();
            Assert.Equal("SIP - OSB-", names[names.IndexOf("SIP - insulation") + 1]);

            info.Type = "Masony Partial Cavity Fill";
            var partial = new UWall();
            new WallElements().ManageWallElements(partial);
            // The selection is cleared once both default sets are built, so it does not carry into
            // other tests.
            CurrentData.Instance.SelectedUinfo = null;
            // Leaving out the surface layers and the first two others leaves the outer three,
            // whose conductivities and brick heat flow are checked.
            var layers = partial.Elements.Where(e => !e.Name.Contains("Surface")).Skip(2).ToList();
            Assert.Equal(new[] { "insulation", "Cavity Unventilated", "Brick Outer leaf" }, layers.Select(e => e.Name));
            Assert.Equal(new[] { 0.04, 0.18, 0.77 }, layers.Select(e => e.ThermalConductivity));
            Assert.Equal(800, layers[2].HeatFlow);
        }
    }
}
