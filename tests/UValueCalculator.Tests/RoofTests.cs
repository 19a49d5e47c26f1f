/*
 * Drives URoof through SetInput from WallTests, which writes private fields, so each change is
 * followed by an explicit CalculationUValue call. The tests cover the loft hatch term, a tapered
 * flat roof, steel beams, a pitched roof with a flat ceiling and the default SIP roof layers.
 */
using System;
using System.Linq;
using UValueCalculator.Classes;
using UValueCalculator.Classes.RoofElements;
using Xunit;
using static UValueCalculator.Tests.WallTests;

namespace UValueCalculator.Tests
{
    public class RoofTests
    {
        /// <summary>
        /// Puts 12.5 mm plasterboard and the given insulation between 0.10 and 0.04 surface
        /// resistances, so the layers other than the insulation sum to 0.14 + 0.0125 / 0.25 = 0.19.
        /// </summary>
        private static URoof RoofWithInsulation(UElement insulation)
        {
            var roof = new URoof();
            roof.Elements.Add(new UElement { Name = "Internal Surface Resistance", ThermalResistance = 0.10 });
            roof.Elements.Add(new UElement { Name = "Plasterboard", Thickness = 12.5, ThermalConductivity = 0.25 });
            roof.Elements.Add(insulation);
            roof.Elements.Add(new UElement { Name = "External Surface Resistance", ThermalResistance = 0.04 });
            return roof;
        }

        [Fact]
        public void HatchTypeApexTaperAndSteelBeamWeightingDecideTheRoofUValue()
        {
            CurrentData.Instance.SelectedUinfo = null;
            var loft = RoofWithInsulation(new UElement { Name = "Mineral wool", Thickness = 200, ThermalConductivity = 0.04 });
            // The hatch type's setter sets the hatch insulation thickness with it.
            SetInput(loft, "_LoftFraction", 0.01);
            SetInput(loft, "_HatchType", "Insulated50mm");
            SetInput(loft, "_RoofloftInsulationThickness", 50.0);
            loft.CalculationUValue();
            double hatch50 = loft.UValue;
            SetInput(loft, "_HatchType", "Insulated100mm");
            SetInput(loft, "_RoofloftInsulationThickness", 100.0);
            loft.CalculationUValue();
            // Going from the 50 mm hatch to the 100 mm hatch lowers the U-value by the 0.01 loft
            // fraction times the drop in hatch U from 1.8 to 1.0, plus a fixed term that falls
            // from 0.003 to 0.0013.
            Assert.Equal(hatch50 - 0.01 * (1.8 - 1.0) - (0.003 - 0.0013), loft.UValue, 6);
            SetInput(loft, "_HatchType", "Uninsulated");
            SetInput(loft, "_RoofloftInsulationThickness", 0.0);
            loft.CalculationUValue();
            // Against the 50 mm case, an uninsulated hatch adds 0.01 × (4.0 − 1.8) = 0.022 plus
            // 0.015 − 0.003 = 0.012.
            Assert.Equal(hatch50 + 0.01 * (4.0 - 1.8) + (0.015 - 0.003), loft.UValue, 6);

            var tapered = RoofWithInsulation(new UElement { Name = "PIR board", Thickness = 100, ThermalConductivity = 0.022 });
            SetInput(tapered, "_roofType", URoof.RoofTypes.FlatRoofTaperedInsulationLayer);
            // The taper inputs have plain setters; RoofViewModel recalculates when they change.
            tapered.HasTaperedInsulation = true;
            tapered.TaperedAreaRectangular = 60;
            tapered.TaperedAreaApex = 40;
            tapered.TaperedThicknessRectangular = 50;
            tapered.TaperedThicknessApex = 100;
            tapered.CalculationUValue();
            double rOthers = 0.14 + 0.0125 / 0.25;
            // Each taper area takes the 100 mm board plus half its taper height: 100 + 50 / 2 =
            // 125 mm and 100 + 100 / 2 = 150 mm.
            double uRect = 1 / (rOthers + 0.125 / 0.022), uApex = 1 / (rOthers + 0.15 / 0.022);
            // Weighted 60 : 40 by area, 0.6 × 0.1703 + 0.4 × 0.1427 + 0.008 ≈ 0.1673, which rounds
            // to 0.167.
            Assert.Equal(Math.Round(0.6 * uRect + 0.4 * uApex + 0.008, 3), tapered.UValue, 6);

            var beams = RoofWithInsulation(new UElement
            {
                Name = "Mineral wool", Thickness = 150, ThermalConductivity = 0.035,
                IsBridged = true, BridgePortion = 0.1, BridgeResistance = 0.15 / 0.13
            });
            SetInput(beams, "_roofType", URoof.RoofTypes.FlatRoofInsulationBetweenSteelBeams);
            SetInput(beams, "_BeamDepth", 150.0);
            SetInput(beams, "_Beamspacing", 600.0);
            beams.CalculationUValue();
            Assert.InRange(beams.DeltaBeam, 0.01, 0.99);
            double r = beams.DeltaBeam * beams.RUpper + (1 - beams.DeltaBeam) * beams.RLower;
            // The total resistance is the beam fraction's weighted mean of the upper and lower
            // bounds, and the U-value is its inverse.
            Assert.Equal(r, beams.TotalThermalResistance, 6);
            Assert.Equal(1 / r, beams.UValue, 6);
        }

