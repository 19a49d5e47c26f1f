/*
 * Builds an A4 calculation report for one element with iTextSharp. GenerateReport opens the
 * document and writes the title and the general table. It then writes either a window block or the
 * layer, totals and correction sections, and ends with the U-value result. Each section is a
 * full-width navy banner followed by a two- or five-column table whose rows go through AddCells,
 * which shades every other row. That shading state is _alternateRow, shared by all the section
 * methods: AddCells flips it after each row, and AddSectionHeader and AddLayers set it back to
 * white, so the result depends on the order the sections are written in.
 */
using System;
using System.IO;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.draw;
using UValueCalculator.Classes;

namespace UValueCalculator.Report
{
    /// <summary>
    /// Writes the calculation of one element as a PDF, in the look of the input report: its
    /// layers, the totals the calculation produced, the correction terms and the U-value.
    /// </summary>
    public class PdfReportGenerator
    {
        private readonly BaseColor _primaryColor = new BaseColor(11, 59, 83); // #0B3B53 (Navy)
        private readonly BaseColor _secondaryColor = new BaseColor(245, 247, 250); // #F5F7FA (Light Grey/Blue)
        private readonly BaseColor _accentColor = new BaseColor(221, 186, 124); // #DDBA7C (Gold)
        private readonly BaseColor _borderColor = new BaseColor(220, 220, 220); // Neutral border
        private bool _alternateRow;

        /// <summary>
        /// Writes a new PDF to filePath and overwrites any existing file. elementType is the upper
        /// case entity name, for example "WALL".
        /// </summary>
        public void GenerateReport(BaseCalculation calc, string elementType, string filePath)
        {
            // Margins are in points: 40 left and right, 80 at the top and 50 at the bottom.
            // Registering the system font directories is what lets the later FontFactory.GetFont
            // calls find "Calibri" by name.
            var doc = new Document(PageSize.A4, 40, 40, 80, 50);
            FontFactory.RegisterDirectories();

            // The try/finally closes the document on every path, including the early return for
            // windows and an exception part way through.
            try
            {
                // The page event is set before Open so that the first page gets the same
                // decoration as the rest. The running title is built from the element type, for
                // example "WALL CALCULATION REPORT".
                var writer = PdfWriter.GetInstance(doc, new FileStream(filePath, FileMode.Create));
                writer.PageEvent = new PdfElementInputReportGenerator.PdfReportPageEventHelper(_primaryColor, _accentColor, elementType + " CALCULATION REPORT");
                doc.Open();

                AddHeader(doc, elementType + " U-VALUE CALCULATION");

                AddSectionHeader(doc, "GENERAL INFORMATION");
                var general = CreateTable(2);
                AddRow(general, "Element Type:", elementType);
                // The name comes from the globally selected entry, not from calc. When nothing is
                // selected the null reaches AddCells, which prints "-".
                AddRow(general, "Name:", CurrentData.Instance.SelectedUinfo?.Name);
                AddRow(general, "Method:", GetMethod(calc));
                // Local time, written as day/month/year with a 24-hour clock.
                AddRow(general, "Date:", DateTime.Now.ToString("dd/MM/yyyy HH:mm"));
                doc.Add(general);

                // The window report has no layer table. Its own section and the result are written
                // and the method returns, and the finally block still closes the document.
                if (calc is UWindow window)
                {
                    AddWindowSection(doc, window);
                    AddResult(doc, window.UValue);
                    return;
                }

                AddLayers(doc, calc);

                AddSectionHeader(doc, "TOTALS");
                var totals = CreateTable(2);
                // Thickness has one decimal place and resistance four, for example "165.0" and
                // "3.1237".
                AddRow(totals, "Total Thickness (mm):", calc.TotalThickness.ToString("F1"));
                AddRow(totals, "Total Thermal Resistance (m²K/W):", calc.TotalThermalResistance.ToString("F4"));
                // The upper and lower resistance rows appear only when at least one non-null layer
                // is bridged. Null entries in Elements are skipped here as they are in AddLayers.
                if (calc.Elements.Any(e => e != null && e.IsBridged))
                {
                    AddRow(totals, "Upper Resistance R' upper (m²K/W):", calc.RUpper.ToString("F4"));
                    AddRow(totals, "Lower Resistance R' lower (m²K/W):", calc.RLower.ToString("F4"));
                }
                doc.Add(totals);

                // AddCorrections adds nothing for a type without a case of its own, so in that
                // case the result follows the totals directly.
                AddCorrections(doc, calc);
                AddResult(doc, calc.UValue);
            }
            finally
            {
                doc.Close();
            }
        }

