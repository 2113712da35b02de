// Stand-in for the report engine host: its processing step, without data binding. A definition's
// sections and items become processing items with their styles resolved; the detail section becomes
// the one detail of one group. It also gives the host's page header/footer evaluation.
using System;
using Telerik.Reporting.Drawing;

namespace Telerik.Reporting.Processing
{
	public static class ProcessingBuilder
	{
		public static Report Build(Telerik.Reporting.Report definition)
		{
			Report report = new Report();
			Copy(definition, report, definition);
			report.PageSettings = definition.PageSettings;
			report.Size = new SizeU(definition.Width, Unit.Zero);
			Group group = null;
			// Telerik Reporting reports can hold group header and footer sections, but here they
			// throw NotSupportedException, and every detail section goes into one shared group.
			foreach (Telerik.Reporting.ReportItemBase item in definition.Items)
			{
				Telerik.Reporting.ReportSectionBase section = item as Telerik.Reporting.ReportSectionBase;
				if (section is PageHeaderSection)
					report.PageHeader = Section(new PageSection(), section, definition);
				else if (section is PageFooterSection)
					report.PageFooter = Section(new PageSection(), section, definition);
				else if (section is ReportHeaderSection)
					report.ReportHeader = Section(new ReportSection(), section, definition);
				else if (section is ReportFooterSection)
					report.ReportFooter = Section(new ReportSection(), section, definition);
				else if (section is Telerik.Reporting.DetailSection)
				{
					if (group == null)
					{
						group = new Group();
						report.Groups.Add(group);
					}
					group.Details.Add(Section(new DetailSection(), section, definition));
				}
				else
					throw new NotSupportedException("Report part " + item.GetType().Name);
			}
			return report;
		}

		/// <summary>
		/// Sets the text of page header and footer text boxes from their values, with {PageNumber}
		/// and {PageCount} replaced; it fits the EvaluateHeaderFooterExpressions callback.
		/// </summary>
		public static void EvaluatePageExpressions(int pageNumber, int pageCount, Report report)
		{
			foreach (PageSection section in new PageSection[] { report.PageHeader, report.PageFooter })
				if (section != null)
					Evaluate(section, pageNumber, pageCount);
		}

		static void Evaluate(ReportItemBase item, int pageNumber, int pageCount)
		{
			TextBox textBox = item as TextBox;
			if (textBox != null && textBox.Value is string)
				textBox.Text = ((string)textBox.Value).Replace("{PageNumber}", pageNumber.ToString()).Replace("{PageCount}", pageCount.ToString());
			foreach (ReportItemBase child in item.Items)
				Evaluate(child, pageNumber, pageCount);
		}

		static T Section<T>(T target, Telerik.Reporting.ReportSectionBase section, Telerik.Reporting.Report definition) where T : ReportItemBase
		{
			Copy(section, target, definition);
			target.Size = new SizeU(definition.Width, section.Height);
			return target;
		}

		static void Copy(Telerik.Reporting.ReportItemBase source, ReportItemBase target, Telerik.Reporting.Report definition)
		{
			target.Name = source.Name;
			target.Visible = source.Visible;
			Style style = new Style();
			foreach (StyleRule rule in definition.StyleSheet)
				if (rule.Matches(source))
					style.MergeFrom(rule.Style);
			style.MergeFrom(source.Style);
			target.Style = style;
			Telerik.Reporting.ReportItem placed = source as Telerik.Reporting.ReportItem;
			if (placed != null)
			{
				target.Location = placed.Location;
				target.Size = placed.Size;
			}
			if (source is Telerik.Reporting.ReportSectionBase || source is Telerik.Reporting.Panel)
				foreach (Telerik.Reporting.ReportItemBase child in source.Items)
					target.Items.Add(Item(child, definition));
		}

		/// <summary>
		/// Only text boxes and panels are turned into processing items. Other items that Telerik
		/// Reporting supports, such as tables or pictures, throw here.
		/// </summary>
		static ReportItemBase Item(Telerik.Reporting.ReportItemBase source, Telerik.Reporting.Report definition)
		{
			ReportItemBase target;
			Telerik.Reporting.TextBox textBox = source as Telerik.Reporting.TextBox;
			if (textBox != null)
			{
				TextBox processed = new TextBox();
				processed.Value = textBox.Value;
				processed.Text = Convert.ToString(textBox.Value);
				processed.Multiline = textBox.Multiline;
				processed.TextWrap = textBox.TextWrap;
				processed.CanGrow = textBox.CanGrow;
				processed.CanShrink = textBox.CanShrink;
				target = processed;
			}
			else if (source is Telerik.Reporting.Panel)
				target = new Panel();
			else
				throw new NotSupportedException("Report item " + source.GetType().Name);
			Copy(source, target, definition);
			return target;
		}
	}
}
