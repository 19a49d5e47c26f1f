using System;
using System.IO;
using System.Text;
using iTextSharp.text.pdf;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UValueCalculator.Tests
{
    /// <summary>
    /// Reads a written PDF back: the decoded content streams of every page, where the report's
    /// text stands as literal strings.
    /// </summary>
    internal static class PdfText
    {
        public static string Read(string path)
        {
            var reader = new PdfReader(path);
            var text = new StringBuilder();
            for (int page = 1; page <= reader.NumberOfPages; page++)
            {
                text.Append(Encoding.Latin1.GetString(reader.GetPageContent(page)));
            }
            reader.Close();
            return text.ToString();
        }

        public static string TempFile() => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
    }
}
