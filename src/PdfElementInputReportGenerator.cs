/*
 * Builds a styled A4 PDF listing the input values of one building element (basement, floor, roof,
 * wall or window) taken from the currently selected data in the CurrentData singleton.
 * GenerateReport opens the document, attaches a page-event helper that paints a header band,
 * footer band and page number on every page, and then dispatches on the element type to a chain of
 * section builders. Each section starts with AddSectionHeader, which draws a banner and resets the
 * row shading, then fills a two-column label/value table through the AddTableRow family. Most
 * numeric rows are skipped when the value is zero or null, so a section may show only its banner.
 * The shared _alternateRow flag carries the zebra shading from one row to the next, so tables must
 * be built one at a time in sequence.
 */
using System;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.draw;
using UValueCalculator.Classes;
using static UValueCalculator.UValueInfo;

/// <summary>
/// Generates a detailed input element report PDF using iTextSharp,
/// with alternating row shading and section headers.
/// </summary>
public class PdfElementInputReportGenerator
{
    /// <summary>
    /// Navy used for the page title, every section banner, the separator under the title, the
    /// footer organisation line, and the header and footer bands drawn by the page event helper.
    /// </summary>
    private readonly BaseColor _primaryColor = new BaseColor(11, 59, 83); // #0B3B53 (Navy)
    /// <summary>
    /// Fill for every second row of a property table; the other rows are white, chosen in
    /// AddTableRow from _alternateRow.
    /// </summary>
    private readonly BaseColor _secondaryColor = new BaseColor(245, 247, 250); // #F5F7FA (Light Grey/Blue)
    /// <summary>
    /// Within this class the gold accent is only handed to the page event helper, which paints it
    /// over the left part of the header band.
    /// </summary>
    private readonly BaseColor _accentColor = new BaseColor(221, 186, 124); // #DDBA7C (Gold)
    /// <summary>
    /// Colour of the single bottom border drawn under each label and value cell.
    /// </summary>
    private readonly BaseColor _borderColor = new BaseColor(220, 220, 220); // Neutral border
    /// <summary>
    /// Zebra state shared by all tables in a report: false gives a white row, true a light row,
    /// flipped after each row and reset to false by each section header.
    /// </summary>
    private bool _alternateRow = false;

    /// <summary>
    /// Writes the report for one element type to filePath; the PDF content comes from
    /// CurrentData.Instance.SelectedUinfo rather than from a parameter.
    /// </summary>
    public void GenerateReport(EntityTypes element, string filePath)
    {
        // Margins are left 40, right 40, top 80 and bottom 50 points; the top and bottom margins
        // keep flowing content clear of the 60-point header band and 30-point footer band the page
        // event draws on each page.
        var doc = new Document(PageSize.A4, 40, 40, 80, 50);
        // Registers the system font directories so the FontFactory.GetFont("Calibri", ...) lookups
        // used throughout can find the font by name.
        FontFactory.RegisterDirectories();

        // The finally block closes the document on normal exit, on the early "No data selected."
        // return and when a section builder throws, so whatever was added so far is flushed.
        try
        {
            // Setup PDF writer with header/footer
            var writer = PdfWriter.GetInstance(doc, new FileStream(filePath, FileMode.Create));
            // The page event is attached before doc.Open so the header and footer bands are drawn
            // on the first page as well as the rest; the element name is upper-cased into the band
            // title, e.g. Roof gives "ROOF INPUT REPORT".
            writer.PageEvent = new PdfReportPageEventHelper(_primaryColor, _accentColor, element.ToString().ToUpper() + " INPUT REPORT");

            doc.Open();

            // The big title is added before the data check, so even an empty report carries the
            // title block.
            AddHeader(doc, element.ToString().ToUpper() + " INPUT SPECIFICATION");

            // Every section builder reads from this selected object, and the GeneralInfo helpers
            // fetch it again from the singleton, so it must not change while the report is being
            // written.
            var data = CurrentData.Instance.SelectedUinfo;
            // With nothing selected the report holds only the title block and this message; the
            // return skips the footer paragraph, but the finally block still closes the file.
            if (data == null)
            {
                doc.Add(new Paragraph("No data selected."));
                return;
            }

            // Each case passes the matching sub-object of the selection; an element value not
            // listed here adds no sections, and the footer follows the title directly.
            switch (element)
            {
                case EntityTypes.Basement:
                    AddBasementSections(doc, data.Basement);
                    break;
                case EntityTypes.Floor:
                    AddFloorSections(doc, data.Floor);
                    break;
                case EntityTypes.Roof:
                    AddRoofSections(doc, data.Roof);
                    break;
                case EntityTypes.Wall:
                    AddWallSections(doc, data.Wall);
                    break;
                case EntityTypes.Window:
                    AddWindowSections(doc, data.Window);
                    break;
            }

            // The closing paragraph goes after every section so it ends the flowing content on the
            // last page.
            AddFooter(doc);
        }
        finally
        {
            doc.Close();
        }
    }

    /// <summary>
    /// Basement output is a general-information table followed by a dimensions table; the
    /// dimensions repeat four of the general rows but use the non-nullable zero check.
    /// </summary>
    private void AddBasementSections(Document document, Basement basement)
    {
        // General Information
        AddGeneralInfo(document, "Basement");
        
        // Basement Dimensions
        AddBasementDimensions(document, basement);
    }

    /// <summary>
    /// Renders the thermal properties banner and adds a property table with no rows to the
    /// document.
    /// </summary>
    private void AddFloorThermalProperties(Document document, UFloor floor)
    {
        AddSectionHeader(document, "THERMAL PROPERTIES");
        var table = CreatePropertyTable();
        document.Add(table);
    }

    /// <summary>
    /// Lists public properties of any object by reflection, in the order the runtime returns them,
    /// skipping names that start with "Prop" or "_".
    /// </summary>
    private void AddGenericProperties(Document document, object element)
    {
        AddSectionHeader(document, "PROPERTIES");
        var table = CreatePropertyTable();
        
        foreach (var prop in element.GetType().GetProperties())
        {
            if (!prop.Name.StartsWith("Prop") && !prop.Name.StartsWith("_"))
            {
                // A null property value becomes an empty string here, so AddTableRow's "-"
                // placeholder never appears for rows from this method.
                var value = prop.GetValue(element)?.ToString() ?? "";
                AddTableRow(table, prop.Name + ":", value);
            }
        }
        
        document.Add(table);
    }

    /// <summary>
    /// Called only for the three suspended floor types; the floor type string row is omitted when
    /// null or empty, the transmittance row when it is zero.
    /// </summary>
    private void AddFloorDeckDetails(Document document, UFloor floor)
    {
        AddSectionHeader(document, "FLOOR DECK DETAILS");
        var table = CreatePropertyTable();
        AddTableRowIfNotEmpty(table, "Floor Deck Type:", floor.FloorDeckDetailFloorType);
        AddTableRowIfValue(table, "Transmittance:", floor.FloorDeckDetailTranmittance);
        // The surface-resistance flag is always printed as Yes or No, so this table has at least
        // one row.
        AddTableRow(table, "Include Surfaces:", floor.FloorDeckDetailSurfaceResistance ? "Yes" : "No");
        document.Add(table);
    }

    /// <summary>
    /// Each edge insulation value is shown with three decimals and left out when it is exactly
    /// zero.
    /// </summary>
    private void AddEdgeInsulationDetails(Document document, UFloor floor)
    {
        AddSectionHeader(document, "EDGE INSULATION");
        var table = CreatePropertyTable();
        AddTableRowIfValue(table, "Horizontal Depth:", floor.EdgeInsulation_Horizontal_depth);
        AddTableRowIfValue(table, "Horizontal DN:", floor.EdgeInsulation_Horizontal_DN);
        AddTableRowIfValue(table, "Horizontal Lambda:", floor.EdgeInsulation_Horizontal_Lambda);
        document.Add(table);
    }

    /// <summary>
    /// Same zero-skipping rule as the edge insulation table, applied to the under-floor inputs.
    /// </summary>
    private void AddUnderFloorSpaceDetails(Document document, UFloor floor)
    {
        AddSectionHeader(document, "UNDER FLOOR SPACE");
        var table = CreatePropertyTable();
        AddTableRowIfValue(table, "Thermal Resistance:", floor.UnderFloor_Rg);
        AddTableRowIfValue(table, "Wind Speed:", floor.UnderFloor_v);
        AddTableRowIfValue(table, "Shelter Factor:", floor.UnderFloor_fw);
        document.Add(table);
    }

