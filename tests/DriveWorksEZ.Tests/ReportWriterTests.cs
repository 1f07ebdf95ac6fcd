/*
 * Tests ReportWriter's PDF and Excel output using a small ProjectReport that SmallProject builds,
 * with each file written into a temporary folder that Dispose deletes along with its contents.
 * xUnit creates a new instance for every test, so each test gets its own folder. The PDF test
 * counts pages, and the Excel test checks fixed cell positions and the picture count. The third
 * test holds each target file open exclusively and expects each writer to return its failure popup
 * type instead of null.
 */
using ClosedXML.Excel;
using DriveWorksEZ.Base;
using DriveWorksEZ.Base.Reports;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace DriveWorksEZ.Tests
{
	public class ReportWriterTests : IDisposable
	{
		// A 1x1 PNG.
		static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

		/// <summary>
		/// The field initializer creates a new uniquely named temp directory per test instance.
		/// </summary>
		readonly string folder = Directory.CreateTempSubdirectory("report").FullName;

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		/// <summary>
		/// Builds two information pairs, the given number of identical block rows numbered from 1,
		/// one related parameter row and one picture page, so only the block table grows with the
		/// argument.
		/// </summary>
		static ProjectReport SmallProject(int blocks)
		{
			ProjectReport report = new ProjectReport { Title = "Project Report", InformationTitle = "Project information:" };
			report.Information.Add(new KeyValuePair<string, string>("Name", "Conveyor"));
			report.Information.Add(new KeyValuePair<string, string>("Scan Time(ms)", "2"));
			report.BlockSummary.Title = "Block Summary:";
			report.BlockSummary.Columns = new[] { "Page", "Block", "Number", "Function", "Label" };
			for (int i = 1; i <= blocks; i++)
				report.BlockSummary.Rows.Add(new[] { "Page 1", "Adder", i.ToString(), "A + B", "speed" });
			report.RelatedParameters.Title = "Related Parameter Summary:";
			report.RelatedParameters.Columns = new[] { "Setup-Parameter", "Value", "Default" };
			report.RelatedParameters.Rows.Add(new[] { "C1-01", "10.0", "5.0" });
			report.Pages.Add(new ReportPage("Page 1", Png));
			return report;
		}

		[Fact]
		public void PdfFlowsRowsOntoNewPagesThenOnePagePerPicture()
		{
			string path = Path.Combine(folder, "report.pdf");

			// A null return means the write succeeded; the failure cases return a
			// NotificationPopupType instead.
			Assert.Null(ReportWriter.WritePdf(SmallProject(60), path));

			using PdfDocument pdf = PdfReader.Open(path, PdfDocumentOpenMode.Import);
			// Expects the 60 block rows to spill onto a second page and the single picture to take
			// a third.
			Assert.Equal(3, pdf.PageCount);
		}

		[Fact]
		public void ExcelHoldsInformationTablesAndPictures()
		{
			string path = Path.Combine(folder, "report.xlsx");

			Assert.Null(ReportWriter.WriteExcel(SmallProject(2), path));

			using XLWorkbook workbook = new XLWorkbook(path);
			IXLWorksheet sheet = workbook.Worksheet("Project Report");
			// These coordinates fix the layout: information values in column 2, the block header
			// at row 8 with rows 9 and 10 below it, the parameter row at 14 and the picture title
			// at 16.
			Assert.Equal("Conveyor", sheet.Cell(4, 2).GetString());
			Assert.Equal("Number", sheet.Cell(8, 3).GetString());
			Assert.Equal("2", sheet.Cell(10, 3).GetString());
			Assert.Equal("C1-01", sheet.Cell(14, 1).GetString());
			Assert.Equal("Page 1", sheet.Cell(16, 1).GetString());
			Assert.Single(sheet.Pictures);
		}

		[Fact]
		public void FileOpenInAnotherProgramGivesTheFailurePopup()
		{
			string pdf = Path.Combine(folder, "locked.pdf");
			string xlsx = Path.Combine(folder, "locked.xlsx");
			using FileStream pdfLock = new FileStream(pdf, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
			using FileStream xlsxLock = new FileStream(xlsx, FileMode.Create, FileAccess.ReadWrite, FileShare.None);

			Assert.Equal(NotificationPopupType.PdfExportFailed, ReportWriter.WritePdf(SmallProject(1), pdf));
			Assert.Equal(NotificationPopupType.ExcelExportFailed, ReportWriter.WriteExcel(SmallProject(1), xlsx));
		}
	}
}
