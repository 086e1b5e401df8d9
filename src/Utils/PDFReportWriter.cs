/*
 * Builds a multi-page PDF from WPF elements and saves it to a file. AddPage creates an A4
 * landscape page and appends it to the held document. It then sizes the element to the page minus
 * the element's margins and writes it to a temporary XPS file. That file is converted to a
 * temporary PDF, which is drawn onto the page. WriteReport removes any existing file first and
 * returns failures as OpResult errors instead of throwing.
 */
using DentalConfig;
using DentalConfig.Utils;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Xps;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Printing;
using System.Windows;
using System.Windows.Media;
using System.Windows.Xps.Packaging;

namespace DentalDB.Utils
{
    public class PDFReportWriter
    {
        /// <summary>
        /// Every page collects in this one document; WriteReport saves it as it stands at the time
        /// of the call.
        /// </summary>
        private PdfDocument pdfReport = new PdfDocument();

        public PDFReportWriter()
        {
        }

        public void AddPage(FrameworkElement fe)
        {
            var page = CreatePage();

            pdfReport.AddPage(page);
            ConvertReportPageToPdfPage(page, fe);
        }

        public virtual OpResult WriteReport(string fileName, bool pdfAutoShowAfterExport = true)
        {
            try
            {
                // A failed delete gets its own message, separate from a failed save, so the caller
                // can tell which step broke.
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
            catch (Exception e)
            {
                return OpResult.FromError(ConfigBase.Translation.StringFormat("PDFFileClearFailed", fileName, e.Message));
            }

            try
            {
                pdfReport.Save(fileName);
            }
            catch (Exception ex)
            {
                return OpResult.FromError(ConfigBase.Translation.StringFormat("PDFExportFailed", ex.GetExceptionMessageIncludingInnerExceptions()));
            }

            return OpResult.FromSuccess();
        }

        protected PdfPage CreatePage()
        {
            return new PdfPage
            {
                Size = PageSize.A4,
                Orientation = PdfSharp.PageOrientation.Landscape,
            };
        }

        protected void ConvertReportPageToPdfPage(PdfPage page, FrameworkElement pageLayout)
        {
            if (pageLayout == null && Debugger.IsAttached)
            {
                throw new Exception("Please make sure the pageLayout is set");
            }

            // Both calls create empty temporary files, which the finally block deletes whether or
            // not the conversion works.
            string xpsFile = Path.GetTempFileName();
            string pdfFile = Path.GetTempFileName();

            // Presentation units are 1/96 inch, the same as WPF device-independent units, so the
            // page size can be given straight to the element. For A4 the sides come to about 1123
            // and 794.
            var origWidth = page.Width.Presentation;
            var origHeight = page.Height.Presentation;
            // Saved so the finally block can put the element back to its own size.
            var origPaneWidth = pageLayout.Width;
            var origPaneHeight = pageLayout.Height;

            // With a 20 unit margin on each side and a page 1123 wide, the element gets a width of
            // 1083. UpdateLayout then forces measure and arrange, so the XPS writer renders the
            // new size.
            pageLayout.Width = origWidth - (pageLayout.Margin.Left + pageLayout.Margin.Right);
            pageLayout.Height = origHeight - (pageLayout.Margin.Top + pageLayout.Margin.Bottom);
            pageLayout.UpdateLayout();

            var pkg = Package.Open(xpsFile, FileMode.Create);
            try
            {
                var doc = new XpsDocument(pkg);

                var pt = new PrintTicket();
                // The print ticket uses the full page size with no border, so the XPS page matches
                // the PDF page, and only the element's margins leave white space.
                pt.PageMediaSize = new PageMediaSize(origWidth, origHeight);
                pt.PageBorderless = PageBorderless.Borderless;

                var xw = XpsDocument.CreateXpsDocumentWriter(doc);
                xw.Write(pageLayout, pt);

                // The package must be closed before the converter reads xpsFile.
                doc.Close();
                pkg.Close();

                XpsConverter.Convert(xpsFile, pdfFile, 0);

                var gfx = XGraphics.FromPdfPage(page);
                var img = XPdfForm.FromFile(pdfFile);
                // Draws the converted page at the top-left corner at its own point size, without
                // scaling.
                gfx.DrawImage(img, new XRect(0, 0, img.PointWidth, img.PointHeight));
            }
            finally
            {
                // Close does nothing when the package is closed already.
                pkg.Close();
                File.Delete(xpsFile);
                File.Delete(pdfFile);

                // Restored even when the conversion fails, so the element on screen keeps its
                // layout.
                pageLayout.Width = origPaneWidth;
                pageLayout.Height = origPaneHeight;
            }
        }
    }
}