        [Fact]
        public void PitchedCeilingHandsItsUValueToTheHatchAndAnUnusedTaperIsNotLookedUp()
        {
            CurrentData.Instance.SelectedUinfo = null;
            var pitched = RoofWithInsulation(new UElement { Name = "Mineral wool", Thickness = 200, ThermalConductivity = 0.04 });
            SetInput(pitched, "_roofType", URoof.RoofTypes.PitchedRoofInsulatedSlopeFlatCeiling);
            SetInput(pitched, "_LoftFraction", 0.01);
            SetInput(pitched, "_HatchType", "Insulated50mm");
            SetInput(pitched, "_RoofloftInsulationThickness", 50.0);
            pitched.CalculationUValue();
            double u = 1 / (0.14 + 0.0125 / 0.25 + 0.2 / 0.04);
            // Here the hatch term is 0.01 × (1.8 − u), taken on the ceiling's own U of u = 1 /
            // 5.19 ≈ 0.1927. That gives 0.016073, rounded to four places as 0.0161, and 0.003 is
            // added on top.
            Assert.Equal(u + Math.Round(0.01 * (1.8 - u), 4) + 0.003, pitched.UValue, 6);
            SetInput(pitched, "_Pitched", 30.0);
            SetInput(pitched, "_RoofSpacelayer", 2.0);
            pitched.CalculationUValue();
            // Once a pitch and a roof space layer are set, the loft fraction term is taken against
            // DeltaPitched instead of the plain ceiling U.
            Assert.Equal(0.01 * (1.8 - pitched.DeltaPitched), pitched.DelatLoftFraction, 4);

            var flat = RoofWithInsulation(new UElement { Name = "PIR board", Thickness = 100, ThermalConductivity = 0.022 });
            SetInput(flat, "_roofType", URoof.RoofTypes.FlatRoofTaperedInsulationLayer);
            // The index points past the four layers while HasTaperedInsulation stays unset. The
            // calculation must report no error and give the plain layer sum, 1 / 4.7355 ≈ 0.2112.
            flat.TaperedInsulationLayerIndex = 9;
            flat.CalculationUValue();
            Assert.Equal("", flat.ErrorMessage);
            Assert.Equal(1 / (0.14 + 0.0125 / 0.25 + 0.1 / 0.022), flat.UValue, 6);
        }

        [Fact]
        public void SipRoofDefaultsHoldBothPanelBoards()
        {
            CurrentData.Instance.SelectedUinfo = new UValueInfo { EntityType = UValueInfo.EntityTypes.Roof, UseDefault = true, Type = "Structural Insulated Panel" };
            var roof = new URoof();

            new RoofElement().ManageRoofElements(roof);
            CurrentData.Instance.SelectedUinfo = null;

            var names = roof.Elements.Select(e => e.Name).ToList();
            // The layer after the timber insulation must be the second OSB board; the names keep
            // their trailing space and dash as they stand.
            Assert.Equal("SIP - OSB-", names[names.IndexOf("SIP - insulation with timber ") + 1]);
        }
    }
}