    /// <summary>
    /// String variant of the conditional row: null and "" both suppress the row, while
    /// whitespace-only text is still printed.
    /// </summary>
    private void AddTableRowIfNotEmpty(PdfPTable table, string label, string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            AddTableRow(table, label, value);
        }
    }

    /// <summary>
    /// Reads the floor from the singleton, not from a parameter; elementType only prefixes the
    /// first label, giving "Floor Type:".
    /// </summary>
    private void AddGeneralInfoFloor(Document document, string elementType)
    {
        AddSectionHeader(document, "GENERAL INFORMATION");
        
        var table = CreatePropertyTable();
        var floor = CurrentData.Instance.SelectedUinfo.Floor;
        
        // The enum member name is printed as it stands, e.g. FloorTypes.SuspendedTimberFloor
        // prints "SuspendedTimberFloor".
        AddTableRow(table, elementType + " Type:", floor.FloorType.ToString());
        AddTableRowIfNotEmpty(table, "Name:", floor.Name);
        AddTableRowIfNotEmpty(table, "Ground Type:", floor.GroundType);
        // AddPropertyRowIfValue drops the row when the value is null or exactly 0 and otherwise
        // prints three decimals, e.g. 12.5 gives "12.500".
        AddPropertyRowIfValue(table, "Exposed Perimeter (m):", floor.ExposedPerimeter);
        AddPropertyRowIfValue(table, "Floor Area (m²):", floor.FloorArea);
        AddPropertyRowIfValue(table, "Wall Thickness (mm):", floor.WallThickness);
        
        document.Add(table);
    }

    /// <summary>
    /// Sections appear in a fixed order: general, dimensions, thermal, optional deck details, edge
    /// insulation, under-floor space, fixings.
    /// </summary>
    private void AddFloorSections(Document document, UFloor floor)
    {
        AddGeneralInfoFloor(document, "Floor");
        AddFloorDimensions(document, floor);
        AddFloorThermalProperties(document, floor);
        
        // Deck details are printed only for the suspended timber and the two suspended steel joist
        // floor types; solid floor types skip that section.
        if (floor.FloorType == UFloor.FloorTypes.SuspendedTimberFloor || 
            floor.FloorType == UFloor.FloorTypes.SuspendedSteelJoistsInsulationBetween ||
            floor.FloorType == UFloor.FloorTypes.SuspendedSteelJoistsInsulationAboveOnly)
        {
            AddFloorDeckDetails(document, floor);
        }
        
        AddEdgeInsulationDetails(document, floor);
        AddUnderFloorSpaceDetails(document, floor);
        AddFloorFixingDetails(document, floor);
    }

    /// <summary>
    /// Renders the fixing details banner and adds a property table with no rows.
    /// </summary>
    private void AddFloorFixingDetails(Document document, UFloor floor)
    {
        AddSectionHeader(document, "FIXING DETAILS");
        var table = CreatePropertyTable();
        document.Add(table);
    }

    /// <summary>
    /// Basement general information, read straight from the singleton; the basement parameter
    /// passed to AddBasementSections is the same object on the GenerateReport path.
    /// </summary>
    private void AddGeneralInfo(Document document, string elementType)
    {
        AddSectionHeader(document, "GENERAL INFORMATION");
        
        var table = CreatePropertyTable();
        var basement = CurrentData.Instance.SelectedUinfo.Basement;
        
        AddTableRow(table, elementType + " Type:", basement.BasementType.ToString());
        AddTableRowIfNotEmpty(table, "Name:", basement.Name);
        AddTableRowIfNotEmpty(table, "Ground Type:", basement.GroundType);
        AddPropertyRowIfValue(table, "Exposed Perimeter (m):", basement.ExposedPerimeter);
        AddPropertyRowIfValue(table, "Floor Area (m²):", basement.FloorArea);
        AddPropertyRowIfValue(table, "Wall Thickness (mm):", basement.WallThickness);
        AddPropertyRowIfValue(table, "Average Depth (m):", basement.AveDepth);
        AddPropertyRowIfValue(table, "Floor Height (m):", basement.FloorHeight);
        AddPropertyRowIfValue(table, "Resistance Floor:", basement.ThermalResistanceFloor);
        AddPropertyRowIfValue(table, "Resistance Wall:", basement.ThermalResistanceWall);
        AddPropertyRowIfValue(table, "Air Change Rate:", basement.AirChangeRate);
        // Both include flags are always printed, as Yes or No, even when every numeric row above
        // was skipped.
        AddTableRow(table, "Include Walls:", basement.IncludeWalls ? "Yes" : "No");
        AddTableRow(table, "Include Floor:", basement.IncludeFloor ? "Yes" : "No");
        
        document.Add(table);
    }

    /// <summary>
    /// Numeric overloads turn the value into text with the default ToString of the current culture,
    /// without the fixed three decimals used by the IfValue helpers.
    /// </summary>
    private void AddTableRow(PdfPTable table, string label, double value)
    {
        AddTableRow(table, label, value.ToString());
    }

    private void AddTableRow(PdfPTable table, string label, int value)
    {
        AddTableRow(table, label, value.ToString());
    }

    /// <summary>
    /// Boolean overload prints Yes or No, matching the inline ternaries used elsewhere.
    /// </summary>
    private void AddTableRow(PdfPTable table, string label, bool value)
    {
        AddTableRow(table, label, value ? "Yes" : "No");
    }

    /// <summary>
    /// Nullable overloads print the row only when a value is present; unlike AddPropertyRowIfValue,
    /// a zero is still printed.
    /// </summary>
    private void AddTableRowIfNotEmpty(PdfPTable table, string label, double? value)
    {
        if (value.HasValue)
        {
            AddTableRow(table, label, value.Value);
        }
    }

    private void AddTableRowIfNotEmpty(PdfPTable table, string label, int? value)
    {
        if (value.HasValue)
        {
            AddTableRow(table, label, value.Value);
        }
    }

    private void AddTableRowIfNotEmpty(PdfPTable table, string label, bool? value)
    {
        if (value.HasValue)
        {
            AddTableRow(table, label, value.Value);
        }
    }

    /// <summary>
    /// Title block at the top of the first page: a 20-point bold Calibri title in the primary
    /// colour, an italic grey subtitle, then a full-width rule.
    /// </summary>
    private void AddHeader(Document document, string titleText)
    {
        var titleFont = FontFactory.GetFont("Calibri", 20, Font.BOLD, _primaryColor);
        var title = new Paragraph(titleText, titleFont)
        {
            Alignment = Element.ALIGN_CENTER, // Keep center for title but applied to whole block
            SpacingBefore = 10,
            SpacingAfter = 5
        };
        document.Add(title);

        var subtitleFont = new Font(Font.HELVETICA, 10, Font.ITALIC, BaseColor.Gray);
        var subtitle = new Paragraph("Detailed Project Input Specification", subtitleFont)
        {
            Alignment = Element.ALIGN_CENTER,
            SpacingAfter = 15
        };
        document.Add(subtitle);
        
        // Horizontal line separator
        document.Add(new Paragraph(new Chunk(new LineSeparator(1f, 100, _primaryColor, Element.ALIGN_CENTER, -5))));
    }

    /// <summary>
    /// Each section opens with a one-cell full-width table that acts as a banner: navy fill, no
    /// border, white bold upper-cased text, 20 points above and 10 below.
    /// </summary>
    private void AddSectionHeader(Document document, string sectionTitle)
    {
        var table = new PdfPTable(1) { WidthPercentage = 100, SpacingBefore = 20, SpacingAfter = 10 };
        var font = FontFactory.GetFont("Calibri", 11, Font.BOLD, BaseColor.White);
        var cell = new PdfPCell(new Phrase(sectionTitle.ToUpper(), font))
        {
            BackgroundColor = _primaryColor,
            Border = 0,
            PaddingLeft = 10,
            PaddingTop = 6,
            PaddingBottom = 6,
            VerticalAlignment = Element.ALIGN_MIDDLE
        };
        table.AddCell(cell);
        document.Add(table);
        // Resetting the flag here makes the first row of every section white and the second light
        // grey, regardless of how many rows the previous section had.
        _alternateRow = false;
    }

    /// <summary>
    /// Dimension rows use the non-nullable zero check, so each value shown has three decimals and
    /// zero values are dropped.
    /// </summary>
    private void AddBasementDimensions(Document document, Basement basement)
    {
        AddSectionHeader(document, "DIMENSIONS");
        
        var table = CreatePropertyTable();
        AddTableRowIfValue(table, "Exposed Perimeter (m):", basement.ExposedPerimeter);
        AddTableRowIfValue(table, "Floor Area (m²):", basement.FloorArea);
        AddTableRowIfValue(table, "Wall Thickness (mm):", basement.WallThickness);
        AddTableRowIfValue(table, "Average Depth (m):", basement.AveDepth);
        
        document.Add(table);
    }

    private void AddFloorDimensions(Document document, UFloor floor)
    {
        AddSectionHeader(document, "DIMENSIONS");
        
        var table = CreatePropertyTable();
        AddTableRowIfValue(table, "Exposed Perimeter (m):", floor.ExposedPerimeter);
        AddTableRowIfValue(table, "Floor Area (m²):", floor.FloorArea);
        AddTableRowIfValue(table, "Wall Thickness (mm):", floor.WallThickness);
        
        document.Add(table);
    }

    /// <summary>
    /// Two equal columns, label on the left and value on the right, spanning the full text width
    /// with 5 points after the table.
    /// </summary>
    private PdfPTable CreatePropertyTable()
    {
        var table = new PdfPTable(2) { WidthPercentage = 100, SpacingAfter = 5 };
        table.SetWidths(new float[] { 50f, 50f });
        return table;
    }

    /// <summary>
    /// Central row writer that all other row helpers end in; it reads the current shading, adds the
    /// label and value cells, then flips the flag so rows alternate, e.g. three rows after a banner
    /// are white, light, white.
    /// </summary>
    private void AddTableRow(PdfPTable table, string label, string value)
    {
        BaseColor bgColor = _alternateRow ? _secondaryColor : BaseColor.White;
        
        // Labels are bold dark grey Calibri 10; only the bottom border is drawn, giving a ruled
        // list instead of a grid.
        var cellLabel = new PdfPCell(new Phrase(label, FontFactory.GetFont("Calibri", 10, Font.BOLD, BaseColor.DarkGray)))
        {
            BackgroundColor = bgColor,
            BorderColor = _borderColor,
            Border = Rectangle.BOTTOM_BORDER,
            Padding = 6,
            PaddingLeft = 10
        };
        table.AddCell(cellLabel);
        
        // A null value becomes "-", while an empty string prints a blank cell; the roof section
        // headings depend on that difference.
        var cellValue = new PdfPCell(new Phrase(value ?? "-", FontFactory.GetFont("Calibri", 10, Font.NORMAL, BaseColor.Black)))
        {
            BackgroundColor = bgColor,
            BorderColor = _borderColor,
            Border = Rectangle.BOTTOM_BORDER,
            Padding = 6,
            PaddingRight = 10,
            HorizontalAlignment = Element.ALIGN_RIGHT // Value aligned right
        };
        table.AddCell(cellValue);
        
        // The flip happens after both cells are added, so label and value of one row always share
        // a background.
        _alternateRow = !_alternateRow;
    }

    /// <summary>
    /// Prints the value with three decimals ("F3" in the current culture) unless it is exactly 0;
    /// int arguments widen to double, so a count of 4 prints as "4.000".
    /// </summary>
    private void AddTableRowIfValue(PdfPTable table, string label, double value)
    {
        if (value != 0)
            AddTableRow(table, label, value.ToString("F3"));
    }

    /// <summary>
    /// Same rule as AddTableRowIfValue but also skips null; plain double arguments convert to
    /// double? implicitly.
    /// </summary>
    private void AddPropertyRowIfValue(PdfPTable table, string label, double? value)
    {
        if (value.HasValue && value.Value != 0)
            AddTableRow(table, label, value.Value.ToString("F3"));
    }

    /// <summary>
    /// End-of-content block: two blank lines, a small italic end marker, a thin grey rule, the
    /// organisation name in bold primary colour, then a grey contact line.
    /// </summary>
    private void AddFooter(Document document)
    {
        var footer = new Paragraph
        {
            Alignment = Element.ALIGN_CENTER,
            SpacingBefore = 30
        };

        footer.Add(new Phrase("\n\nSPECIFICATION END\n", new Font(Font.HELVETICA, 8, Font.ITALIC, BaseColor.Gray)));
        // A Chunk wrapping a LineSeparator draws a horizontal rule inline in the paragraph; the -1
        // offset places it just under the marker text.
        footer.Add(new Chunk(new LineSeparator(0.5f, 100, BaseColor.LightGray, Element.ALIGN_CENTER, -1)));
        footer.Add(new Phrase("Northwind Assessors\n", new Font(Font.HELVETICA, 10, Font.BOLD, _primaryColor)));
        footer.Add(new Phrase("info@northwind.example | www.northwind.example", new Font(Font.HELVETICA, 8, Font.NORMAL, BaseColor.Gray)));

        document.Add(footer);
    }

    /// <summary>
    /// Wall general information, read from the singleton; several rows appear only when a related
    /// setting makes them meaningful.
    /// </summary>
    private void AddGeneralInfoWall(Document document, string elementType)
    {
        AddSectionHeader(document, "GENERAL INFORMATION");
        
        var table = CreatePropertyTable();
        var wall = CurrentData.Instance.SelectedUinfo.Wall;
        
        AddTableRow(table, elementType + " Type:", wall.WallType.ToString());
        AddTableRowIfNotEmpty(table, "Name:", wall.Name);
        AddTableRow(table, "Ventilation Type:", wall.Ventilation.ToString());
        AddTableRow(table, "Emissivity Mode:", wall.Emissivity.ToString());
        
        // The specified emissivity is shown only in the Overturn mode, and even then only when it
        // is non-zero.
        if (wall.Emissivity == UWall.EmissivityMode.Overturn)
        {
            AddPropertyRowIfValue(table, "Specified Emissivity:", wall.EmissivitySpecified);
        }
        
        AddTableRow(table, "Default Resistance:", wall.DefaultResistance ? "Yes" : "No");
        AddTableRow(table, "User Specified Resistance:", wall.UserSpecifiedResistance ? "Yes" : "No");
        
        // Ventilation resistance values are shown only when the user chose to specify the
        // resistance.
        if (wall.UserSpecifiedResistance)
        {
            AddPropertyRowIfValue(table, "Ventilation Resistance:", wall.VentResistance);
            AddPropertyRowIfValue(table, "Ventilation RSe:", wall.VentRSe);
        }
        
        // Air gap rows need a strictly positive delta U; a zero or negative value hides all three.
        if (wall.AirDeltaU > 0)
        {
            AddTableRow(table, "Air Gap Level:", wall.AirLevel.ToString());
            AddPropertyRowIfValue(table, "Air Gap Layer:", wall.AirLayer);
            AddPropertyRowIfValue(table, "Air Gap Delta U:", wall.AirDeltaU);
        }
        
        document.Add(table);
    }

    /// <summary>
    /// Sections for a wall: general and common properties always, then one frame-type section
    /// chosen by WallType, then wind posts, fixings and ties, each gated by its own condition.
    /// </summary>
    private void AddWallSections(Document document, UWall wall)
    {
        AddGeneralInfoWall(document, "Wall");
        AddWallCommonProperties(document, wall);
        
        // Type-specific sections
        switch (wall.WallType)
        {
            case UWall.WallTypes.TimberFramedInsulationBetweenStuds:
            case UWall.WallTypes.TimberFramedInsulationBetweenBeams:
            case UWall.WallTypes.TimberFramedWarmFrameOrHybrid:
                AddTimberFrameDetails(document, wall);
                break;
            case UWall.WallTypes.LightSteelFrameColdFrame:
            case UWall.WallTypes.LightSteelFrameHybrid:
            case UWall.WallTypes.LightSteelFrameWarmFrame:
                AddSteelFrameDetails(document, wall);
                break;
            case UWall.WallTypes.TwinSkinMetalPanelBracketSystems:
            case UWall.WallTypes.TwinSkinMetalPanelSpacer:
                AddTwinSkinPanelDetails(document, wall);
                break;
            case UWall.WallTypes.WallWithRainscreenCladding:
                AddRainscreenDetails(document, wall);
                break;
            case UWall.WallTypes.InsulatedConcreteFormwork:
                AddConcreteFormworkDetails(document, wall);
                break;
        }
        
        // Common sub-sections if present
        if (wall.IncludeWindPost)
        {
            AddWindPostDetails(document, wall);
        }
        
        if (wall.FixingNumber > 0)
        {
            AddFixingDetails(document, wall);
        }
        
        if (wall.WallTilesNumber > 0)
        {
            AddWallTieDetails(document, wall);
        }
    }

    /// <summary>
    /// Roof general information with type-specific rows and indented sub-groups all inside the one
    /// table, each group gated by its delta value.
    /// </summary>
    private void AddGeneralInfoRoof(Document document, string elementType)
    {
        AddSectionHeader(document, "GENERAL INFORMATION");
        
        var table = CreatePropertyTable();
        var roof = CurrentData.Instance.SelectedUinfo.Roof;
        
        AddTableRow(table, elementType + " Type:", roof.RoofType.ToString());
        AddTableRowIfNotEmpty(table, "Name:", roof.Name);
        
        // Roof type specific properties
        switch (roof.RoofType)
        {
            case URoof.RoofTypes.PitchedRoofInsulatedCeiling:
            case URoof.RoofTypes.PitchedRoofInsulatedSlope:
            case URoof.RoofTypes.PitchedRoofInsulatedSlopeFlatCeiling:
                AddPropertyRowIfValue(table, "Pitch Angle:", roof.Pitched);
                AddPropertyRowIfValue(table, "Space Layer:", roof.RoofSpacelayer);
                AddPropertyRowIfValue(table, "Pitch Correction Delta U:", roof.DeltaPitched);
                break;
                
            case URoof.RoofTypes.FlatRoofInsulationBetweenTimberJoists:
            case URoof.RoofTypes.FlatRoofInsulationBetweenSteelBeams:
                AddPropertyRowIfValue(table, "Beam Spacing (in):", roof.Beamspacing);
                AddPropertyRowIfValue(table, "Beam Depth (in):", roof.BeamDepth);
                AddTableRow(table, "50mm Flange:", roof.OffGroundJoistFlange50 ? "Yes" : "No");
                AddTableRow(table, "80mm Flange:", roof.OffGroundJoistFlange80 ? "Yes" : "No");
                AddPropertyRowIfValue(table, "Beam Delta U:", roof.DeltaBeam);
                break;
                
            case URoof.RoofTypes.FlatRoofInverted:
                AddPropertyRowIfValue(table, "Inversion Factor:", roof.FactorRoofInverted);
                AddPropertyRowIfValue(table, "Precipitation Rate:", roof.RateRoofInverted);
                AddPropertyRowIfValue(table, "Inversion Layer:", roof.InvertedLayerNum);
                AddPropertyRowIfValue(table, "Inversion Delta U:", roof.DeltaInverted);
                break;
                
            case URoof.RoofTypes.TwinSkinMetalPanelBracketSystem:
            case URoof.RoofTypes.TwinSkinMetalPanelSpacerSystem:
                AddTableRowIfNotEmpty(table, "Spacer Type:", roof.SpacerDetailType);
                AddPropertyRowIfValue(table, "Spacer Lambda:", roof.SpacerLambda);
                AddPropertyRowIfValue(table, "Spacer Separation (in):", roof.SpacerSeperation);
                AddPropertyRowIfValue(table, "Spacer Delta U:", roof.DeltaSpacer);
                break;
        }
        
        // Air gap properties
        if (roof.AirDeltaU > 0)
        {
            // A heading row uses an empty value, which prints a blank cell instead of "-"; the
            // sub-rows below it are indented by two leading spaces in their labels.
            AddTableRow(table, "Air Gap Properties:", "");
            AddPropertyRowIfValue(table, "  Air Gap Level:", roof.AirLevel);
            AddPropertyRowIfValue(table, "  Air Gap Layer:", roof.AirLayer);
            AddPropertyRowIfValue(table, "  Air Gap Delta U:", roof.AirDeltaU);
        }
        
        // Fixings
        if (roof.DeltaLambdaF > 0 || roof.DeltaLambdaB > 0)
        {
            AddTableRow(table, "Fixings Details:", "");
            if (roof.DeltaLambdaF > 0)
            {
                AddTableRowIfNotEmpty(table, "  Fixing Layer:", roof.Fixing_Layer);
                AddPropertyRowIfValue(table, "  Number of Fixings:", roof.RoofNumFixing);
                AddPropertyRowIfValue(table, "  Cross Section (in²):", roof.RoofCrossSection);
                AddPropertyRowIfValue(table, "  Lambda:", roof.FixingLambdaF);
                AddPropertyRowIfValue(table, "  Fixing Delta U:", roof.DeltaLambdaF);
            }
            if (roof.DeltaLambdaB > 0)
            {
                AddTableRowIfNotEmpty(table, "  Bracket Layer:", roof.Brackets_Layer);
                AddPropertyRowIfValue(table, "  Number of Brackets:", roof.RoofNumB);
                AddPropertyRowIfValue(table, "  Bracket Cross Section (in²):", roof.RoofCrossSectionB);
                AddPropertyRowIfValue(table, "  Bracket Lambda:", roof.FixingLambdaB);
                AddPropertyRowIfValue(table, "  Bracket Delta U:", roof.DeltaLambdaB);
            }
        }
        
        // Sheet profile
        if (roof.DeltaLambdaSheet > 0)
        {
            AddTableRow(table, "Sheet Profile Details:", "");
            AddPropertyRowIfValue(table, "  Separation (in):", roof.SheetProfileSeperation);
            AddPropertyRowIfValue(table, "  Width (in):", roof.SheetProfileWidth);
            AddPropertyRowIfValue(table, "  Depth (in):", roof.SheetProfileDepth);
            AddTableRow(table, "  Insulation Compressed:", roof.SheetProfileInsulationCompressed ? "Yes" : "No");
            AddPropertyRowIfValue(table, "  Sheet Profile Delta U:", roof.DeltaLambdaSheet);
        }
        
        // Loft fraction
        if (roof.LoftFraction > 0)
        {
            AddTableRow(table, "Loft Hatch Details:", "");
            AddPropertyRowIfValue(table, "  Fraction (%):", roof.LoftFraction);
            AddPropertyRowIfValue(table, "  Insulation Thickness (in):", roof.RoofloftInsulationThickness);
            AddPropertyRowIfValue(table, "  Loft Hatch Delta U:", roof.DelatLoftFraction);
        }
        
        document.Add(table);
    }

    /// <summary>
    /// Roof sections: general, common, one type-specific section, then loft hatch and lighting when
    /// their conditions hold.
    /// </summary>
    private void AddRoofSections(Document document, URoof roof)
    {
        AddGeneralInfoRoof(document, "Roof");
        AddRoofCommonProperties(document, roof);
        
        // Type-specific sections
        switch (roof.RoofType)
        {
            case URoof.RoofTypes.PitchedRoofInsulatedCeiling:
            case URoof.RoofTypes.PitchedRoofInsulatedSlope:
            case URoof.RoofTypes.PitchedRoofInsulatedSlopeFlatCeiling:
                AddPitchedRoofDetails(document, roof);
                break;
            case URoof.RoofTypes.FlatRoofInsulationBetweenTimberJoists:
            case URoof.RoofTypes.FlatRoofInsulationBetweenSteelBeams:
                AddFlatRoofDetails(document, roof);
                break;
            case URoof.RoofTypes.TwinSkinMetalPanelBracketSystem:
            case URoof.RoofTypes.TwinSkinMetalPanelSpacerSystem:
                // Resolves to the URoof overload of AddTwinSkinPanelDetails; overload choice is by
                // the static type of the argument.
                AddTwinSkinPanelDetails(document, roof);
                break;
            case URoof.RoofTypes.FlatRoofInverted:
                AddInvertedRoofDetails(document, roof);
                break;
        }
        
        // Loft hatch section
        if (roof.PropHasLoftHatch)
        {
            AddLoftHatchDetails(document, roof);
        }
        
        // Lighting section
        if (roof.PropRecessedLightFraction > 0)
        {
            AddLightingDetails(document, roof);
        }
    }

    /// <summary>
    /// Every row here is zero-skipped, so a roof with all these values at 0 shows just the banner.
    /// </summary>
    private void AddRoofCommonProperties(Document document, URoof roof)
    {
        AddSectionHeader(document, "COMMON PROPERTIES");
        
        var table = CreatePropertyTable();
        AddTableRowIfValue(table, "Pitch Angle:", roof.Pitched);
        AddTableRowIfValue(table, "Total Thickness:", roof.PropTotalThickness);
        AddTableRowIfValue(table, "External Surface Resistance:", roof.PropExternalSurfaceResistance);
        AddTableRowIfValue(table, "Internal Surface Resistance:", roof.PropInternalSurfaceResistance);
        
        document.Add(table);
    }

    private void AddPitchedRoofDetails(Document document, URoof roof)
    {
        AddSectionHeader(document, "PITCHED ROOF DETAILS");
        
        var table = CreatePropertyTable();
        AddTableRowIfValue(table, "Rail Spacing:", roof.RailSpacing);
        AddTableRowIfValue(table, "Rail Width:", roof.RailWidth);
        AddTableRowIfValue(table, "Space Layer:", roof.RoofSpacelayer);
        AddTableRowIfValue(table, "Delta Pitched:", roof.DeltaPitched);
        
        // The light fittings fraction is printed only for the insulated-slope-with-flat-ceiling
        // variant, and only when non-zero.
        if (roof.RoofType == URoof.RoofTypes.PitchedRoofInsulatedSlopeFlatCeiling)
            AddTableRowIfValue(table, "Light Fittings Fraction:", roof.PropPitchedLightFittings);
        
        document.Add(table);
    }

    /// <summary>
    /// Flange flags are always printed; the correction factor and deltas follow the zero-skipping
    /// rule.
    /// </summary>
    private void AddFlatRoofDetails(Document document, URoof roof)
    {
        AddSectionHeader(document, "FLAT ROOF DETAILS");
        
        var table = CreatePropertyTable();
        AddTableRowIfValue(table, "Beam Spacing:", roof.Beamspacing);
        AddTableRowIfValue(table, "Beam Depth:", roof.BeamDepth);
        AddTableRow(table, "50mm Flange:", roof.OffGroundJoistFlange50 ? "Yes" : "No");
        AddTableRow(table, "80mm Flange:", roof.OffGroundJoistFlange80 ? "Yes" : "No");
        AddTableRowIfValue(table, "Delta Beam:", roof.DeltaBeam);
        AddTableRowIfValue(table, "Correction Factor:", roof.PropFlatFx);
        
        // Sheet profile dimensions are added only for flat roofs with insulation between steel
        // beams.
        if (roof.RoofType == URoof.RoofTypes.FlatRoofInsulationBetweenSteelBeams)
        {
            AddTableRowIfValue(table, "Sheet Profile Width:", roof.SheetProfileWidth);
            AddTableRowIfValue(table, "Sheet Profile Depth:", roof.SheetProfileDepth);
            AddTableRow(table, "Insulation Compressed:", roof.SheetProfileInsulationCompressed ? "Yes" : "No");
        }
        
        document.Add(table);
    }

    private void AddTwinSkinPanelDetails(Document document, URoof roof)
    {
        AddSectionHeader(document, "TWIN SKIN PANEL DETAILS");
        
        var table = CreatePropertyTable();
        // Spacer type goes through the string overload, so a null spacer type prints "-" instead
        // of being omitted.
        AddTableRow(table, "Spacer Type:", roof.SpacerDetailType);
        AddTableRowIfValue(table, "Spacer Lambda:", roof.SpacerLambda);
        AddTableRowIfValue(table, "Spacer Separation:", roof.SpacerSeperation);
        AddTableRowIfValue(table, "Outer Thickness:", roof.SpacerOuterThickness);
        AddTableRowIfValue(table, "Inner Thickness:", roof.SpacerInnerThickness);
        AddTableRowIfValue(table, "Insulation Thickness:", roof.SpaceInsulationThickness);
        AddTableRowIfValue(table, "Delta Spacer:", roof.DeltaSpacer);
        
        document.Add(table);
    }

    private void AddInvertedRoofDetails(Document document, URoof roof)
    {
        AddSectionHeader(document, "INVERTED ROOF DETAILS");
        
        var table = CreatePropertyTable();
        AddTableRowIfValue(table, "Inversion Factor:", roof.FactorRoofInverted);
        AddTableRowIfValue(table, "Inversion Rate:", roof.RateRoofInverted);
        AddTableRowIfValue(table, "Delta Inverted:", roof.DeltaInverted);
        // The layer number is printed with ToString even when zero, unlike the zero-filtered rows
        // around it.
        AddTableRow(table, "Inverted Layer:", roof.InvertedLayerNum.ToString());
        
        document.Add(table);
    }

    private void AddLoftHatchDetails(Document document, URoof roof)
    {
        AddSectionHeader(document, "LOFT HATCH DETAILS");
        
        var table = CreatePropertyTable();
        // Hard-coded Yes because AddRoofSections calls this only when PropHasLoftHatch is true.
        AddTableRow(table, "Loft Hatch Present:", "Yes");
        AddTableRow(table, "Insulation Layer:", roof.Loft_Layer.ToString());
        AddTableRowIfValue(table, "Insulation Thickness:", roof.RoofloftInsulationThickness);
        AddTableRowIfValue(table, "Fraction:", roof.LoftFraction);
        AddTableRowIfValue(table, "Delta Loft Fraction:", roof.DelatLoftFraction);
        AddTableRowIfValue(table, "Delta Loft Thickness:", roof.DelatLoftThickness);
        
        document.Add(table);
    }

    /// <summary>
    /// All lighting rows are zero-skipped, so only the recessed fraction row, which the caller
    /// requires to be positive, is sure to show.
    /// </summary>
    private void AddLightingDetails(Document document, URoof roof)
    {
        AddSectionHeader(document, "LIGHTING DETAILS");
        
        var table = CreatePropertyTable();
        AddTableRowIfValue(table, "Recessed Light Fraction:", roof.PropRecessedLightFraction);
        AddTableRowIfValue(table, "Recessed Brackets:", roof.RoofRecessedBrackets);
        AddTableRowIfValue(table, "Fixing Layer:", roof.Fixing_Layer);
        AddTableRowIfValue(table, "Cross Section:", roof.RoofCrossSection);
        AddTableRowIfValue(table, "Lambda Fixing:", roof.FixingLambdaF);
        AddTableRowIfValue(table, "Delta Lambda F:", roof.DeltaLambdaF);
        
        document.Add(table);
    }

    /// <summary>
    /// Wall common properties: thickness and surface resistances are zero-skipped, while emissivity
    /// mode and ventilation type are always printed.
    /// </summary>
    private void AddWallCommonProperties(Document document, UWall wall)
{
    AddSectionHeader(document, "COMMON PROPERTIES");
    
    var table = CreatePropertyTable();
    AddTableRowIfValue(table, "Total Thickness:", wall.PropTotalThickness);
    AddTableRowIfValue(table, "External Surface Resistance:", wall.PropExternalSurfaceResistance);
    AddTableRowIfValue(table, "Internal Surface Resistance:", wall.PropInternalSurfaceResistance);
    AddTableRow(table, "Emissivity Mode:", wall.Emissivity.ToString());
    
    if (wall.Emissivity == UWall.EmissivityMode.Overturn)
        AddTableRowIfValue(table, "Specified Emissivity:", wall.EmissivitySpecified);
    
    AddTableRow(table, "Ventilation Type:", wall.Ventilation.ToString());
    
    // Opening length is relevant and printed only for the slightly ventilated option.
    if (wall.Ventilation == UWall.VentilationType.SlightlyVentilated)
        AddTableRowIfValue(table, "Opening Length:", wall.OpeningLength);
    
    document.Add(table);
}

