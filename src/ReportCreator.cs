/*
 * Builds an A4 landscape print document for a treatment. The document starts with a title page,
 * chosen by whether the treatment is multi-die, and is followed by as many notes-continuation
 * pages as the notes need. Each page is laid out at full page size right after it is added. The
 * text it could not show is then passed to a new continuation page, until a page reports nothing
 * left over.
 */
using PdfSharp;
using DentalConfig;
using solverenScanManager;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.ViewModels;
using DentalDB.Views.Printing.DentalProject;
using MultiDiePlugin.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Treatment = DentalDB.DataAccess.Model.Treatment.Treatment;
using Model = DentalDB.DataAccess.Model;
using System.Printing;

namespace DentalDB
{
	public class ReportCreator
	{
        internal static SolverenDocument Create(Treatment treatment, BitmapSource bitmapSource, IMultiDie multiDie)
        {
            // The page size and orientation are set before any page is added, so the document's
            // Width and Height used for layout below match the printed page.
            SolverenDocument xpsDocument = new SolverenDocument();
            xpsDocument.PageSize = PageSize.A4;
            xpsDocument.PageOrientation = System.Printing.PageOrientation.Landscape;
            xpsDocument.DocumentName = treatment.GetProjectId();
            
            FrameworkElement titlePage = null;

            if (treatment.IsMultiDieTreatment)
            {
                titlePage = new ProjectBatchTitlePage(treatment, bitmapSource, multiDie);
            }
            else
            {
                titlePage = new ProjectPatientTitlePage(treatment, bitmapSource);
            }

            xpsDocument.AddPage(titlePage);

            Size pageSize = new Size(xpsDocument.Width, xpsDocument.Height);

            // The page must be measured and arranged at full page size before asking what text did
            // not fit, otherwise the overflow is computed against an unlaid-out element.
            // The page's own wrapper (padding and footer) is laid out, so the notes get the room
            // they have on the printed page.
            FrameworkElement pageLayout = xpsDocument[xpsDocument.PageCount - 1].Content;
            pageLayout.Measure(new Size(xpsDocument.Width, xpsDocument.Height));
            pageLayout.Arrange(new Rect(new Point(), pageSize));
            pageLayout.UpdateLayout();

            string overflowText = null;
                
            // Only a title page that implements IReportPageInfo can report overflow. For any other
            // page, overflowText stays null and no continuation pages are created.
            if (titlePage is IReportPageInfo) overflowText = ((IReportPageInfo)titlePage).GetNotFittingText();
            // Each pass adds one continuation page holding the previous page's leftover text and
            // lays it out the same way as the title page. The loop stops once a page's
            // GetNotFittingText returns null or an empty string.
            while (!string.IsNullOrEmpty(overflowText))
            {

                NotesContinued reportNC = new NotesContinued(overflowText, treatment.GetProjectId());

                xpsDocument.AddPage(reportNC);
                pageLayout = xpsDocument[xpsDocument.PageCount - 1].Content;

                pageLayout.Measure(new Size(xpsDocument.Width, xpsDocument.Height));
                pageLayout.Arrange(new Rect(new Point(), pageSize));
                
                pageLayout.UpdateLayout();

                // The page is asked for its leftover only after its wrapper has been arranged.
                // That way the split reflects the space actually available on this page.
                overflowText = reportNC.GetNotFittingText();
            }

            // Invoke is synchronous and runs an empty callback at SystemIdle priority. It
            // therefore returns only after the current dispatcher has processed its queued
            // higher-priority work, such as pending layout and rendering, before the document is
            // handed back.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new DispatcherOperationCallback(delegate(object param) { return null; }), null);

            return xpsDocument;
        }
	}
}