        /// <summary>
        /// The same method strings the main window's status bar shows per element type.
        /// </summary>
        private static string GetMethod(BaseCalculation calc)
        {
            switch (calc)
            {
                // Only the twin skin metal panel bracket wall type gets the SCI sheet; every other
                // wall type falls to BS EN ISO 6946.
                case UWall wall:
                    return wall.WallType == UWall.WallTypes.TwinSkinMetalPanelBracketSystems
                        ? "SCI Technical Information Sheet P312"
                        : "BS EN ISO 6946";
                case UFloor _:
                case Basement _:
                    return "BS EN ISO 6946, BS EN ISO 13370";
                case UWindow _:
                    return "BS EN ISO 10077-1";
                case URoof _:
                    return "BRE Digest 465, BRE IP 10/02, BS EN ISO 6946";
                // Any other BaseCalculation subtype is reported under BS EN ISO 6946.
                default:
                    return "BS EN ISO 6946";
            }
        }

        /// <summary>
        /// Writes a navy title row, then one shaded row per non-null layer, with the layer's
        /// bridge, if any, described in the last column.
        /// </summary>
        private void AddLayers(Document doc, BaseCalculation calc)
        {
            AddSectionHeader(doc, "LAYERS");
            var table = CreateTable(5);
            // Relative widths of 34:14:14:14:24. The array length has to equal the five columns of
            // the table.
            table.SetWidths(new float[] { 34f, 14f, 14f, 14f, 24f });
            foreach (var title in new[] { "Layer", "Thickness (mm)", "Lambda (W/mK)", "R (m²K/W)", "Bridge" })
            {
                table.AddCell(new PdfPCell(new Phrase(title, FontFactory.GetFont("Calibri", 9, Font.BOLD, BaseColor.White)))
                {
                    BackgroundColor = _primaryColor,
                    BorderColor = _borderColor,
                    Padding = 5
                });
            }
            // The title row is added directly rather than through AddCells, so the shading is
            // reset here to make the first layer row white.
            _alternateRow = false;
            foreach (var layer in calc.Elements.Where(e => e != null))
            {
                // A bridge portion of 0.1 prints as "10%", and the conductivity and resistance
                // keep at most three decimals. An unbridged layer shows "-".
                string bridge = layer.IsBridged
                    ? $"{layer.BridgeName} Lambda {layer.BridgeConductivity:0.###}, R {layer.BridgeResistance:0.###}, {layer.BridgePortion * 100:0.##}%"
                    : "-";
                // The "0.#" and "0.####" formats drop trailing zeros, so 100 mm prints as "100"
                // and 0.035 prints as "0.035".
                AddCells(table, layer.Name, layer.Thickness.ToString("0.#"), layer.ThermalConductivity.ToString("0.####"),
                    layer.ThermalResistance.ToString("0.####"), bridge);
            }
            doc.Add(table);
        }