/// <summary>
/// Shared by the three timber-framed wall types; the adjustment factor flag is added only for the
/// warm frame or hybrid type.
/// </summary>
private void AddTimberFrameDetails(Document document, UWall wall)
{
    AddSectionHeader(document, "TIMBER FRAME DETAILS");
    
    var table = CreatePropertyTable();
    AddTableRowIfValue(table, "Stud Spacing:", wall.StudSpace);
    AddTableRowIfValue(table, "Stud Depth:", wall.StudDepth);
    AddTableRow(table, "50mm Flange:", wall.OffGroundJoistFlange50 ? "Yes" : "No");
    AddTableRow(table, "80mm Flange:", wall.OffGroundJoistFlange80 ? "Yes" : "No");
    AddTableRowIfValue(table, "Delta Stud:", wall.DeltaStud);
    
    if (wall.WallType == UWall.WallTypes.TimberFramedWarmFrameOrHybrid)
        AddTableRow(table, "Include Adjustment Factors:", wall.IncludeAdjFactions ? "Yes" : "No");
    
    document.Add(table);
}

/// <summary>
/// Shared by the three light steel frame types; steel type and flange width go through whichever
/// AddTableRow overload matches their property types, so they are printed even when empty.
/// </summary>
private void AddSteelFrameDetails(Document document, UWall wall)
{
    AddSectionHeader(document, "STEEL FRAME DETAILS");
    
    var table = CreatePropertyTable();
    AddTableRowIfValue(table, "Stud Spacing:", wall.StudSpace);
    AddTableRowIfValue(table, "Stud Depth:", wall.StudDepth);
    AddTableRow(table, "Steel Type:", wall.SteelType);
    AddTableRow(table, "Flange Width:", wall.FlangeWidth);
    AddTableRowIfValue(table, "Delta Stud:", wall.DeltaStud);
    
    // Only the warm-frame steel type gets the adjustment factor row.
    if (wall.WallType == UWall.WallTypes.LightSteelFrameWarmFrame)
        AddTableRow(table, "Include Adjustment Factors:", wall.IncludeAdjFactions ? "Yes" : "No");
    
    document.Add(table);
}

