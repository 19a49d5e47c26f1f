/*
 * Checks UWindow: the area-weighted U-value of a wooden window, the plastic frame value once its
 * source is chosen, and the steel and aluminium frame U-values taken from their left- and
 * right-side dimensions. CalculatedWoodenWindow is shared with ReportTests.
 */
using System;
using UValueCalculator.Classes;
using Xunit;

namespace UValueCalculator.Tests
{
    public class WindowTests
    {
        /// <summary>
        /// A softwood window without a divider: 1000 x 1200 mm, 70 mm sides, 110 mm deep (Uf 1.48),
        /// double glazing at Ug 1.4 and the standard spacer (psi 0.08).
        /// </summary>
        internal static UWindow CalculatedWoodenWindow()
        {
            CurrentData.Instance.SelectedUinfo = null;
            var window = new UWindow
            {
                FrameType = UWindow.FrameTypes.WoodenFrame,
                WindowWidth = 1000,
                WindowHeight = 1200,
                Wood_frameLSideW = 70,
                Wood_frameRSideW = 70,
                Wood_frameLSideT = 110,
                GlazingType = "Double",
                G_Uvalue = 1.4
            };
            // The selection points at this window with DoCalcNow set, and it is set only after the
            // initializer and before the calculation.
            CurrentData.Instance.SelectedUinfo = new UValueInfo { EntityType = UValueInfo.EntityTypes.Window, Window = window, DoCalcNow = true };
            window.CalculationUValue();
            return window;
        }

        [Fact]
        public void WindowWithoutDividerIsTheAreaWeightedSum()
        {
            var window = CalculatedWoodenWindow();

            double area = 1.2;
            double glazed = window.CalculateGlazedArea();
            // Glazing, frame and spacer each weigh in: (Ug × Ag + Uf × Af + psi × glazing
            // perimeter) / A, with Uf of 1.48 over the frame area A − Ag.
            double expected = (1.4 * glazed + 1.48 * (area - glazed) + 0.08 * window.CalculateGlazingPerimeter()) / area;
            Assert.Equal(expected, window.UValue, 6);
            var (ag1, ag2, ag3, _, _) = window.CalculateFrameAreas();
            // The three frame areas must add up to everything that is not glazing.
            Assert.Equal(area - glazed, ag1 + ag2 + ag3, 6);
        }

        [Fact]
        public void PlasticSourceChosenAfterTheTypeTakesTheTypeValue()
        {
            CurrentData.Instance.SelectedUinfo = null;
            var window = new UWindow { FrameType = UWindow.FrameTypes.PlasticFrame, PlasticType = "3 Hollow Chambers" };

            // The source is set after the type, and the 2.0 of 3 Hollow Chambers must still be
            // picked up.
            window.PlasticSource = "Developer Data";

            Assert.Equal(2.0, window.Plastic_UValue);
        }

        [Fact]
        public void SteelAndAluminiumRightSidesWeighTheRightSideFrameU()
        {
            CurrentData.Instance.SelectedUinfo = null;
            var window = new UWindow
            {
                WindowHeight = 1200,
                Steel_Developer_LSide_Inner = 60,
                Steel_Developer_LSide_Outer = 60,
                Steel_Developer_RSide_Inner = 60,
                Steel_Developer_RSide_Outer = 60,
                Steel_Project_LSide = 50,
                Steel_Project_RSide = 50,
                Aluminium_Developer_LSide_Inner = 100,
                Aluminium_Developer_LSide_Outer = 80,
                Aluminium_Developer_RSide_Inner = 100,
                Aluminium_Developer_RSide_Outer = 80,
                Aluminium_Project_LSide = 50,
                Aluminium_Project_RSide = 50
            };

            // The right sides match the left ones, so the steel frame U equals the one worked from
            // a 50 mm project side and 60 mm developer inner and outer sides.
            Assert.Equal(window.CalculateSteelFrameUValue(50, 60, 60), window.GetSteelFrameUValue(), 6);
            Assert.Equal(window.Aluminium_Frame_UValue, window.GetAluminiumFrameUValue(), 6);
            // Uf = 1 / (0.13 Af/Ad,i + 0.04 Af/Ad,e), whatever the window height.
            Assert.Equal(Math.Round(1 / (0.13 * 50 / 100 + 0.04 * 50 / 80), 3), window.GetAluminiumFrameUValue(), 6);
            // Doubling the height must leave the aluminium frame U at 1 / (0.065 + 0.025) ≈
            // 11.111.
            window.WindowHeight = 2400;
            window.UpdateAluminiumFrameUValues();
            Assert.Equal(Math.Round(1 / (0.13 * 50 / 100 + 0.04 * 50 / 80), 3), window.GetAluminiumFrameUValue(), 6);

            // After the update calls, the stored values must still agree with the ones worked from
            // the sides.
            window.UpdateSteelFrameUValues();
            window.UpdateAluminiumFrameUValues();

            Assert.Equal(window.CalculateSteelFrameUValue(50, 60, 60), window.GetSteelFrameUValue(), 6);
            Assert.Equal(window.Aluminium_Frame_UValue, window.GetAluminiumFrameUValue(), 6);
        }
    }
}