        /// <summary>
        /// The terms that each element class adds to, or uses for, its U-value.
        /// </summary>
        private void AddCorrections(Document doc, BaseCalculation calc)
        {
            // The rows are filled before the banner is added. An element type with no case
            // therefore returns with neither banner nor table.
            var table = CreateTable(2);
            switch (calc)
            {
                case UWall w:
                    AddRow(table, "Air Gap Delta U:", w.AirDeltaU.ToString("F4"));
                    AddRow(table, "Wall Ties Delta U:", w.WallTilesDeltaU.ToString("F4"));
                    AddRow(table, "Wall Bracket Delta U:", w.WallBracketDeltaU.ToString("F4"));
                    AddRow(table, "Fixings Delta U:", w.FixingDeltaU.ToString("F4"));
                    AddRow(table, "Rail Delta U:", w.DeltaRail.ToString("F4"));
                    AddRow(table, "Stud Factor:", w.DeltaStud.ToString("F4"));
                    AddRow(table, "Sheet Profile Delta U:", w.SheetProfileDelta.ToString("F4"));
                    AddRow(table, "Spacer Delta U:", w.SpaceDeltaUDeltaU.ToString("F4"));
                    AddRow(table, "Formwork Delta U:", w.FormworkDeltaUV.ToString("F4"));
                    AddRow(table, "Rainscreen Delta U:", w.RainScreedDeltaU.ToString("F4"));
                    AddRow(table, "Brackets Delta U:", w.BracketDeltaU.ToString("F4"));
                    AddRow(table, "Wind Posts Delta U:", w.WindPostDeltaU.ToString("F4"));
                    break;
                case URoof r:
                    AddRow(table, "Loft Hatch Fraction Delta U:", r.DelatLoftFraction.ToString("F4"));
                    AddRow(table, "Loft Hatch Thickness Delta U:", r.DelatLoftThickness.ToString("F4"));
                    AddRow(table, "Sheet Profile Delta U:", r.DeltaLambdaSheet.ToString("F4"));
                    AddRow(table, "Air Gap Delta U:", r.AirDeltaU.ToString("F4"));
                    AddRow(table, "Spacer Delta U:", r.DeltaSpacer.ToString("F4"));
                    AddRow(table, "Brackets Delta U:", r.DeltaLambdaB.ToString("F4"));
                    AddRow(table, "Inverted Roof Delta U:", r.DeltaInverted.ToString("F4"));
                    AddRow(table, "Fixings Delta U:", r.DeltaLambdaF.ToString("F4"));
                    AddRow(table, "Tiles Delta U:", r.DeltaLambdaT.ToString("F4"));
                    AddRow(table, "Steel Beam Factor:", r.DeltaBeam.ToString("F4"));
                    break;
                case UFloor f:
                    // For floors B' is computed here by calling CharacteristicDimension(), whereas
                    // the basement case reads a stored property.
                    AddRow(table, "Characteristic Dimension B' (m):", f.CharacteristicDimension().ToString("F3"));
                    AddRow(table, "Ground Lambda (W/mK):", f.LambdaGround.ToString("F3"));
                    AddRow(table, "Uf (W/m²K):", f.Uf.ToString("F4"));
                    AddRow(table, "Ug (W/m²K):", f.Ug.ToString("F4"));
                    AddRow(table, "Ux (W/m²K):", f.Ux.ToString("F4"));
                    AddRow(table, "Edge Insulation Delta U:", f.EdgeOverall.ToString("F4"));
                    AddRow(table, "Fixings Delta U:", f.DeltaUFixing.ToString("F4"));
                    break;
                case Basement b:
                    AddRow(table, "Basement Type:", b.BasementType.ToString());
                    AddRow(table, "Characteristic Dimension B' (m):", b.FloorCharacteristicDimensionB.ToString("F3"));
                    AddRow(table, "Ground Lambda (W/mK):", b.LambdaGround.ToString("F3"));
                    AddRow(table, "Average Depth (m):", b.AveDepth.ToString("F3"));
                    // Both flags share one row, for example "Yes / No" when the floor is included
                    // and the walls are not.
                    AddRow(table, "Floor / Walls Included:", $"{(b.IncludeFloor ? "Yes" : "No")} / {(b.IncludeWalls ? "Yes" : "No")}");
                    break;
                default:
                    return;
            }
            AddSectionHeader(doc, "CORRECTIONS AND GROUND TERMS");
            doc.Add(table);
        }

        /// <summary>
        /// UWindow keeps its own UValue and layers, so its values are read from the window itself.
        /// </summary>
        private void AddWindowSection(Document doc, UWindow window)
        {
            AddSectionHeader(doc, "WINDOW");
            var table = CreateTable(2);
            // Wooden and plastic frames use stored U-values. Aluminium frames are computed by the
            // window, and the steel method is the fallback arm for any other frame type.
            double frameU = window.FrameType switch
            {
                UWindow.FrameTypes.WoodenFrame => window.Wood_UValue,
                UWindow.FrameTypes.PlasticFrame => window.Plastic_UValue,
                UWindow.FrameTypes.AluminiumFrame => window.GetAluminiumFrameUValue(),
                _ => window.GetSteelFrameUValue()
            };
            AddRow(table, "Frame Type:", window.FrameType.ToString());
            // Width and height are rounded to whole millimetres.
            AddRow(table, "Size W x H (mm):", $"{window.WindowWidth:0} x {window.WindowHeight:0}");
            AddRow(table, "Glazing:", window.GlazingType);
            AddRow(table, "Glazing U (W/m²K):", window.GetCenterPaneUValue().ToString("F3"));
            AddRow(table, "Frame U (W/m²K):", frameU.ToString("F3"));
            AddRow(table, "Linear Transmittance Psi (W/mK):", window.GetLinearThermalTransmittance().ToString("F3"));
            doc.Add(table);
        }

