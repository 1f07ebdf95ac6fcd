using ClosedXML.Excel;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DriveWorksEZ.Base.Reports
{
	/// <summary>
	/// Writes a project report as PDF or as an Excel workbook.
	/// </summary>
	public static class ReportWriter
	{
		const double Margin = 40;
		const double RowHeight = 14;

		static ReportWriter()
		{
			if (OperatingSystem.IsWindows())
				GlobalFontSettings.UseWindowsFontsUnderWindows = true;
			else
				GlobalFontSettings.FontResolver = new DejaVuFontResolver();
		}

		/// <summary>
		/// Writes the report as PDF; returns the popup to show when the file cannot be written, else null.
		/// </summary>
		public static NotificationPopupType? WritePdf(ProjectReport report, string path)
		{
			using PdfDocument document = new PdfDocument();
			using (PdfPages pages = new PdfPages(document))
			{
				pages.Text(report.Title, pages.TitleFont, 2 * RowHeight);
				pages.Text(report.InformationTitle, pages.BoldFont, RowHeight);
				foreach (KeyValuePair<string, string> item in report.Information)
					pages.Row(new[] { item.Key, item.Value }, pages.BodyFont);
				foreach (ReportTable table in new[] { report.BlockSummary, report.RelatedParameters })
				{
					pages.Text(table.Title, pages.BoldFont, 2 * RowHeight);
					pages.Row(table.Columns, pages.BoldFont);
					foreach (string[] row in table.Rows)
						pages.Row(row, pages.BodyFont);
				}
				foreach (ReportPage page in report.Pages)
					pages.Picture(page);
			}
			try
			{
				document.Save(path);
			}
			catch (IOException)
			{
				return NotificationPopupType.PdfExportFailed;
			}
			return null;
		}

		/// <summary>
		/// Writes the report as .xlsx on one sheet; returns the popup to show when the file cannot be written, else null.
		/// </summary>
		public static NotificationPopupType? WriteExcel(ProjectReport report, string path)
		{
			using XLWorkbook workbook = new XLWorkbook();
			IXLWorksheet sheet = workbook.AddWorksheet(report.Title);
			sheet.Cell(1, 1).SetValue(report.Title).Style.Font.SetBold().Font.SetFontSize(14);
			int row = ExcelTable(sheet, 3, report.InformationTitle, null, report.Information.Select(i => new[] { i.Key, i.Value }));
			foreach (ReportTable table in new[] { report.BlockSummary, report.RelatedParameters })
				row = ExcelTable(sheet, row + 1, table.Title, table.Columns, table.Rows);
			sheet.ColumnsUsed().Width = 20;
			foreach (ReportPage page in report.Pages)
			{
				sheet.Cell(row + 1, 1).SetValue(page.Name).Style.Font.SetBold();
				using MemoryStream png = new MemoryStream(page.Png);
				int height = sheet.AddPicture(png).MoveTo(sheet.Cell(row + 2, 1)).Height;
				row += 3 + height / 20;
			}
			try
			{
				using FileStream file = File.Create(path);
				workbook.SaveAs(file);
			}
			catch (IOException)
			{
				return NotificationPopupType.ExcelExportFailed;
			}
			return null;
		}

		/// <summary>
		/// Writes a title, the column headers if any and the rows from the given row on; returns the next free row.
		/// </summary>
		static int ExcelTable(IXLWorksheet sheet, int row, string title, string[] columns, IEnumerable<string[]> rows)
		{
			sheet.Cell(row++, 1).SetValue(title).Style.Font.SetBold();
			if (columns != null)
			{
				for (int i = 0; i < columns.Length; i++)
					sheet.Cell(row, i + 1).SetValue(columns[i]).Style.Font.SetBold();
				row++;
			}
			foreach (string[] cells in rows)
			{
				for (int i = 0; i < cells.Length; i++)
					sheet.Cell(row, i + 1).SetValue(cells[i]);
				row++;
			}
			return row;
		}

		/// <summary>
		/// Lays text lines and table rows down A4 pages, starting a new page when one is full.
		/// </summary>
		sealed class PdfPages : IDisposable
		{
			readonly PdfDocument document;
			PdfPage page;
			XGraphics graphics;
			double y;

			public PdfPages(PdfDocument document)
			{
				this.document = document;
			}

			public XFont TitleFont { get; } = new XFont("Arial", 16, XFontStyleEx.Bold);

			public XFont BoldFont { get; } = new XFont("Arial", 9, XFontStyleEx.Bold);

			public XFont BodyFont { get; } = new XFont("Arial", 8);

			double Width => page.Width.Point - 2 * Margin;

			public void Text(string text, XFont font, double height)
			{
				Room(height);
				graphics.DrawString(text ?? "", font, XBrushes.Black, new XRect(Margin, y, Width, height), XStringFormats.BottomLeft);
				y += height;
			}

			/// <summary>
			/// Draws a row of framed cells of equal width, each text clipped to its cell.
			/// </summary>
			public void Row(string[] cells, XFont font)
			{
				Room(RowHeight);
				double width = Width / cells.Length;
				for (int i = 0; i < cells.Length; i++)
				{
					XRect cell = new XRect(Margin + i * width, y, width, RowHeight);
					graphics.DrawRectangle(XPens.Gray, cell);
					graphics.Save();
					graphics.IntersectClip(cell);
					graphics.DrawString(cells[i] ?? "", font, XBrushes.Black, new XRect(cell.X + 2, y, width - 4, RowHeight), XStringFormats.CenterLeft);
					graphics.Restore();
				}
				y += RowHeight;
			}

			/// <summary>
			/// Puts a page picture on a page of its own, landscape when the picture is wide, scaled to fit.
			/// </summary>
			public void Picture(ReportPage reportPage)
			{
				using XImage image = XImage.FromStream(new MemoryStream(reportPage.Png));
				NewPage(image.PixelWidth > image.PixelHeight ? PageOrientation.Landscape : PageOrientation.Portrait);
				Text(reportPage.Name, BoldFont, RowHeight);
				double height = page.Height.Point - Margin - y - RowHeight;
				double scale = Math.Min(Width / image.PointWidth, height / image.PointHeight);
				graphics.DrawImage(image, Margin, y + RowHeight, image.PointWidth * scale, image.PointHeight * scale);
			}

			void Room(double height)
			{
				if (graphics == null || y + height > page.Height.Point - Margin)
					NewPage(PageOrientation.Portrait);
			}

			void NewPage(PageOrientation orientation)
			{
				graphics?.Dispose();
				page = document.AddPage();
				page.Size = PageSize.A4;
				page.Orientation = orientation;
				graphics = XGraphics.FromPdfPage(page);
				y = Margin;
			}

			public void Dispose()
			{
				graphics?.Dispose();
			}
		}

		/// <summary>
		/// Gives PDFsharp the DejaVu Sans faces of a Linux system for every font family.
		/// </summary>
		sealed class DejaVuFontResolver : IFontResolver
		{
			public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
			{
				return new FontResolverInfo(bold ? "DejaVuSans-Bold" : "DejaVuSans", false, italic);
			}

			public byte[] GetFont(string faceName)
			{
				return File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/" + faceName + ".ttf");
			}
		}
	}
}
