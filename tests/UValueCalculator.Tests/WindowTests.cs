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
            double expected = (1.4 * glazed + 1.48 * (area - glazed) + 0.08 * window.CalculateGlazingPerimeter()) / area;
            Assert.Equal(expected, window.UValue, 6);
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

            Assert.Equal(window.CalculateSteelFrameUValue(50, 60, 60), window.GetSteelFrameUValue(), 6);
            Assert.Equal(window.Aluminium_Frame_UValue, window.GetAluminiumFrameUValue(), 6);
            Assert.True(window.GetAluminiumFrameUValue() > 0);

            window.UpdateSteelFrameUValues();
            window.UpdateAluminiumFrameUValues();

            Assert.Equal(window.CalculateSteelFrameUValue(50, 60, 60), window.GetSteelFrameUValue(), 6);
            Assert.Equal(window.Aluminium_Frame_UValue, window.GetAluminiumFrameUValue(), 6);
        }
    }
}