        /// <summary>
        /// The U-value is shown twice; 0.18137 prints as "0.18" and as "0.1814".
        /// </summary>
        private void AddResult(Document doc, double uValue)
        {
            AddSectionHeader(doc, "RESULT");
            var table = CreateTable(2);
            AddRow(table, "U-Value (W/m²K):", uValue.ToString("F2"));
            AddRow(table, "U-Value, 4 places (W/m²K):", uValue.ToString("F4"));
            doc.Add(table);
        }

        /// <summary>
        /// A centred 20 pt title, then a full-width 1 pt rule in the primary colour drawn with a
        /// vertical offset of -5.
        /// </summary>
        private void AddHeader(Document document, string titleText)
        {
            document.Add(new Paragraph(titleText, FontFactory.GetFont("Calibri", 20, Font.BOLD, _primaryColor))
            {
                Alignment = Element.ALIGN_CENTER,
                SpacingBefore = 10,
                SpacingAfter = 15
            });
            document.Add(new Paragraph(new Chunk(new LineSeparator(1f, 100, _primaryColor, Element.ALIGN_CENTER, -5))));
        }

        /// <summary>
        /// Each banner is a borderless one-column table that fills the width. Adding it resets the
        /// shading so the next row starts white.
        /// </summary>
        private void AddSectionHeader(Document document, string sectionTitle)
        {
            var table = new PdfPTable(1) { WidthPercentage = 100, SpacingBefore = 20, SpacingAfter = 10 };
            table.AddCell(new PdfPCell(new Phrase(sectionTitle, FontFactory.GetFont("Calibri", 11, Font.BOLD, BaseColor.White)))
            {
                BackgroundColor = _primaryColor,
                Border = 0,
                PaddingLeft = 10,
                PaddingTop = 6,
                PaddingBottom = 6
            });
            document.Add(table);
            _alternateRow = false;
        }

        /// <summary>
        /// Tables fill the width with 5 pt after them. A row is complete only once as many cells as
        /// columns have been added.
        /// </summary>
        private static PdfPTable CreateTable(int columns) => new PdfPTable(columns) { WidthPercentage = 100, SpacingAfter = 5 };

        /// <summary>
        /// Passes exactly two cells, which matches the two-column tables made by CreateTable(2).
        /// </summary>
        private void AddRow(PdfPTable table, string label, string value) => AddCells(table, label, value);

        /// <summary>
        /// One shaded row; the first cell is the bold label, the rest are values.
        /// </summary>
        private void AddCells(PdfPTable table, params string[] values)
        {
            // The colour is chosen once, so every cell of the row shares it; it is flipped after
            // the row.
            BaseColor bgColor = _alternateRow ? _secondaryColor : BaseColor.White;
            for (int i = 0; i < values.Length; i++)
            {
                var font = FontFactory.GetFont("Calibri", 10, i == 0 ? Font.BOLD : Font.NORMAL, i == 0 ? BaseColor.DarkGray : BaseColor.Black);
                // A null value prints as "-". Only the bottom border is drawn, and values after
                // the label are right-aligned.
                table.AddCell(new PdfPCell(new Phrase(values[i] ?? "-", font))
                {
                    BackgroundColor = bgColor,
                    BorderColor = _borderColor,
                    Border = Rectangle.BOTTOM_BORDER,
                    Padding = 6,
                    HorizontalAlignment = i == 0 ? Element.ALIGN_LEFT : Element.ALIGN_RIGHT
                });
            }
            _alternateRow = !_alternateRow;
        }
    }
}
