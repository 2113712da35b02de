/*
 * Defines a Telerik report on A4 pages with 0.5 cm margins and a 4 cm body width: one detail
 * section holding one fixed-text box, plus stylesheet rules for Table items with the named
 * Corporate styles.
 */
namespace ReportLibrary
{
    /// <summary>
    /// Summary description for SampleReport.
    /// </summary>
    public class SampleReport : global::Telerik.Reporting.Report
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private global::Telerik.Reporting.DetailSection detailSection;
        /// <summary>
        /// Sits 0.3 cm left and 0.2 cm down inside the 0.8 cm detail section.
        /// </summary>
        private global::Telerik.Reporting.TextBox textBox1;

        #region Component Designer generated code
        /// <summary>
        /// Required method for telerik Reporting designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            global::Telerik.Reporting.Drawing.StyleRule styleRule1 = new global::Telerik.Reporting.Drawing.StyleRule();
            global::Telerik.Reporting.Drawing.StyleRule styleRule2 = new global::Telerik.Reporting.Drawing.StyleRule();
            global::Telerik.Reporting.Drawing.DescendantSelector descendantSelector36 = new global::Telerik.Reporting.Drawing.DescendantSelector();
            global::Telerik.Reporting.Drawing.StyleRule styleRule7 = new global::Telerik.Reporting.Drawing.StyleRule();
            global::Telerik.Reporting.Drawing.DescendantSelector descendantSelector37 = new global::Telerik.Reporting.Drawing.DescendantSelector();
            global::Telerik.Reporting.Drawing.StyleRule styleRule8 = new global::Telerik.Reporting.Drawing.StyleRule();
            global::Telerik.Reporting.Drawing.DescendantSelector descendantSelector38 = new global::Telerik.Reporting.Drawing.DescendantSelector();
            global::Telerik.Reporting.Drawing.StyleRule styleRule14 = new global::Telerik.Reporting.Drawing.StyleRule();
            global::Telerik.Reporting.Drawing.DescendantSelector descendantSelector39 = new global::Telerik.Reporting.Drawing.DescendantSelector();
            global::Telerik.Reporting.Drawing.StyleRule styleRule15 = new global::Telerik.Reporting.Drawing.StyleRule();
            global::Telerik.Reporting.Drawing.DescendantSelector descendantSelector40 = new global::Telerik.Reporting.Drawing.DescendantSelector();
            this.detailSection = new global::Telerik.Reporting.DetailSection();
            this.textBox1 = new global::Telerik.Reporting.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            // 
            // detailSection
            // 
            this.detailSection.Height = new global::Telerik.Reporting.Drawing.Unit(0.80000001192092896, global::Telerik.Reporting.Drawing.UnitType.Cm);
            this.detailSection.Items.AddRange(new global::Telerik.Reporting.ReportItemBase[] {
            this.textBox1});
            this.detailSection.Name = "detailSection";
            // 
            // textBox1
            // 
            this.textBox1.Location = new global::Telerik.Reporting.Drawing.PointU(new global::Telerik.Reporting.Drawing.Unit(0.29999995231628418, global::Telerik.Reporting.Drawing.UnitType.Cm), new global::Telerik.Reporting.Drawing.Unit(0.20000000298023224, global::Telerik.Reporting.Drawing.UnitType.Cm));
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new global::Telerik.Reporting.Drawing.SizeU(new global::Telerik.Reporting.Drawing.Unit(3.2999999523162842, global::Telerik.Reporting.Drawing.UnitType.Cm), new global::Telerik.Reporting.Drawing.Unit(0.30000004172325134, global::Telerik.Reporting.Drawing.UnitType.Cm));
            this.textBox1.Value = "Sample report";
            // 
            // SampleReport
            // 
            this.Items.AddRange(new global::Telerik.Reporting.ReportItemBase[] {
            this.detailSection});
            this.PageSettings.Landscape = false;
            this.PageSettings.Margins.Bottom = new global::Telerik.Reporting.Drawing.Unit(0.5, global::Telerik.Reporting.Drawing.UnitType.Cm);
            this.PageSettings.Margins.Left = new global::Telerik.Reporting.Drawing.Unit(0.5, global::Telerik.Reporting.Drawing.UnitType.Cm);
            this.PageSettings.Margins.Right = new global::Telerik.Reporting.Drawing.Unit(0.5, global::Telerik.Reporting.Drawing.UnitType.Cm);
            this.PageSettings.Margins.Top = new global::Telerik.Reporting.Drawing.Unit(0.5, global::Telerik.Reporting.Drawing.UnitType.Cm);
            this.PageSettings.PaperKind = System.Drawing.Printing.PaperKind.A4;
            this.Style.BackgroundColor = System.Drawing.Color.White;
            styleRule1.Selectors.AddRange(new global::Telerik.Reporting.Drawing.ISelector[] {
            new global::Telerik.Reporting.Drawing.StyleSelector(typeof(global::Telerik.Reporting.Table), "Corporate.TableNormal")});
            styleRule1.Style.BackgroundColor = System.Drawing.Color.White;
            styleRule1.Style.BorderColor.Default = System.Drawing.Color.Black;
            styleRule1.Style.BorderStyle.Default = global::Telerik.Reporting.Drawing.BorderType.Solid;
            styleRule1.Style.BorderWidth.Default = new global::Telerik.Reporting.Drawing.Unit(1D, global::Telerik.Reporting.Drawing.UnitType.Pixel);
            styleRule1.Style.Color = System.Drawing.Color.Black;
            styleRule1.Style.Font.Name = "Tahoma";
            styleRule1.Style.Font.Size = new global::Telerik.Reporting.Drawing.Unit(8D, global::Telerik.Reporting.Drawing.UnitType.Point);
            descendantSelector36.Selectors.AddRange(new global::Telerik.Reporting.Drawing.ISelector[] {
            new global::Telerik.Reporting.Drawing.TypeSelector(typeof(global::Telerik.Reporting.Table)),
            new global::Telerik.Reporting.Drawing.StyleSelector(typeof(global::Telerik.Reporting.ReportItem), "Corporate.TableGroup")});
            styleRule2.Selectors.AddRange(new global::Telerik.Reporting.Drawing.ISelector[] {
            descendantSelector36});
            styleRule2.Style.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(230)))), ((int)(((byte)(237)))));
            styleRule2.Style.BorderColor.Default = System.Drawing.Color.Black;
            styleRule2.Style.BorderStyle.Default = global::Telerik.Reporting.Drawing.BorderType.Solid;
            styleRule2.Style.BorderWidth.Default = new global::Telerik.Reporting.Drawing.Unit(1D, global::Telerik.Reporting.Drawing.UnitType.Pixel);
            descendantSelector37.Selectors.AddRange(new global::Telerik.Reporting.Drawing.ISelector[] {
            new global::Telerik.Reporting.Drawing.TypeSelector(typeof(global::Telerik.Reporting.Table)),
            new global::Telerik.Reporting.Drawing.StyleSelector(typeof(global::Telerik.Reporting.ReportItem), "Corporate.GrandTotal")});
            styleRule7.Selectors.AddRange(new global::Telerik.Reporting.Drawing.ISelector[] {
            descendantSelector37});
            styleRule7.Style.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(141)))), ((int)(((byte)(156)))), ((int)(((byte)(183)))));
            styleRule7.Style.BorderColor.Default = System.Drawing.Color.Black;
            styleRule7.Style.BorderStyle.Default = global::Telerik.Reporting.Drawing.BorderType.Solid;
            styleRule7.Style.BorderWidth.Default = new global::Telerik.Reporting.Drawing.Unit(1D, global::Telerik.Reporting.Drawing.UnitType.Pixel);
            descendantSelector38.Selectors.AddRange(new global::Telerik.Reporting.Drawing.ISelector[] {
            new global::Telerik.Reporting.Drawing.TypeSelector(typeof(global::Telerik.Reporting.Table)),
            new global::Telerik.Reporting.Drawing.StyleSelector(typeof(global::Telerik.Reporting.ReportItem), "Corporate.SubTotal")});
            styleRule8.Selectors.AddRange(new global::Telerik.Reporting.Drawing.ISelector[] {
            descendantSelector38});
            styleRule8.Style.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(198)))), ((int)(((byte)(206)))), ((int)(((byte)(219)))));
            styleRule8.Style.BorderColor.Default = System.Drawing.Color.Black;
            styleRule8.Style.BorderStyle.Default = global::Telerik.Reporting.Drawing.BorderType.Solid;
            styleRule8.Style.BorderWidth.Default = new global::Telerik.Reporting.Drawing.Unit(1D, global::Telerik.Reporting.Drawing.UnitType.Pixel);
            descendantSelector39.Selectors.AddRange(new global::Telerik.Reporting.Drawing.ISelector[] {
            new global::Telerik.Reporting.Drawing.TypeSelector(typeof(global::Telerik.Reporting.Table)),
            new global::Telerik.Reporting.Drawing.StyleSelector(typeof(global::Telerik.Reporting.ReportItem), "Corporate.TableHeader")});
            styleRule14.Selectors.AddRange(new global::Telerik.Reporting.Drawing.ISelector[] {
            descendantSelector39});
            styleRule14.Style.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(28)))), ((int)(((byte)(58)))), ((int)(((byte)(112)))));
            styleRule14.Style.BorderColor.Default = System.Drawing.Color.Black;
            styleRule14.Style.BorderStyle.Default = global::Telerik.Reporting.Drawing.BorderType.Solid;
            styleRule14.Style.BorderWidth.Default = new global::Telerik.Reporting.Drawing.Unit(1D, global::Telerik.Reporting.Drawing.UnitType.Pixel);
            styleRule14.Style.Color = System.Drawing.Color.White;
            styleRule14.Style.VerticalAlign = global::Telerik.Reporting.Drawing.VerticalAlign.Middle;
            descendantSelector40.Selectors.AddRange(new global::Telerik.Reporting.Drawing.ISelector[] {
            new global::Telerik.Reporting.Drawing.TypeSelector(typeof(global::Telerik.Reporting.Table)),
            new global::Telerik.Reporting.Drawing.StyleSelector(typeof(global::Telerik.Reporting.ReportItem), "Corporate.TableBody")});
            styleRule15.Selectors.AddRange(new global::Telerik.Reporting.Drawing.ISelector[] {
            descendantSelector40});
            styleRule15.Style.BorderColor.Default = System.Drawing.Color.Black;
            styleRule15.Style.BorderStyle.Default = global::Telerik.Reporting.Drawing.BorderType.Solid;
            styleRule15.Style.BorderWidth.Default = new global::Telerik.Reporting.Drawing.Unit(1D, global::Telerik.Reporting.Drawing.UnitType.Pixel);
            this.StyleSheet.AddRange(new global::Telerik.Reporting.Drawing.StyleRule[] {
            styleRule1,
            styleRule2,
            styleRule7,
            styleRule8,
            styleRule14,
            styleRule15});
            this.Width = new global::Telerik.Reporting.Drawing.Unit(4D, global::Telerik.Reporting.Drawing.UnitType.Cm);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
        }
        #endregion

        /// <summary>
        /// Until InitializeComponent runs, the report has no sections or style rules.
        /// </summary>
        public SampleReport()
        {
            //
            // Required for telerik Reporting designer support
            //
            InitializeComponent();
        }
    }
}
