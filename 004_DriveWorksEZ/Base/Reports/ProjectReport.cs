using System.Collections.Generic;

namespace DriveWorksEZ.Base.Reports
{
	/// <summary>
	/// A project report as ReportWriter writes it; every text, headers included, comes from the caller.
	/// </summary>
	public class ProjectReport
	{
		public string Title { get; set; }

		public string InformationTitle { get; set; }

		/// <summary>
		/// Project information as label and value.
		/// </summary>
		public List<KeyValuePair<string, string>> Information { get; } = new List<KeyValuePair<string, string>>();

		public ReportTable BlockSummary { get; } = new ReportTable();

		public ReportTable RelatedParameters { get; } = new ReportTable();

		/// <summary>
		/// Pictures of the exported diagram pages.
		/// </summary>
		public List<ReportPage> Pages { get; } = new List<ReportPage>();
	}

	/// <summary>
	/// A titled table: column headers and rows of cell texts.
	/// </summary>
	public class ReportTable
	{
		public string Title { get; set; }

		public string[] Columns { get; set; } = new string[0];

		public List<string[]> Rows { get; } = new List<string[]>();
	}

	/// <summary>
	/// A diagram page: its name and its picture as PNG.
	/// </summary>
	public class ReportPage
	{
		public ReportPage(string name, byte[] png)
		{
			Name = name;
			Png = png;
		}

		public string Name { get; }

		public byte[] Png { get; }
	}
}