/// <summary>
/// Wall overload of the twin skin section, picked by the UWall parameter; the wall model stores the
/// spacer values under different property names than the roof.
/// </summary>
private void AddTwinSkinPanelDetails(Document document, UWall wall)
{
    AddSectionHeader(document, "TWIN SKIN PANEL DETAILS");
    
    var table = CreatePropertyTable();
    AddTableRow(table, "Spacer Type:", wall.ZSpacerDetailType);
    AddTableRowIfValue(table, "Spacer Lambda:", wall.SpacerInsulationLambda);
    AddTableRowIfValue(table, "Spacer Separation:", wall.SpacerSeperation);
    AddTableRowIfValue(table, "Outer Thickness:", wall.SpacerOuterThickness);
    AddTableRowIfValue(table, "Inner Thickness:", wall.SpacerInnerThickness);
    AddTableRowIfValue(table, "Insulation Thickness:", wall.SpaceInsulationThickness);
    AddTableRowIfValue(table, "Delta Spacer:", wall.SpaceDeltaUDeltaU);
    
    document.Add(table);
}

/// <summary>
/// Rainscreen section: the default-calculation flag is always printed, and the manual inputs only
/// when the default is off.
/// </summary>
private void AddRainscreenDetails(Document document, UWall wall)
{
    AddSectionHeader(document, "RAINSCREEN DETAILS");
    
    var table = CreatePropertyTable();
    AddTableRow(table, "Default Calculation:", wall.RainScreedDefault ? "Yes" : "No");
    
    if (!wall.RainScreedDefault)
    {
        AddTableRowIfValue(table, "Length:", wall.RainScreedLength);
        AddTableRowIfValue(table, "Area:", wall.RainScreedArea);
        AddTableRowIfValue(table, "Thermal Transmittance:", wall.RainScreedThermalTransmittance);
    }
    
    AddTableRowIfValue(table, "Number per m²:", wall.NumPerMeterSquared);
    AddTableRowIfValue(table, "Point Thermal Transmittance:", wall.PointThermalTransmittance);
    
    AddTableRowIfValue(table, "Delta U:", wall.RainScreedDeltaU);
    
    document.Add(table);
}

