/*
 * Builds processing trees in code and renders them through ImageReport, one stream per page, which
 * Render decodes into bitmaps. Place, Box, Section and NewGroup set sizes and places in
 * millimetres and colour items by background. Rows and Top then scan one pixel column of a page
 * for an exact colour. At 25.4 dpi a pixel is a millimetre, so an item at the top of the body is
 * found at row 10, the top margin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using Telerik.Reporting;
using Telerik.Reporting.Drawing;
using Telerik.Reporting.Drawing.Shapes;
using Telerik.Reporting.ImageRendering;
using Telerik.Reporting.Processing;
using Xunit;

namespace Reporting.Tests
{
    /// <summary>
    /// Renders processing trees through the IMAGE extension, as the host does, and reads the pages.
    /// Most tests draw at 25.4 dpi, one pixel a millimetre, on A4 with 10 mm margins, and find
    /// items by the colour of their background.
    /// </summary>
    public class ImageRenderingTests
    {
        /// <summary>
        /// Items are matched by exact ARGB, so each colour must differ from everything else drawn
        /// in the column that is sampled.
        /// </summary>
        static readonly Color Red = Color.FromArgb(255, 0, 0);
        static readonly Color Blue = Color.FromArgb(0, 0, 255);
        static readonly Color Green = Color.FromArgb(0, 160, 0);

        /// <summary>
        /// The lists fill in step: entry i of each list belongs to the i-th stream the extension
        /// asked for, which is one page.
        /// </summary>
        class Output
        {
            public readonly List<string> Names = new List<string>();
            public readonly List<string> MimeTypes = new List<string>();
            public readonly List<MemoryStream> Streams = new List<MemoryStream>();
            public readonly List<Bitmap> Pages = new List<Bitmap>();
        }

        /// <summary>
        /// startPage and endPage of 0 mean no limit, as the page-range theory shows. Render must
        /// answer true, and only then are the recorded streams decoded.
        /// </summary>
        static Output Render(Telerik.Reporting.Processing.Report report, string format = "PNG", float dpi = 25.4f, int startPage = 0, int endPage = 0)
        {
            Output output = new Output();
            Hashtable deviceInfo = new Hashtable { { "OutputFormat", format }, { "StartPage", startPage }, { "EndPage", endPage }, { "DpiX", dpi } };
            CreateStream createStream = delegate (string name, string extension, Encoding encoding, string mimeType)
            {
                output.Names.Add(name + "." + extension);
                output.MimeTypes.Add(mimeType);
                MemoryStream stream = new MemoryStream();
                output.Streams.Add(stream);
                return stream;
            };
            IRenderingExtension extension = new ImageReport();
            Assert.True(extension.Render(report, new Hashtable(), deviceInfo, createStream, ProcessingBuilder.EvaluatePageExpressions));
            foreach (MemoryStream stream in output.Streams)
                output.Pages.Add(new Bitmap(new MemoryStream(stream.ToArray())));
            return output;
        }

        static Telerik.Reporting.Processing.Report NewReport()
        {
            Telerik.Reporting.Processing.Report report = new Telerik.Reporting.Processing.Report();
            report.PageSettings.Margins.Top = report.PageSettings.Margins.Bottom = Unit.Mm(10);
            // A4 with these margins leaves a body 190 mm wide and 277 mm high, the figures the
            // page-break tests count with.
            report.PageSettings.Margins.Left = report.PageSettings.Margins.Right = Unit.Mm(10);
            return report;
        }

        /// <summary>
        /// The place is relative to the parent section or item, in millimetres.
        /// </summary>
        static T Place<T>(T item, float left, float top, float width, float height, Color background) where T : Telerik.Reporting.Processing.ReportItemBase
        {
            item.Location = new PointU(Unit.Mm(left), Unit.Mm(top));
            item.Size = new SizeU(Unit.Mm(width), Unit.Mm(height));
            item.Style.BackgroundColor = background;
            return item;
        }

        static Telerik.Reporting.Processing.TextBox Box(float top, float height, Color background, string text = "")
        {
            // The box spans 0 to 50 mm of its section, page pixels 10 to 60 at 25.4 dpi, so the
            // default sample column x = 25 falls inside it.
            Telerik.Reporting.Processing.TextBox box = Place(new Telerik.Reporting.Processing.TextBox(), 0, top, 50, height, background);
            box.Text = text;
            return box;
        }

        static T Section<T>(float height, params Telerik.Reporting.Processing.ReportItemBase[] items) where T : Telerik.Reporting.Processing.ReportItemBase, new()
        {
            // 190 mm is the full body width, and the empty background leaves the section itself
            // uncoloured, so only its items show.
            T section = Place(new T(), 0, 0, 190, height, Color.Empty);
            foreach (Telerik.Reporting.Processing.ReportItemBase item in items)
                section.Items.Add(item);
            return section;
        }

        /// <summary>
        /// A group of details 10 mm high, each a coloured box, under a 10 mm header.
        /// </summary>
        static Telerik.Reporting.Processing.Group NewGroup(int details, Color detailColor, Color headerColor)
        {
            Telerik.Reporting.Processing.Group group = new Telerik.Reporting.Processing.Group();
            // Color.Empty means no header, which the page-range and break tests use.
            if (headerColor != Color.Empty)
                group.GroupHeader = Section<GroupSection>(10, Box(0, 10, headerColor));
            for (int i = 0; i < details; i++)
                group.Details.Add(Section<Telerik.Reporting.Processing.DetailSection>(10, Box(0, 10, detailColor)));
            return group;
        }

        /// <summary>
        /// Rows (from the paper's top, in pixels) of column x that have exactly the colour.
        /// </summary>
        static List<int> Rows(Bitmap page, Color color, int x = 25)
        {
            // Scans the whole page height. At 25.4 dpi the count of rows is the item's height in
            // millimetres, so ten details give 100.
            List<int> rows = new List<int>();
            for (int y = 0; y < page.Height; y++)
                if (page.GetPixel(x, y).ToArgb() == color.ToArgb())
                    rows.Add(y);
            return rows;
        }

        static int Top(Bitmap page, Color color, int x = 25)
        {
            List<int> rows = Rows(page, color, x);
            // -1 means the colour is not in that column, which the tests use to show an item is
            // absent from a page.
            return rows.Count == 0 ? -1 : rows[0];
        }

        [Fact]
        public void SampleReportGivesOnePngPageWithItsTextInTheTextBox()
        {
            Output output = Render(ProcessingBuilder.Build(new ReportLibrary.SampleReport()), "PNG", 96);

            Assert.Equal(new[] { "image/png" }, output.MimeTypes);
            Assert.EndsWith(".png", output.Names[0]);
            Bitmap page = output.Pages[0];
            // A4 at 96 dpi: 210 / 25.4 * 96 = 793.7 rounds to 794, and 297 / 25.4 * 96 = 1122.5
            // rounds to 1123.
            Assert.Equal((794, 1123), (page.Width, page.Height));
            Assert.Equal(96, page.HorizontalResolution, 1);

            // The text box lies at 5 + 3 mm, 5 + 2 mm and is 33 mm wide; it may grow to the text's height.
            int left = int.MaxValue, right = -1, top = int.MaxValue, bottom = -1;
            // Takes the bounding box of every dark pixel, brightness below 0.5, over the whole
            // page.
            for (int y = 0; y < page.Height; y++)
                for (int x = 0; x < page.Width; x++)
                    if (page.GetPixel(x, y).GetBrightness() < 0.5f)
                    {
                        left = Math.Min(left, x);
                        right = Math.Max(right, x);
                        top = Math.Min(top, y);
                        bottom = Math.Max(bottom, y);
                    }
            // About 3.78 pixels a millimetre, so the left bound of 8 to 10 mm is 30.2 to 37.8
            // pixels.
            float pixelsPerMm = 96 / 25.4f;
            Assert.InRange(left, 8 * pixelsPerMm, 10 * pixelsPerMm);
            Assert.InRange(top, 7 * pixelsPerMm, 9 * pixelsPerMm);
            Assert.InRange(right, 20 * pixelsPerMm, 41 * pixelsPerMm);
            Assert.InRange(bottom, 9 * pixelsPerMm, 12 * pixelsPerMm);
        }

        /// <summary>
        /// (0, 0) sends all three pages, (2, 3) and (2, 0) send pages 2 and 3, and (0, 1) sends
        /// page 1 only.
        /// </summary>
        [Theory]
        [InlineData(0, 0, new[] { 1, 2, 3 })]
        [InlineData(2, 3, new[] { 2, 3 })]
        [InlineData(2, 0, new[] { 2, 3 })]
        [InlineData(0, 1, new[] { 1 })]
        public void LongReportRunsOverPagesAndThePageRangeLimitsThePagesSent(int startPage, int endPage, int[] sent)
        {
            // 60 details of 10 mm on bodies of 277 mm: 27, 27 and 6; a detail that would cross
            // the page bottom starts the next page.
            Telerik.Reporting.Processing.Report report = NewReport();
            report.Groups.Add(NewGroup(60, Red, Color.Empty));

            Output output = Render(report, startPage: startPage, endPage: endPage);

            // Compares only the part from the first underscore, such as "_2.png", which carries
            // the page number.
            Assert.Equal(Array.ConvertAll(sent, n => "_" + n + ".png"), output.Names.ConvertAll(n => n.Substring(n.IndexOf('_'))));
            // Red rows per page: 27 details of 10 mm give 270, and the 6 left give 60.
            int[] rows = { 270, 270, 60 };
            for (int i = 0; i < sent.Length; i++)
            {
                Assert.Equal(10, Top(output.Pages[i], Red));
                Assert.Equal(rows[sent[i] - 1], Rows(output.Pages[i], Red).Count);
            }
        }

        [Fact]
        public void PageBreakBeforeASectionMovesItAndWhatFollowsToTheNextPage()
        {
            Telerik.Reporting.Processing.Report report = NewReport();
            Telerik.Reporting.Processing.Group group = NewGroup(1, Red, Color.Empty);
            Telerik.Reporting.Processing.DetailSection broken = Section<Telerik.Reporting.Processing.DetailSection>(10, Box(0, 10, Blue));
            broken.PageBreak = Telerik.Reporting.PageBreak.Before;
            group.Details.Add(broken);
            group.Details.Add(Section<Telerik.Reporting.Processing.DetailSection>(10, Box(0, 10, Green)));
            report.Groups.Add(group);

            Output output = Render(report);

            Assert.Equal(2, output.Pages.Count);
            // Page 1 holds only the first detail; the broken detail opens page 2 at 10 and the
            // detail after it follows at 20.
            Assert.Equal((10, -1, -1), (Top(output.Pages[0], Red), Top(output.Pages[0], Blue), Top(output.Pages[0], Green)));
            Assert.Equal((-1, 10, 20), (Top(output.Pages[1], Red), Top(output.Pages[1], Blue), Top(output.Pages[1], Green)));

            // A group footer breaks at its place under the details.
            report = NewReport();
            group = NewGroup(2, Red, Color.Empty);
            group.GroupFooter = Section<GroupSection>(10, Box(0, 10, Blue));
            group.GroupFooter.PageBreak = Telerik.Reporting.PageBreak.Before;
            report.Groups.Add(group);

            output = Render(report);

            // Both details stay on page 1, and the footer starts page 2 at its top.
            Assert.Equal(2, output.Pages.Count);
            Assert.Equal((10, -1), (Top(output.Pages[0], Red), Top(output.Pages[0], Blue)));
            Assert.Equal((-1, 10), (Top(output.Pages[1], Red), Top(output.Pages[1], Blue)));
        }

        /// <summary>
        /// Only WholeGroup moves the group, so its header opens page 2 at 10; the other settings
        /// leave it on page 1 at 10 + 210 = 220.
        /// </summary>
        [Theory]
        [InlineData(GroupKeepTogether.None, 0, 220)]
        [InlineData(GroupKeepTogether.WholeGroup, 1, 10)]
        [InlineData(GroupKeepTogether.FirstDetail, 0, 220)]
        [InlineData(GroupKeepTogether.LastDetail, 0, 220)]
        public void KeptTogetherGroupMovesWholeToTheNextPage(GroupKeepTogether keepTogether, int page, int headerTop)
        {
            // The first group ends at 210 mm; the second (header and 8 details, 90 mm) would cross
            // the page bottom at 277 mm.
            Telerik.Reporting.Processing.Report report = NewReport();
            // 21 details end at 210 mm of the body; the 90 mm second group would end at 300, past
            // 277.
            report.Groups.Add(NewGroup(21, Red, Color.Empty));
            Telerik.Reporting.Processing.Group kept = NewGroup(8, Green, Blue);
            kept.GroupKeepTogether = keepTogether;
            report.Groups.Add(kept);

            Output output = Render(report);

            Assert.Equal(2, output.Pages.Count);
            Assert.Equal(headerTop, Top(output.Pages[page], Blue));
            Assert.Equal(-1, Top(output.Pages[1 - page], Blue));
        }

        [Fact]
        public void FirstDetailKeptWithItsHeaderMovesTheGroupWhenTheDetailWouldCross()
        {
            // The header ends at 270 mm, just above the first detail that would cross 277 mm.
            Telerik.Reporting.Processing.Report report = NewReport();
            report.Groups.Add(NewGroup(26, Red, Color.Empty));
            Telerik.Reporting.Processing.Group kept = NewGroup(3, Green, Blue);
            kept.GroupKeepTogether = GroupKeepTogether.FirstDetail;
            report.Groups.Add(kept);

            Output output = Render(report);

            // 26 details fill 260 mm and the header would take 260 to 270; the first detail would
            // run to 280, so the header moves with it to page 2 at 10 and the detail follows at
            // 20.
            Assert.Equal(-1, Top(output.Pages[0], Blue));
            Assert.Equal((10, 20), (Top(output.Pages[1], Blue), Top(output.Pages[1], Green)));
        }

        [Fact]
        public void RepeatingGroupHeaderShowsAtTheTopOfTheNextPage()
        {
            Telerik.Reporting.Processing.Report report = NewReport();
            Telerik.Reporting.Processing.Group group = NewGroup(40, Red, Blue);
            group.GroupHeader.PrintOnEveryPage = true;
            report.Groups.Add(group);

            Output output = Render(report);

            Assert.Equal(2, output.Pages.Count);
            // Page 1 holds the header at 10 and 26 details, 270 mm; the 27th would run to 280, so
            // page 2 repeats the header and holds the last 14.
            Assert.Equal((10, 20), (Top(output.Pages[0], Blue), Top(output.Pages[0], Red)));
            Assert.Equal((10, 20), (Top(output.Pages[1], Blue), Top(output.Pages[1], Red)));
            // 26 details after the header on page 1, the other 14 under the repeated header.
            Assert.Equal((260, 140), (Rows(output.Pages[0], Red).Count, Rows(output.Pages[1], Red).Count));
        }

        /// <summary>
        /// Blue's page top is 10 + 14 = 24 when nothing changes. Hiding the text box pulls it up by
        /// 10 mm to 14, shrinking to the short text gives 17 to 20, and growing for the long text
        /// gives 37 to 70.
        /// </summary>
        [Theory]
        [InlineData("short", true, true, false, 24, 24)]
        [InlineData(LongText, true, true, false, 37, 70)]
        [InlineData(LongText, true, false, false, 24, 24)]
        [InlineData("short", true, true, true, 17, 20)]
        [InlineData("short", false, true, false, 14, 14)]
        public void TextBoxGrowsShrinksOrHidesAndMovesTheItemBelow(string text, bool visible, bool canGrow, bool canShrink, int minTop, int maxTop)
        {
            // Under a 2 mm item, a 10 mm high, 20 mm wide text box, and a blue box 2 mm below it
            // that follows the text box's change, not the item above it.
            Telerik.Reporting.Processing.TextBox upper = Place(new Telerik.Reporting.Processing.TextBox(), 40, 2, 20, 10, Color.Empty);
            upper.Text = text;
            upper.Visible = visible;
            upper.CanGrow = canGrow;
            upper.CanShrink = canShrink;
            // This 2 mm item sits at 100 mm, clear of the sampled column, and above the text box.
            Telerik.Reporting.Processing.TextBox top = Place(new Telerik.Reporting.Processing.TextBox(), 100, 0, 20, 2, Color.Empty);
            Telerik.Reporting.Processing.Report report = NewReport();
            report.Groups.Add(new Telerik.Reporting.Processing.Group());
            // The section is 22 mm high, so the blue box, 14 to 22 mm, reaches its bottom.
            report.Groups[0].Details.Add(Section<Telerik.Reporting.Processing.DetailSection>(22, top, upper, Box(14, 8, Blue)));

            Assert.InRange(Top(Render(report).Pages[0], Blue), minTop, maxTop);
        }

        /// <summary>
        /// Long enough to wrap in a 20 mm box, but its height depends on the font, hence the wide
        /// range in the theory.
        /// </summary>
        const string LongText = "a text long enough to wrap over several lines of this narrow box";

        [Fact]
        public void PageHeaderAndFooterKeepTheirPlacesAndSkipTheFirstAndLastPagesWhenAsked()
        {
            Telerik.Reporting.Processing.Report report = NewReport();
            report.PageHeader = Section<Telerik.Reporting.Processing.PageSection>(7, Box(0, 7, Blue));
            report.PageHeader.PrintOnFirstPage = false;
            report.PageFooter = Section<Telerik.Reporting.Processing.PageSection>(10, Box(0, 10, Green));
            report.PageFooter.PrintOnLastPage = false;
            report.Groups.Add(NewGroup(40, Red, Color.Empty));

            Output output = Render(report);

            // Bodies of 297 - 20 - 7 - 10 = 260 mm hold 26 details, always below the header's room.
            Assert.Equal(2, output.Pages.Count);
            // On page 1 the header is skipped, but details still start at 10 + 7 = 17; the footer
            // sits at 297 - 10 - 10 = 277.
            Assert.Equal((-1, 17, 277), (Top(output.Pages[0], Blue), Top(output.Pages[0], Red), Top(output.Pages[0], Green)));
            Assert.Equal((10, 17, -1), (Top(output.Pages[1], Blue), Top(output.Pages[1], Red), Top(output.Pages[1], Green)));
            // 40 details less the 26 on page 1 leave 14, 140 rows.
            Assert.Equal(140, Rows(output.Pages[1], Red).Count);
        }

        [Fact]
        public void PanelsSubreportsShapesPicturesAndChartsAreDrawnInTheirPlaces()
        {
            // The red box lands at page x 10 + 20 + 10 = 40 to 50 and y 10 + 5 + 10 = 25 to 35;
            // column 45 samples it.
            Telerik.Reporting.Processing.Panel panel = Place(new Telerik.Reporting.Processing.Panel(), 20, 5, 40, 30, Color.Empty);
            panel.Items.Add(Place(new Telerik.Reporting.Processing.TextBox(), 10, 10, 10, 10, Red));

            Telerik.Reporting.Processing.Report inner = new Telerik.Reporting.Processing.Report();
            inner.Groups.Add(new Telerik.Reporting.Processing.Group());
            inner.Groups[0].Details.Add(Section<Telerik.Reporting.Processing.DetailSection>(10, Place(new Telerik.Reporting.Processing.TextBox(), 5, 0, 10, 10, Blue)));
            // The inner detail's box lands at page x 10 + 80 + 5 = 95 to 105 and top 10 + 5 = 15;
            // column 100 samples it.
            Telerik.Reporting.Processing.SubReport subReport = Place(new Telerik.Reporting.Processing.SubReport(), 80, 5, 40, 20, Color.Empty);
            subReport.Report = inner;

            // The ellipse spans page x 140 to 160 from row 15; column 150 passes through its top,
            // give or take edge smoothing.
            Telerik.Reporting.Processing.Shape shape = Place(new Telerik.Reporting.Processing.Shape(), 130, 5, 20, 20, Green);
            shape.ShapeType = new EllipseShape();

            // At 25.4 dpi the 40 by 20 pixel image is 40 by 20 mm.
            Bitmap image = new Bitmap(40, 20);
            image.SetResolution(25.4f, 25.4f);
            using (Graphics g = Graphics.FromImage(image))
                g.Clear(Red);
            Telerik.Reporting.Processing.PictureBox picture = Place(new Telerik.Reporting.Processing.PictureBox(), 20, 70, 40, 40, Color.Empty);
            picture.ImageData = image;
            // Scaled proportionally into the 40 by 40 mm box, the image keeps 40 by 20 mm and is
            // centred: page rows 80 + 10 = 90 to 110, as the check at column 35 expects.
            picture.Sizing = ImageSizeMode.ScaleProportional;

            Telerik.Reporting.Processing.Chart chart = Place(new Telerik.Reporting.Processing.Chart(), 100, 70, 40, 40, Color.Empty);
            // The chart spans page x 110 to 150 and rows 80 to 120; value 2 takes the right half
            // and value 1 the left.
            chart.Values.AddRange(new double[] { 1, 2 });
            chart.BarColor = Blue;

            Telerik.Reporting.Processing.Report report = NewReport();
            report.Groups.Add(new Telerik.Reporting.Processing.Group());
            report.Groups[0].Details.Add(Section<Telerik.Reporting.Processing.DetailSection>(120, panel, subReport, shape, picture, chart));

            Bitmap page = Render(report).Pages[0];

            // Page positions: 10 mm margin plus the item's place in its parents.
            Assert.Equal(25, Top(page, Red, 45));
            // Below the red box, inside the panel, the page stays white.
            Assert.Equal(Color.White.ToArgb(), page.GetPixel(45, 36).ToArgb());
            Assert.Equal(15, Top(page, Blue, 100));
            Assert.InRange(Top(page, Green, 150), 15, 17);
            // This pixel lies near the top-left corner of the shape's square, outside the ellipse,
            // and stays white.
            Assert.Equal(Color.White.ToArgb(), page.GetPixel(141, 16).ToArgb());
            Assert.Equal((90, 20), (Top(page, Red, 35), Rows(page, Red, 35).Count));
            // The higher bar fills the chart's right half from its bottom at 120 mm.
            Assert.InRange(Top(page, Blue, 135), 80, 83);
            // The lower bar, half the higher one, starts near row 100 at column 115.
            Assert.InRange(Top(page, Blue, 115), 99, 102);
        }

        [Fact]
        public void OtherImageFormatIsWrittenWithItsMimeType()
        {
            Telerik.Reporting.Processing.Report report = NewReport();
            report.Groups.Add(NewGroup(1, Red, Color.Empty));

            Output output = Render(report, "JPEG");

            Assert.Equal(new[] { "image/jpeg" }, output.MimeTypes);
            // JPEG at 25.4 dpi gives the same 210 by 297 pixel A4 page.
            Assert.Equal((210, 297), (output.Pages[0].Width, output.Pages[0].Height));
        }

        [Fact]
        public void MetafileFormatIsRefused()
        {
            Telerik.Reporting.Processing.Report report = NewReport();
            // Render throws NotSupportedException for EMF before any page is read.
            Assert.Throws<NotSupportedException>(() => Render(report, "EMF"));
        }
    }
}
