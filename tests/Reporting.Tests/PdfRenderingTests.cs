/*
 * Builds Telerik processing reports, renders them through the PDF extension and keeps every stream
 * the renderer asks for. It then reopens the single PDF with PdfSharp to check page size, page
 * count and text found in the content stream. The long-report test uses the PNG image renderer's
 * stream count as the expected number of pages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Telerik.Reporting.Drawing;
using Telerik.Reporting.ImageRendering;
using Telerik.Reporting.Processing;
using Xunit;

namespace Reporting.Tests
{
    /// <summary>
    /// Renders processing trees through the PDF extension, as the host does, and reads the
    /// document back.
    /// </summary>
    public class PdfRenderingTests
    {
        static List<MemoryStream> Render(IRenderingExtension renderer, Report report, Hashtable deviceInfo, List<string> mimeTypes = null)
        {
            List<MemoryStream> streams = new List<MemoryStream>();
            // The renderer calls this once per output stream. Each call appends a fresh
            // MemoryStream and returns it, and records "name.extension mimeType" when a list is
            // given.
            CreateStream createStream = delegate (string name, string extension, Encoding encoding, string mimeType)
            {
                mimeTypes?.Add(name + "." + extension + " " + mimeType);
                streams.Add(new MemoryStream());
                return streams[streams.Count - 1];
            };
            // Render has to report success, or the test fails before any stream is read.
            Assert.True(renderer.Render(report, new Hashtable(), deviceInfo, createStream, ProcessingBuilder.EvaluatePageExpressions));
            return streams;
        }

        static PdfDocument RenderPdf(Report report, List<string> mimeTypes = null)
        {
            List<MemoryStream> streams = Render(new PdfReport(), report, new Hashtable(), mimeTypes);
            Assert.Single(streams);
            // ToArray copies the bytes into a new stream that is read from its start.
            return PdfReader.Open(new MemoryStream(streams[0].ToArray()), PdfDocumentOpenMode.Import);
        }

        static string PageText(PdfPage page)
        {
            // The page's content streams are merged and decompressed. Latin1 maps each byte to one
            // character, so text operators such as "(Sample report) Tj" can be searched as plain
            // text.
            return Encoding.Latin1.GetString(page.Contents.CreateSingleContent().Stream.UnfilteredValue);
        }

        [Fact]
        public void SampleReportGivesOneA4PdfPageWithItsText()
        {
            List<string> mimeTypes = new List<string>();
            using (PdfDocument document = RenderPdf(ProcessingBuilder.Build(new ReportLibrary.SampleReport()), mimeTypes))
            {
                Assert.Equal(new[] { "Report.pdf application/pdf" }, mimeTypes);
                Assert.Equal(1, document.PageCount);
                // A4 is 595 × 842 points; the sizes are rounded because they are fractional.
                Assert.Equal((595, 842), ((int)Math.Round(document.Pages[0].Width.Point), (int)Math.Round(document.Pages[0].Height.Point)));
                Assert.Contains("(Sample report) Tj", PageText(document.Pages[0]));
            }
        }

        [Fact]
        public void LongReportOfGrowingTextHasAsManyPdfPagesAsImagePagesAndTheirCountInTheFooter()
        {
            Report report = new Report();
            // The placeholders are filled in on each page, so the last page should read "Page N of
            // N".
            TextBox footer = new TextBox { Value = "Page {PageNumber} of {PageCount}", Size = new SizeU(Unit.Mm(60), Unit.Mm(5)) };
            report.PageFooter = new PageSection { Size = new SizeU(Unit.Mm(190), Unit.Mm(5)) };
            report.PageFooter.Items.Add(footer);
            Group group = new Group();
            for (int i = 0; i < 40; i++)
            {
                // Five words to a line or so: each box grows to the height of its wrapped text.
                TextBox box = new TextBox { Text = string.Join(" ", new string('x', i % 7 + 2), "the quick brown fox jumps over the lazy dog", i), Size = new SizeU(Unit.Mm(30), Unit.Mm(5)) };
                DetailSection detail = new DetailSection { Size = new SizeU(Unit.Mm(190), Unit.Mm(5)) };
                detail.Items.Add(box);
                group.Details.Add(detail);
            }
            report.Groups.Add(group);

            // The PNG renderer makes one stream per page, so its count is the reference page
            // count.
            int imagePages = Render(new ImageReport(), report, new Hashtable { { "OutputFormat", "PNG" } }).Count;
            using (PdfDocument document = RenderPdf(report))
            {
                // More than one page proves the growing boxes really paginate. With 3 pages, for
                // example, Pages[2] must contain "(Page 3 of 3) Tj".
                Assert.True(imagePages > 1);
                Assert.Equal(imagePages, document.PageCount);
                Assert.Contains("(Page " + imagePages + " of " + imagePages + ") Tj", PageText(document.Pages[imagePages - 1]));
            }
        }
    }
}