private void AddConcreteFormworkDetails(Document document, UWall wall)
{
    AddSectionHeader(document, "CONCRETE FORMWORK DETAILS");
    
    var table = CreatePropertyTable();
    // The formwork flag is shown as a word: true prints Metal, false prints Plastic.
    AddTableRow(table, "Formwork Type:", wall.FormworkMetal ? "Metal" : "Plastic");
    AddTableRowIfValue(table, "Connector Type:", wall.ConnectorType);
    AddTableRowIfValue(table, "Number of Connectors:", wall.Connectors);
    AddTableRowIfValue(table, "Delta U:", wall.FormworkDeltaUV);
    
    document.Add(table);
}

/// <summary>
/// Hard-coded Yes because AddWallSections calls this only when IncludeWindPost is true.
/// </summary>
private void AddWindPostDetails(Document document, UWall wall)
{
    AddSectionHeader(document, "WIND POST DETAILS");
    
    var table = CreatePropertyTable();
    AddTableRow(table, "Include Wind Posts:", "Yes");
    AddTableRowIfValue(table, "Length:", wall.WindPostLength);
    AddTableRowIfValue(table, "Area:", wall.WindPostArea);
    AddTableRow(table, "Use Specified Psi:", wall.IncludeWindPost_Psi_Specified ? "Yes" : "No");
    
    // The psi value row is shown only when the user supplied their own psi, and then only when
    // non-zero.
    if (wall.IncludeWindPost_Psi_Specified)
    {
        AddTableRowIfValue(table, "Psi Value:", wall.WindPostsPsiValue);
    }
    
    AddTableRowIfValue(table, "Delta U:", wall.WindPostDeltaU);
    
    document.Add(table);
}

