// Replacement for PDFsharp's XPS converter (PdfSharp.Xps; no registry serves it). A plain stand-in:
// it does not translate XPS into PDF drawing commands, it draws each XPS page as a picture onto a
// PDF page of the same size.
using System;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace PdfSharp.Xps
{
    public static class XpsConverter
    {
        private const double Dpi = 150;

        /// <summary>
        /// Writes the pages of the document <paramref name="docIndex"/> of the XPS file into a new
        /// PDF file.
        /// </summary>
        public static void Convert(string xpsFileName, string pdfFileName, int docIndex)
        {
            using (var xps = new XpsDocument(xpsFileName, FileAccess.Read))
            using (var pdf = new PdfDocument())
            {
                FixedDocument document = xps.GetFixedDocumentSequence().References[docIndex].GetDocument(false);
                foreach (PageContent content in document.Pages)
                {
                    FixedPage page = content.GetPageRoot(false);
                    var size = new Size(page.Width, page.Height);
                    page.Measure(size);
                    page.Arrange(new Rect(size));
                    page.UpdateLayout();
                    var bitmap = new RenderTargetBitmap((int)Math.Ceiling(size.Width * Dpi / 96), (int)Math.Ceiling(size.Height * Dpi / 96), Dpi, Dpi, PixelFormats.Pbgra32);
                    bitmap.Render(page);
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));
                    using (var stream = new MemoryStream())
                    {
                        encoder.Save(stream);
                        stream.Position = 0;
                        PdfPage pdfPage = pdf.AddPage();
                        pdfPage.Width = XUnit.FromPresentation(size.Width);
                        pdfPage.Height = XUnit.FromPresentation(size.Height);
                        using (XGraphics graphics = XGraphics.FromPdfPage(pdfPage))
                        using (XImage image = XImage.FromStream(stream))
                        {
                            graphics.DrawImage(image, 0, 0, pdfPage.Width.Point, pdfPage.Height.Point);
                        }
                    }
                }
                pdf.Save(pdfFileName);
            }
        }
    }
}
