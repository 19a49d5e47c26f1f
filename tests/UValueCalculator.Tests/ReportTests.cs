/*
 * Writes input reports, calculation reports and the user guide to temporary PDF files, reads their
 * page text back and checks for expected labels and values. The input report takes its element
 * from CurrentData.Instance.SelectedUinfo, so each input test sets the selection before
 * generating. Every test deletes its file at the end.
 */
using System.IO;
using UValueCalculator.Classes;
using UValueCalculator.Report;
using Xunit;

namespace UValueCalculator.Tests
{
    public class ReportTests
    {
        [Fact]
        public void InputReportOfTheSelectedWallNamesItsType()
        {
            var wall = new UWall { AirDeltaU = 0.01 };
            CurrentData.Instance.SelectedUinfo = new UValueInfo { Name = "Wall 1", EntityType = UValueInfo.EntityTypes.Wall, Wall = wall };
            var path = PdfText.TempFile();

            // Only the entity type and path are passed; the wall comes from the selection set
            // above.
            new PdfElementInputReportGenerator().GenerateReport(UValueInfo.EntityTypes.Wall, path);

            var text = PdfText.Read(path);
            Assert.Contains("WALL INPUT SPECIFICATION", text);
            // No wall type is set, so the name of the default WallType must appear.
            Assert.Contains(wall.WallType.ToString(), text);
            Assert.Contains("Air Gap Delta U:", text);
            File.Delete(path);
        }

        [Fact]
        public void InputReportOfABasementLabelsItsDimensionsInMetres()
        {
            var basement = new Basement { ExposedPerimeter = 40, FloorArea = 100, WallThickness = 300, AveDepth = 2 };
            CurrentData.Instance.SelectedUinfo = new UValueInfo { Name = "Basement 1", EntityType = UValueInfo.EntityTypes.Basement, Basement = basement };
            var path = PdfText.TempFile();

            new PdfElementInputReportGenerator().GenerateReport(UValueInfo.EntityTypes.Basement, path);

            var text = PdfText.Read(path);
            Assert.Contains("Basement Type:", text);
            // No imperial unit markers may appear, so every dimension label is expected in metres.
            Assert.DoesNotContain("(ft)", text);
            Assert.DoesNotContain("(in)", text);
            File.Delete(path);
        }

        [Fact]
        public void CalculationReportOfAWallCarriesItsLayersAndUValue()
        {
            // The selection is cleared while the wall is calculated and set only afterwards, for
            // the report, which must show its name.
            CurrentData.Instance.SelectedUinfo = null;
            var wall = new UWall();
            wall.Elements.Add(new UElement { Name = "Internal Surface Resistance", ThermalResistance = 0.13 });
            wall.Elements.Add(new UElement { Name = "Mineral wool", Thickness = 100, ThermalConductivity = 0.035 });
            wall.Elements.Add(new UElement { Name = "External Surface Resistance", ThermalResistance = 0.04 });
            wall.CalculationUValue();
            CurrentData.Instance.SelectedUinfo = new UValueInfo { Name = "North wall", EntityType = UValueInfo.EntityTypes.Wall, Wall = wall };
            var path = PdfText.TempFile();

            new PdfReportGenerator().GenerateReport(wall, "WALL", path);

            var text = PdfText.Read(path);
            Assert.Contains("North wall", text);
            Assert.Contains("BS EN ISO 6946", text);
            Assert.Contains("Mineral wool", text);
            Assert.Contains("Lambda", text);
            Assert.Contains("Fixings Delta U:", text);
            // The report prints the U-value to four places: 1 / (0.13 + 0.1 / 0.035 + 0.04) ≈
            // 0.3303.
            Assert.Contains(wall.UValue.ToString("F4"), text);
            File.Delete(path);
        }

        [Fact]
        public void CalculationReportOfAWindowCarriesTheWindowsOwnUValue()
        {
            var window = WindowTests.CalculatedWoodenWindow();
            var path = PdfText.TempFile();

            new PdfReportGenerator().GenerateReport(window, "WINDOW", path);

            var text = PdfText.Read(path);
            // The window's U-value is above 1, so finding it at four places shows that the report
            // uses the window's own result.
            Assert.True(window.UValue > 1);
            Assert.Contains(window.UValue.ToString("F4"), text);
            Assert.Contains("WoodenFrame", text);
            Assert.Contains("Linear Transmittance Psi", text);
            File.Delete(path);
        }

        [Fact]
        public void UserGuideIsWrittenWithItsSections()
        {
            var path = PdfText.TempFile();

            new UserGuideGenerator().GenerateGuide(path);
            // The guide is generated twice to the same path, and the second run must succeed over
            // the existing file.
            new UserGuideGenerator().GenerateGuide(path);

            var text = PdfText.Read(path);
            foreach (var title in new[] { "Adding Elements", "Layers and Materials", "BRE Defaults", "Projects", "Reports", "Calculation Methods" })
            {
                Assert.Contains(title, text);
            }
            File.Delete(path);
        }
    }
}