/// <summary>
/// Called only when FixingNumber is positive, so the count row always appears; it prints with three
/// decimals, e.g. 8 gives "8.000".
/// </summary>
private void AddFixingDetails(Document document, UWall wall)
{
    AddSectionHeader(document, "FIXING DETAILS");
    
    var table = CreatePropertyTable();
    AddTableRow(table, "Fixing Layer:", wall.FixingLayer.ToString());
    AddTableRowIfValue(table, "Number of Fixings:", wall.FixingNumber);
    AddTableRowIfValue(table, "Cross Section:", wall.FixingCrossSec);
    AddTableRowIfValue(table, "Lambda:", wall.FixingLambda);
    AddTableRowIfValue(table, "Delta U:", wall.FixingDeltaU);
    
    document.Add(table);
}

/// <summary>
/// Called only when WallTilesNumber is positive, with the same layout as the fixing section.
/// </summary>
private void AddWallTieDetails(Document document, UWall wall)
{
    AddSectionHeader(document, "WALL TILE DETAILS");
    
    var table = CreatePropertyTable();
    AddTableRow(table, "Tile Layer:", wall.WallTileLayer.ToString());
    AddTableRowIfValue(table, "Number of Tiles:", wall.WallTilesNumber);
    AddTableRowIfValue(table, "Cross Section:", wall.WallTilesCrossSection);
    AddTableRowIfValue(table, "Lambda:", wall.WallTilesLambda);
    AddTableRowIfValue(table, "Delta U:", wall.WallTilesDeltaU);
    
    document.Add(table);
}

/// <summary>
/// Window general information from the singleton; the frame type enum name fills the "Window Type:"
/// row at the top, and the string Type property fills a second row.
/// </summary>
private void AddGeneralInfoWindow(Document document, string elementType)
{
    AddSectionHeader(document, "GENERAL INFORMATION");
    
    var table = CreatePropertyTable();
    var window = CurrentData.Instance.SelectedUinfo.Window;
    
    AddTableRow(table, elementType + " Type:", window.FrameType.ToString());
    AddTableRowIfNotEmpty(table, "Name:", window.Name);
    AddTableRowIfNotEmpty(table, "Window Type:", window.Type);
    AddTableRowIfNotEmpty(table, "Orientation:", window.Orientation);
    AddPropertyRowIfValue(table, "Height (m):", window.WindowHeight);
    AddPropertyRowIfValue(table, "Width (m):", window.WindowWidth);
    AddPropertyRowIfValue(table, "Angle:", window.WindowAngle);
    AddTableRow(table, "Include Divider:", window.IncludeDivider ? "Yes" : "No");
    
    document.Add(table);
}

/// <summary>
/// Window sections: general, common, one frame-material section chosen by FrameType, then glazing
/// and edge-of-glass, which are always added.
/// </summary>
private void AddWindowSections(iTextSharp.text.Document document, UWindow window)
{
    AddGeneralInfoWindow(document, "Window");
    AddWindowCommonProperties(document, window);
    
    // Frame type specific sections
    switch (window.FrameType)
    {
        case UWindow.FrameTypes.WoodenFrame:
            AddWoodenFrameDetails(document, window);
            break;
        case UWindow.FrameTypes.PlasticFrame:
            AddPlasticFrameDetails(document, window);
            break;
        case UWindow.FrameTypes.AluminiumFrame:
            AddAluminiumFrameDetails(document, window);
            break;
        case UWindow.FrameTypes.SteelFrame:
            AddWindowSteelFrameDetails(document, window);
            break;
    }
    
    // Common glazing and edge of glass sections
    AddGlazingDetails(document, window);
    AddEdgeOfGlassDetails(document, window);
}

