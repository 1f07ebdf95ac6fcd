/*
 * Fills a ProjectReport from the open project and writes it as PDF or Excel. WriteReport reads
 * state set elsewhere in the class: source (the screen's view model, stored by Initialize),
 * ExportAllPages, IsExcel and the imported ParameterEngine, so Initialize must run before Export
 * calls it. The report is built in a fixed order: information pairs, one summary row per block,
 * one parameter row per regular parameter of each distinct template block, then one picture per
 * page. Each picture is made by switching the screen's active page, and the user's page is
 * restored before the file is written.
 */
using DriveWorksEZ.Base.Reports;
using DriveWorksEZ.Models;
using DriveWorksEZ.Screens;
using DriveWorksEZ.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DriveWorksEZ.Popups
{
    public partial class ExportViewModel
    {
        /// <summary>
        /// Fills the report from the open project (its information, the blocks of the pages chosen, their related
        /// parameters with the parameter engine's values, a picture of each page's diagram) and writes it; a file
        /// that cannot be written shows its popup.
        /// </summary>
        partial void WriteReport(string path)
        {
            // The cast holds only when Initialize was given the programming screen's view model;
            // any other source throws InvalidCastException here.
            var viewModel = (ProgrammingViewModel)source;
            // ToList makes a separate list, so the loop below walks a fixed set of pages while it
            // changes ActivePage.
            var pages = ExportAllPages ? viewModel.Pages.ToList() : new List<PageBase> { viewModel.ActivePage };
            // A project must be open at this point, since info's members are read without a null
            // check.
            var info = Session.ProjectInfo;

            var report = new ProjectReport
            {
                Title = CultureManager.GetLocalizedString("ReportGeneration_ProjectReport"),
                InformationTitle = CultureManager.GetLocalizedString("ReportGeneration_Information")
            };
            // Each row pairs a localized label with the value as text; Convert.ToString gives an
            // empty string for a null value, and DateTime.Now is formatted in the current culture.
            void AddInformation(string key, object value) =>
                report.Information.Add(new KeyValuePair<string, string>(CultureManager.GetLocalizedString(key), Convert.ToString(value)));
            AddInformation("ReportGeneration_Name", info.Name);
            AddInformation("ReportGeneration_File", Path.Combine(info.Directory, info.Name + ".Q2DProj"));
            AddInformation("ReportGeneration_Date", DateTime.Now);
            AddInformation("ReportGeneration_InverterModel", info.DriveModel);
            AddInformation("ReportGeneration_PlatformVersion", info.SelectedPlatform);
            AddInformation("ReportGeneration_SoftwareId", info.Properties.SoftwareId);
            AddInformation("ReportGeneration_UserID", info.Properties.UserID);
            AddInformation("ReportGeneration_Unit", info.Properties.ScanTime);
            AddInformation("ReportGeneration_CompilerMode", info.Properties.CompilerMode);

            // Blocks stay in page order and are sorted by number within each page, each one paired
            // with its page. Example: page A holding blocks 3 and 1, then page B holding block 2,
            // gives (A,1), (A,3), (B,2).
            var blocks = pages.SelectMany(p => p.GetAllBlocks().OrderBy(b => b.Number).Select(b => (Page: p, Block: b))).ToList();
            report.BlockSummary.Title = CultureManager.GetLocalizedString("ReportGeneration_BlockSummary");
            report.BlockSummary.Columns = Columns("ReportGeneration_Page", "ReportGeneration_Number", "ReportGeneration_Block", "ReportGeneration_Description", "ReportGeneration_Comments");
            // Each row has five cells, in the same order as the columns above.
            report.BlockSummary.Rows.AddRange(blocks.Select(b => new[]
            {
                b.Page.Name, b.Block.Number.ToString(), b.Block.TemplateBlock.DisplayName, b.Block.TemplateBlock.Description, b.Block.UserComment
            }));

            report.RelatedParameters.Title = CultureManager.GetLocalizedString("ReportGeneration_RelatedParamSummary");
            report.RelatedParameters.Columns = Columns("ReportGeneration_Block", "ReportGeneration_Parameter", "ReportGeneration_Description", "ReportGeneration_Value", "ReportGeneration_Default");
            // Distinct keeps a template block that several placed blocks share from listing its
            // parameters more than once.
            foreach (var templateBlock in blocks.Select(b => b.Block.TemplateBlock).Distinct())
            {
                // Parameters that are not RegularParameter get no row.
                foreach (var parameter in templateBlock.Parameters.OfType<RegularParameter>())
                {
                    // When GetParameterInfo returns null, the ?. below leaves both the Value and
                    // Default cells null, and the row is still added.
                    var value = ParameterEngine.GetParameterInfo(parameter.Name);
                    report.RelatedParameters.Rows.Add(new[]
                    {
                        templateBlock.DisplayName, parameter.Name, parameter.DetailedDescription, value?.CurrentValue.ToString(), value?.DefaultValue.ToString()
                    });
                }
            }

            // Only the active page's diagram is shown: each page is made active and laid out to be drawn, then the
            // user's page is made active again.
            var userPage = viewModel.ActivePage;
            foreach (var page in pages)
            {
                viewModel.ActivePage = page;
                // A page with no diagram gives null and gets no picture.
                var diagram = ProgrammingScreen.GetDiagramForPage(page);
                // Laying out now makes ActualWidth and ActualHeight those of the page just made
                // active, before they are checked and drawn.
                diagram?.UpdateLayout();
                // RenderTargetBitmap needs at least one pixel each way, and RenderPng truncates
                // the size. For example, a width of 0.6 would become 0 pixels, so such a diagram
                // is skipped.
                if (diagram != null && diagram.ActualWidth >= 1 && diagram.ActualHeight >= 1)
                {
                    report.Pages.Add(new ReportPage(page.Name, RenderPng(diagram)));
                }
            }
            viewModel.ActivePage = userPage;

            // A null result means the file was written; otherwise its value names the notification
            // to show.
            var failure = IsExcel ? ReportWriter.WriteExcel(report, path) : ReportWriter.WritePdf(report, path);
            if (failure != null)
            {
                MainWindowViewModel.ShowNotificationPopup(failure.Value);
            }
        }

        /// <summary>
        /// Localizes each key and keeps the order the keys were given in.
        /// </summary>
        private static string[] Columns(params string[] keys)
        {
            return keys.Select(CultureManager.GetLocalizedString).ToArray();
        }

        /// <summary>
        /// The element as drawn on the screen, as PNG.
        /// </summary>
        private static byte[] RenderPng(FrameworkElement element)
        {
            // The pixel size is the truncated layout size. At 96 DPI, one device-independent unit
            // is one pixel, so a size of 800.7 by 600.2 gives an 800 by 600 bitmap.
            // RenderTargetBitmap takes only the Pbgra32 format.
            var bitmap = new RenderTargetBitmap((int)element.ActualWidth, (int)element.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(element);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                // ToArray copies the encoded bytes out before the using block disposes the stream.
                return stream.ToArray();
            }
        }
    }
}
