/*
 * Writes a fixed user guide PDF with iTextSharp, using the same page layout, colours and page
 * decoration as the reports. The output is a centred title and a rule, then each entry of Sections
 * as a bold heading followed by its paragraphs. All the text lives in the static Sections array,
 * so changing the guide means editing that array, whose order is the printed order.
 */
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.draw;

namespace UValueCalculator.Report
{
    /// <summary>
    /// Writes a short user guide as a PDF in the look of the reports, overwriting any earlier one.
    /// </summary>
    public class UserGuideGenerator
    {
        /// <summary>
        /// These are the only two colours the title, headings and page event need. Their values are
        /// the same as the report generator's primary and accent colours.
        /// </summary>
        private readonly BaseColor _primaryColor = new BaseColor(11, 59, 83); // #0B3B53 (Navy)
        private readonly BaseColor _accentColor = new BaseColor(221, 186, 124); // #DDBA7C (Gold)

        /// <summary>
        /// Section titles with their paragraphs, in the order they are printed.
        /// </summary>
        private static readonly (string Title, string[] Lines)[] Sections =
        {
            ("Adding Elements", new[]
            {
                "Use Add Wall, Add Floor, Add Roof, Add Window or Add Basement on the left. The new element is listed, selected and opened in the main area.",
                "Choose the element's type at the top of its view (wall, floor or roof type, window frame type, basement type). The inputs that the type needs are shown below it.",
                "Dropping a material from the material list onto the element list creates a new element named after the material, with the material as its first layer."
            }),
            ("Layers and Materials", new[]
            {
                "Walls, floors, roofs and basements are built from layers between the internal and external surface resistances. Add Layer and Add Air Layer insert a layer; Delete, Move Up and Move Down act on the selected layer. Thickness is in mm, conductivity in W/mK and resistance in m²K/W.",
                "The material list on the right can be searched and cleared, grouped by element and type, and shown with all its columns. Drag a material onto the open element, or double-click it, to add it as a layer. Detach opens the list in a window of its own.",
                "Material Library opens the library window; the chosen material is added to the open element. Select Material opens the insulation picker, which sets the selected layer's name and conductivity."
            }),
            ("BRE Defaults", new[]
            {
                "The BRE Defaults box fills the open element with the reference layers and inputs of its type, for checking results against the BRE test cases. The status bar shows whether it is on."
            }),
            ("The Element List", new[]
            {
                "Right-click an element to rename it or move it up or down; the order is kept when the project is saved. The Edit menu copies, renames and deletes the selected element."
            }),
            ("Projects", new[]
            {
                "File > New starts an empty project, Open loads a .uvp project file, and Recent Projects lists the last ten opened or saved. Save and Save As write the project to a .uvp file."
            }),
            ("Reports", new[]
            {
                "Reports > Input Report lists the inputs of the selected element. Reports > Calculation Report and File > Print recalculate it and write its layers, totals, correction terms and U-value.",
                "Reports and this guide are written to Documents/RalteFen/PDF and opened when ready."
            }),
            ("Calculation Methods", new[]
            {
                "Walls: BS EN ISO 6946 (twin skin metal panel bracket systems: SCI Technical Information Sheet P312).",
                "Floors and basements: BS EN ISO 6946 and BS EN ISO 13370.",
                "Roofs: BRE Digest 465, BRE IP 10/02 and BS EN ISO 6946.",
                "Windows: BS EN ISO 10077-1."
            })
        };

        /// <summary>
        /// FileMode.Create creates or truncates outputPath. The finally block closes the document,
        /// so it is closed even when adding a paragraph throws.
        /// </summary>
        public void GenerateGuide(string outputPath)
        {
            // A4 with the report margins in points: 40 at the sides, 80 at the top and 50 at the
            // bottom. The system fonts are registered so that "Calibri" resolves by name.
            var doc = new Document(PageSize.A4, 40, 40, 80, 50);
            FontFactory.RegisterDirectories();

            try
            {
                var writer = PdfWriter.GetInstance(doc, new FileStream(outputPath, FileMode.Create));
                // The page event is set before Open so that the first page also gets the
                // decoration, titled "USER GUIDE".
                writer.PageEvent = new PdfElementInputReportGenerator.PdfReportPageEventHelper(_primaryColor, _accentColor, "USER GUIDE");
                doc.Open();

                doc.Add(new Paragraph("U-VALUE CALCULATOR USER GUIDE", FontFactory.GetFont("Calibri", 20, Font.BOLD, _primaryColor))
                {
                    Alignment = Element.ALIGN_CENTER,
                    SpacingBefore = 10,
                    SpacingAfter = 15
                });
                doc.Add(new Paragraph(new Chunk(new LineSeparator(1f, 100, _primaryColor, Element.ALIGN_CENTER, -5))));

                // Deconstructs each tuple of the static array. Headings are 13 pt bold with 14 pt
                // before them, and paragraphs are 10 pt with 4 pt after them.
                foreach (var (title, lines) in Sections)
                {
                    doc.Add(new Paragraph(title, FontFactory.GetFont("Calibri", 13, Font.BOLD, _primaryColor)) { SpacingBefore = 14, SpacingAfter = 4 });
                    foreach (var line in lines)
                    {
                        doc.Add(new Paragraph(line, FontFactory.GetFont("Calibri", 10, Font.NORMAL, BaseColor.Black)) { SpacingAfter = 4 });
                    }
                }
            }
            finally
            {
                doc.Close();
            }
        }
    }
}