/// <summary>
/// Steel window frame section used by the FrameType switch: spacer type and source are always
/// printed, all numeric values are zero-skipped.
/// </summary>
private void AddWindowSteelFrameDetails(Document document, UWindow window)
{
    AddSectionHeader(document, "STEEL FRAME DETAILS");
    
    var table = CreatePropertyTable();
    AddTableRow(table, "Spacer Type:", window.Steel_SpacerType);
    AddTableRow(table, "Source:", window.SteelSource);
    AddTableRowIfValue(table, "Project Right Side:", window.Steel_Project_RSide);
    AddTableRowIfValue(table, "Project Left Side:", window.Steel_Project_LSide);
    AddTableRowIfValue(table, "Project Divider:", window.Steel_Project_Divider);
    AddTableRowIfValue(table, "Developer Right Side Inner:", window.Steel_Developer_RSide_Inner);
    AddTableRowIfValue(table, "Developer Left Side Inner:", window.Steel_Developer_LSide_Inner);
    AddTableRowIfValue(table, "Developer Divider Inner:", window.Steel_Developer_Divider_Inner);
    AddTableRowIfValue(table, "Developer Right Side Outer:", window.Steel_Developer_RSide_Outer);
    AddTableRowIfValue(table, "Developer Left Side Outer:", window.Steel_Developer_LSide_Outer);
    AddTableRowIfValue(table, "Developer Divider Outer:", window.Steel_Developer_Divider_Outer);
    AddTableRowIfValue(table, "Frame U-Value 1:", window.Steel_Frame_UValue);
    AddTableRowIfValue(table, "Frame U-Value 2:", window.Steel_Frame_UValue2);
    AddTableRowIfValue(table, "Frame U-Value 3:", window.Steel_Frame_UValue3);
    AddTableRowIfValue(table, "Linear Value:", window.Steel_linearValue);
    
    document.Add(table);
}

/// <summary>
/// Orientation is printed through the string overload, so a null orientation shows "-" here, while
/// the general table omits it.
/// </summary>
private void AddWindowCommonProperties(Document document, UWindow window)
{
    AddSectionHeader(document, "WINDOW PROPERTIES");
    
    var table = CreatePropertyTable();
    AddTableRowIfValue(table, "Height (m):", window.WindowHeight);
    AddTableRowIfValue(table, "Width (m):", window.WindowWidth);
    AddTableRowIfValue(table, "Angle:", window.WindowAngle);
    AddTableRow(table, "Orientation:", window.Orientation);
    AddTableRow(table, "Include Divider:", window.IncludeDivider ? "Yes" : "No");
    
    // The divider measurement is printed only when a divider is included and the value is
    // non-zero.
    if (window.IncludeDivider)
    {
        AddTableRowIfValue(table, "Divider Left Side:", window.DividerLeftSide);
    }
    
    document.Add(table);
}

/// <summary>
/// Wooden frame section: wood type, spacer type and source are always printed, then widths,
/// thicknesses, up to three U-values and the linear value when non-zero.
/// </summary>
private void AddWoodenFrameDetails(Document document, UWindow window)
{
    AddSectionHeader(document, "WOODEN FRAME DETAILS");
    
    var table = CreatePropertyTable();
    AddTableRow(table, "Wood Type:", window.WoodType);
    AddTableRow(table, "Spacer Type:", window.Wood_SpacerType);
    AddTableRow(table, "Source:", window.WoodSource);
    AddTableRowIfValue(table, "Left Side Width:", window.Wood_frameLSideW);
    AddTableRowIfValue(table, "Right Side Width:", window.Wood_frameRSideW);
    AddTableRowIfValue(table, "Divider Width:", window.Wood_frameDividerW);
    AddTableRowIfValue(table, "Left Side Thickness:", window.Wood_frameLSideT);
    AddTableRowIfValue(table, "Right Side Thickness:", window.Wood_frameRSideT);
    AddTableRowIfValue(table, "Divider Thickness:", window.Wood_frameDividerT);
    AddTableRowIfValue(table, "U-Value 1:", window.Wood_UValue);
    AddTableRowIfValue(table, "U-Value 2:", window.Wood_UValue2);
    AddTableRowIfValue(table, "U-Value 3:", window.Wood_UValue3);
    AddTableRowIfValue(table, "Linear Value:", window.Wood_linearValue);
    
    document.Add(table);
}

/// <summary>
/// Plastic frame section with the same pattern as the wooden one, without the thickness rows.
/// </summary>
private void AddPlasticFrameDetails(Document document, UWindow window)
{
    AddSectionHeader(document, "PLASTIC FRAME DETAILS");
    
    var table = CreatePropertyTable();
    AddTableRow(table, "Plastic Type:", window.PlasticType);
    AddTableRow(table, "Spacer Type:", window.Plastic_SpacerType);
    AddTableRow(table, "Source:", window.PlasticSource);
    AddTableRowIfValue(table, "Left Side Width:", window.Plastic_frameLSide);
    AddTableRowIfValue(table, "Right Side Width:", window.Plastic_frameRSideW);
    AddTableRowIfValue(table, "Divider Width:", window.Plastic_frameDividerW);
    AddTableRowIfValue(table, "U-Value 1:", window.Plastic_UValue);
    AddTableRowIfValue(table, "U-Value 2:", window.Plastic_UValue2);
    AddTableRowIfValue(table, "U-Value 3:", window.Plastic_UValue3);
    AddTableRowIfValue(table, "Linear Value:", window.PlasticlinearValue);
    
    document.Add(table);
}

/// <summary>
/// Aluminium frame section: outer developer values are listed before inner ones, and both frame and
/// thermal U-value triples are included.
/// </summary>
private void AddAluminiumFrameDetails(Document document, UWindow window)
{
    AddSectionHeader(document, "ALUMINIUM FRAME DETAILS");
    
    var table = CreatePropertyTable();
    AddTableRow(table, "Spacer Type:", window.Aluminium_SpacerType);
    AddTableRow(table, "Source:", window.AluminiumSource);
    AddTableRowIfValue(table, "Project Right Side:", window.Aluminium_Project_RSide);
    AddTableRowIfValue(table, "Project Left Side:", window.Aluminium_Project_LSide);
    AddTableRowIfValue(table, "Project Divider:", window.Aluminium_Project_Divider);
    AddTableRowIfValue(table, "Developer Right Side Outer:", window.Aluminium_Developer_RSide_Outer);
    AddTableRowIfValue(table, "Developer Left Side Outer:", window.Aluminium_Developer_LSide_Outer);
    AddTableRowIfValue(table, "Developer Divider Outer:", window.Aluminium_Developer_Divider_Outer);
    AddTableRowIfValue(table, "Developer Right Side Inner:", window.Aluminium_Developer_RSide_Inner);
    AddTableRowIfValue(table, "Developer Left Side Inner:", window.Aluminium_Developer_LSide_Inner);
    AddTableRowIfValue(table, "Developer Divider Inner:", window.Aluminium_Developer_Divider_Inner);
    AddTableRowIfValue(table, "Frame U-Value 1:", window.Aluminium_Frame_UValue);
    AddTableRowIfValue(table, "Frame U-Value 2:", window.Aluminium_Frame_UValue2);
    AddTableRowIfValue(table, "Frame U-Value 3:", window.Aluminium_Frame_UValue3);
    AddTableRowIfValue(table, "Thermal U-Value 1:", window.Aluminium_Thermal_UValue);
    AddTableRowIfValue(table, "Thermal U-Value 2:", window.Aluminium_Thermal_UValue2);
    AddTableRowIfValue(table, "Thermal U-Value 3:", window.Aluminium_Thermal_UValue3);
    AddTableRowIfValue(table, "Linear Value:", window.Aluminium_linearValue);
    
    document.Add(table);
}

/// <summary>
/// UWindow overload of AddSteelFrameDetails; it produces the same banner and rows as
/// AddWindowSteelFrameDetails.
/// </summary>
private void AddSteelFrameDetails(Document document, UWindow window)
{
    AddSectionHeader(document, "STEEL FRAME DETAILS");
    
    var table = CreatePropertyTable();
    AddTableRow(table, "Spacer Type:", window.Steel_SpacerType);
    AddTableRow(table, "Source:", window.SteelSource);
    AddTableRowIfValue(table, "Project Right Side:", window.Steel_Project_RSide);
    AddTableRowIfValue(table, "Project Left Side:", window.Steel_Project_LSide);
    AddTableRowIfValue(table, "Project Divider:", window.Steel_Project_Divider);
    AddTableRowIfValue(table, "Developer Right Side Inner:", window.Steel_Developer_RSide_Inner);
    AddTableRowIfValue(table, "Developer Left Side Inner:", window.Steel_Developer_LSide_Inner);
    AddTableRowIfValue(table, "Developer Divider Inner:", window.Steel_Developer_Divider_Inner);
    AddTableRowIfValue(table, "Developer Right Side Outer:", window.Steel_Developer_RSide_Outer);
    AddTableRowIfValue(table, "Developer Left Side Outer:", window.Steel_Developer_LSide_Outer);
    AddTableRowIfValue(table, "Developer Divider Outer:", window.Steel_Developer_Divider_Outer);
    AddTableRowIfValue(table, "Frame U-Value 1:", window.Steel_Frame_UValue);
    AddTableRowIfValue(table, "Frame U-Value 2:", window.Steel_Frame_UValue2);
    AddTableRowIfValue(table, "Frame U-Value 3:", window.Steel_Frame_UValue3);
    AddTableRowIfValue(table, "Linear Value:", window.Steel_linearValue);
    
    document.Add(table);
}

