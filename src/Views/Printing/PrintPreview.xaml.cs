/*
 * Shows a SolverenDocument and offers printing, PDF export and closing. Printing rebuilds every
 * document page as a FixedPage. Each page gets a canvas painted with a VisualBrush of the page
 * content, scaled down to fit the printer's imageable area. Export saves through
 * Document.SaveAsPDF into a path chosen in a save dialog, seeded with SuggestedStorageDirectory
 * and SuggestedFileName. Closing goes through the RequestClosing event of
 * IDentalToolWindowConfirmOrRequestClosing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using DentalDB.ViewModels;
using DentalConfig;
using DentalGUIHelper;
using System.Diagnostics;
using System.Windows.Xps;
using System.IO;
using DentalDB.Utils;
using System.Printing;

namespace DentalDB.Views.Printing
{
   /// <summary>
   /// Interaction logic for PrintPreview.xaml
   /// </summary>
   public partial class PrintPreview : UserControl, IDentalToolWindowConfirmOrRequestClosing
   {
      /// <summary>
      /// Registered as a dependency property so the preview XAML can bind to the document being
      /// shown.
      /// </summary>
      public static readonly DependencyProperty DocumentProperty = DependencyProperty.Register("Document", typeof(SolverenDocument), typeof(PrintPreview));

      public SolverenDocument Document
      {
         get
         {
            return (SolverenDocument)GetValue(DocumentProperty);
         }
         set
         {
            SetValue(DocumentProperty, value);
         }
      }

      /// <summary>
      /// Used as the export dialog's starting folder only when it is non-empty and exists.
      /// </summary>
      public string SuggestedStorageDirectory { get; set; }

      public string SuggestedFileName { get; set; }

      public PrintPreview()
      {
         InitializeComponent();
         this.DataContext = this;
      }

      /// <summary>
      /// Printing only goes ahead when the print dialog is confirmed. Any exception while building
      /// pages shows a message and cancels the whole job, so no partial document is printed.
      /// </summary>
      private void bPrint_Click(object sender, RoutedEventArgs e)
      {


         PrintDialog printDialog = new PrintDialog();
         if (printDialog.ShowDialog() == true)
         {

            ErrorReporting.AddSessionEvent("Printing job");

            // Set before the capabilities are queried, so the reported imageable area matches the
            // document's orientation.
            printDialog.PrintTicket.PageOrientation = Document.PageOrientation;

            FixedDocument fixedDocument = new FixedDocument();
            try
            {
               PrintCapabilities capabilities = printDialog.PrintQueue.GetPrintCapabilities(printDialog.PrintTicket);

               Size pageSize = new Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight);
               Size printableSize = new Size(capabilities.PageImageableArea.ExtentWidth, capabilities.PageImageableArea.ExtentHeight);
               // Each page's content stays in place and is painted through a brush, not moved into
               // the print tree.
               foreach (var printPage in Document.Pages)
               {
                  PageContent printingPageContent = new PageContent();
                  FixedPage page = new FixedPage();
                  page.Width = pageSize.Width;
                  page.Height = pageSize.Height;

                  // originalVisual is Visual you plan to print
                  FrameworkElement originalVisual = printPage.Content;
                  VisualBrush brush = new VisualBrush(originalVisual);

                  brush.Stretch = Stretch.None;
                  brush.AlignmentX = AlignmentX.Left;
                  brush.AlignmentY = AlignmentY.Top;
                  brush.ViewboxUnits = BrushMappingMode.Absolute;
                  brush.TileMode = TileMode.None;
                  // The viewbox is fixed to the document's logical size in absolute units, so
                  // every page brush shows the same area from the top-left without stretching.
                  brush.Viewbox = new System.Windows.Rect(0, 0, Document.Width, Document.Height);


                  var canvas = new Canvas();

                  // Offsets the canvas by the printer's imageable origin, so content starts where
                  // the printer can actually mark.
                  FixedPage.SetLeft(canvas, capabilities.PageImageableArea.OriginWidth);
                  FixedPage.SetTop(canvas, capabilities.PageImageableArea.OriginHeight);

                  // The larger ratio decides the scale, so both sides fit. Example: a 800x1100
                  // document on a 700x1000 area gives scaleX ≈1.143 and scaleY 1.1. The scale is
                  // 1.143, so the canvas becomes 700x962.5.
                  var scaleX = Document.Width / printableSize.Width;
                  var scaleY = Document.Height / printableSize.Height;
                  var scale = Math.Max(scaleX, scaleY);

                  canvas.Width = Document.Width;
                  canvas.Height = Document.Height;


                  canvas.Background = brush;
                  // A LayoutTransform changes the size the page lays out, so the smaller canvas
                  // also takes up less room on the page.
                  canvas.LayoutTransform = new ScaleTransform(1.0 / scale, 1.0 / scale);

                  page.Children.Add(canvas);

                  ((System.Windows.Markup.IAddChild)printingPageContent).AddChild(page);
                  fixedDocument.Pages.Add(printingPageContent);

               }

            }
            catch (Exception ex)
            {
               // The full exception text is added after the translated message.
               SolverenMessageBox.Show(ConfigBase.Translation["ErrorGeneratingPagesToPrint"] + System.Environment.NewLine + ex);
               return;
            }


            if (fixedDocument != null)
            {
               // The job name uses the document name, or a timestamp when it is null.
               printDialog.PrintDocument(fixedDocument.DocumentPaginator, "DentalDB-PrintReport-" + (Document.DocumentName ?? DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss", System.Globalization.CultureInfo.InvariantCulture)));
            }
         }
      }

      /// <summary>
      /// Opens the given fixed document in a modal window that holds a DocumentViewer.
      /// </summary>
      private static void ShowPrintPreview(FixedDocument fixedDoc)
      {
         Window window = new Window();
         DocumentViewer viewer = new DocumentViewer();
         viewer.Document = fixedDoc;
         window.Content = viewer;
         window.ShowDialog();
      }

      private void bExportToPDF_Click(object sender, RoutedEventArgs e)
      {

         SaveFileDialog saveFileDialog = new DentalGUIHelper.SaveFileDialog();

         if (!string.IsNullOrEmpty(SuggestedStorageDirectory) && Directory.Exists(SuggestedStorageDirectory))
         {
            saveFileDialog.InitialDirectory = SuggestedStorageDirectory;
         }

         if (!string.IsNullOrEmpty(SuggestedFileName))
         {
            saveFileDialog.FileName = SuggestedFileName;
         }

         saveFileDialog.DefaultExt = "pdf";

         // The filter shows only .pdf files, with a translated description.
         saveFileDialog.Filter = string.Format("{0}|*.pdf", ConfigBase.Translation["FileType.PDF.Description"]);

         saveFileDialog.AddExtension = true;
         saveFileDialog.OverwritePrompt = true;

         if (saveFileDialog.ShowDialog() != true)
            return;

         var storageFilePath = saveFileDialog.FileName;

         ErrorReporting.AddSessionEvent("Exporting job to PDF");

         // Saving and error reporting are left to the document; the returned result says whether
         // it worked and what the error was.
         var saveResult = Document.SaveAsPDF(storageFilePath);

         if (saveResult.Success)
         {
            // After a successful save, the program tries to open the file. If the launch fails, a
            // message shows the path and the error, but the saved file stays.
            Process p = new Process();
            p.StartInfo = new ProcessStartInfo(storageFilePath);
            try
            {
               p.Start();

            }
            catch (Exception exc)
            {
               SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("ErrorStartingPDFViewer", storageFilePath, exc.Message), ConfigBase.Translation["Error"], MessageBoxButton.OK, MessageBoxImage.Error);

            }

         }
         else
         {
            SolverenMessageBox.Show(saveResult.GetErrorMessage(), ConfigBase.Translation["Error"], MessageBoxButton.OK, MessageBoxImage.Error);
         }
      }

      private void bClose_Click(object sender, RoutedEventArgs e)
      {

         RaiseRequestClosing();

      }

      public void RaiseRequestClosing()
      {
         // Nothing happens when no handler is attached.
         if (RequestClosing != null)
            RequestClosing(this);
      }

      /// <summary>
      /// The preview holds no unsaved state, so closing is never refused.
      /// </summary>
      public bool ConfirmClosing()
      {
         return true;
      }

      public event RequestClosingEvent RequestClosing;

      /// <summary>
      /// Runs the visual tree walk again on every layout pass, so elements that appear later are
      /// included too.
      /// </summary>
      private void UserControl_LayoutUpdated(object sender, EventArgs e)
      {
         VisualTreeConfigurator.Walk(this);
      }
   }
}