/// <summary>
/// Glazing type, description and the Ug flag are always printed; one of two value paths follows.
/// </summary>
private void AddGlazingDetails(Document document, UWindow window)
{
    AddSectionHeader(document, "GLAZING DETAILS");
    
    var table = CreatePropertyTable();
    AddTableRow(table, "Glazing Type:", window.GlazingType);
    AddTableRow(table, "Description:", window.GlazingDescription);
    AddTableRow(table, "Use Ug Value:", window.Ug ? "Yes" : "No");
    
    // With Ug on, the glass U-value is shown; otherwise the manual U-value is shown only when
    // SpecifyUValue is on and the value is non-zero.
    if (window.Ug)
    {
        AddTableRowIfValue(table, "Ug Value:", window.G_Uvalue);
    }
    else
    {
        AddTableRow(table, "Specify U-Value:", window.SpecifyUValue ? "Yes" : "No");
        if (window.SpecifyUValue)
        {
            AddTableRowIfValue(table, "Manual U-Value:", window.UValue);
        }
    }
    
    document.Add(table);
}

/// <summary>
/// Edge-of-glass section mixing fixed constants with a value the window computes on request.
/// </summary>
private void AddEdgeOfGlassDetails(Document document, UWindow window)
{
    AddSectionHeader(document, "EDGE OF GLASS DETAILS");
    
    var table = CreatePropertyTable();
    
    // Standard values
    AddTableRowIfValue(table, "Standard Edge Width (m):", 0.063);
    
    // These depend on the current calculation state
    AddTableRowIfValue(table, "Linear Thermal Transmittance:", window.GetLinearThermalTransmittance());
    
    // Both comparisons are ordinal and case-sensitive, so the two extra rows appear only for
    // exactly "Horizontal" and "RoofWindow"; 1.1 prints as "1.100".
    if (window.Orientation == "Horizontal" && window.Type == "RoofWindow")
    {
        AddTableRowIfValue(table, "Standard Edge Of Glass Width:", 0.063);
        AddTableRowIfValue(table, "Standard Horizontal Roof Window Factor:", 1.1);
    }
    
    document.Add(table);
}

/// <summary>
/// Custom PDF page event helper drawing the header band, icon and footer band.
/// </summary>
internal class PdfReportPageEventHelper : PdfPageEventHelper
{
    /// <summary>
    /// Colours and title are captured once at construction and reused on every page end.
    /// </summary>
    private readonly BaseColor _navy;
    private readonly BaseColor _gold;
    private readonly string _reportTitle;

    /// <summary>
    /// The title string is drawn in the header band and, with a fixed prefix, in the footer band.
    /// </summary>
    public PdfReportPageEventHelper(BaseColor navy, BaseColor gold, string title)
    {
        _navy = navy;
        _gold = gold;
        _reportTitle = title;
    }

    /// <summary>
    /// Runs after each page's content is laid out and paints straight onto the page's direct
    /// content layer, in order: header strips, title, icon, footer band, footer text.
    /// </summary>
    public override void OnEndPage(PdfWriter writer, Document document)
    {
        base.OnEndPage(writer, document);
        // DirectContent lies above the flowing text, so the bands would hide any text inside them;
        // the document margins keep content out of these areas.
        PdfContentByte cb = writer.DirectContent;

        // --- Background Blocks (applied to every page) ---
        float pageWidth = document.PageSize.Width;
        float pageHeight = document.PageSize.Height;
        
        // Navy & Gold header strips
        cb.SetColorFill(_navy);
        // On A4 (595 x 842 points) the navy band covers y 782 to 842 across the whole width.
        cb.Rectangle(0, pageHeight - 60, pageWidth, 60); // Header area
        cb.Fill();
        
        cb.SetColorFill(_gold);
        // The gold strip is painted over the navy one and covers the left 80 percent, e.g. 476 of
        // 595 points, leaving a navy block on the right for the icon.
        cb.Rectangle(0, pageHeight - 60, pageWidth * 0.8f, 60); 
        cb.Fill();

        // --- Text and Icon (every page) ---
        cb.BeginText();
        
        BaseFont boldFont;
        // If resolving Calibri throws, built-in Helvetica Bold with CP1252 is used; the lookup
        // repeats on every page.
        try
        {
            boldFont = FontFactory.GetFont("Calibri", 18, Font.BOLD).GetCalculatedBaseFont(false);
        }
        catch
        {
            boldFont = BaseFont.CreateFont(BaseFont.HELVETICA_BOLD, BaseFont.CP1252, BaseFont.NOT_EMBEDDED);
        }
        
        cb.SetFontAndSize(boldFont, 18);
        cb.SetColorFill(BaseColor.White);
        // Title is placed 20 points from the left edge and 40 points below the top, e.g. y = 802
        // on A4, inside the 60-point band.
        cb.ShowTextAligned(Element.ALIGN_LEFT, _reportTitle, 20, pageHeight - 40, 0);
        
        cb.EndText();

        // Icon
        try
        {
            string iconPath = @"c:\Development\Velvevia\U-Value_northwind\git\Resources\Uvalue.ico";
            // The icon is drawn only when the file exists; any failure while loading or placing it
            // is swallowed, so pages still get their bands and text.
            if (File.Exists(iconPath))
            {
                using (System.Drawing.Icon icon = new System.Drawing.Icon(iconPath))
                {
                    using (System.Drawing.Bitmap bmp = icon.ToBitmap())
                    using (var png = new MemoryStream())
                    {
                        // The .ico is rendered to a bitmap and re-encoded as PNG bytes so
                        // Image.GetInstance can read it.
                        bmp.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                        Image iconImage = Image.GetInstance(png.ToArray());
                        iconImage.ScaleAbsolute(40, 40);
                        
                        // Center icon in the navy segment right of the gold band
                        float goldEnd = pageWidth * 0.8f;
                        float navyWidth = pageWidth * 0.2f;
                        // Centres the 40-point icon in the navy segment, e.g. on A4: 476 + (119 -
                        // 40) / 2 = 515.5; y = 792 leaves 10 points above and below inside the
                        // band.
                        float iconX = goldEnd + (navyWidth - 40) / 2f;
                        float iconY = pageHeight - 50;
                        
                        iconImage.SetAbsolutePosition(iconX, iconY);
                        cb.AddImage(iconImage);
                    }
                }
            }
        }
        catch { /* Fail silent if icon missing */ }

        // Footer
        cb.SetColorFill(_navy);
        // Footer band is the bottom 30 points of the page, inside the 50-point bottom margin.
        cb.Rectangle(0, 0, pageWidth, 30);
        cb.Fill();
        
        cb.BeginText();
        BaseFont footFont;
        try
        {
            // Same fallback pattern as the header font, using regular Helvetica.
            footFont = FontFactory.GetFont("Calibri", 9, Font.NORMAL).GetCalculatedBaseFont(false);
        }
        catch
        {
            footFont = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, BaseFont.NOT_EMBEDDED);
        }
        
        cb.SetFontAndSize(footFont, 9);
        cb.SetColorFill(BaseColor.White);
        // The footer text sits 20 points from the left and 10 points above the page bottom.
        cb.ShowTextAligned(Element.ALIGN_LEFT, "NORTHWIND - " + _reportTitle, 20, 10, 0);
        
        // writer.PageNumber is the page currently ending, so each page shows its own number,
        // right-aligned 20 points from the right edge.
        string pageNum = string.Format("Page {0}", writer.PageNumber);
        cb.ShowTextAligned(Element.ALIGN_RIGHT, pageNum, pageWidth - 20, 10, 0);
        
        cb.EndText();
    }
}
}
