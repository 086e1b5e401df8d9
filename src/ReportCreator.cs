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
	/// <summary>
	/// Builds a landscape A4 document: one title page, then as many notes continuation pages as the
	/// overflow text needs.
	/// </summary>
	public class ReportCreator
	{
        static DispatcherOperationCallback ee;
        internal static SolverenDocument Create(Treatment _currentTreatment, BitmapSource bitmapSource, IMultiDie multiDie)
        {
            SolverenDocument xpsDocument = new SolverenDocument();
            xpsDocument.PageSize = PageSize.A4;
            xpsDocument.PageOrientation = System.Printing.PageOrientation.Landscape;
            xpsDocument.DocumentName = _currentTreatment.GetProjectId();
            
            FrameworkElement e = null;

            if (_currentTreatment.IsMultiDieTreatment)
            {
                e = new ProjectBatchTitlePage(_currentTreatment, bitmapSource, multiDie);
            }
            else
            {
                e = new ProjectPatientTitlePage(_currentTreatment, bitmapSource);
            }

            xpsDocument.AddPage(e);

            Size pageSize = new Size(xpsDocument.Width, xpsDocument.Height);

            // The page must be measured and arranged at full page size before asking what text did
            // not fit, otherwise the overflow is computed against an unlaid-out element.
            // The page's own wrapper (padding and footer) is laid out, so the notes get the room
            // they have on the printed page.
            FrameworkElement pageLayout = xpsDocument[xpsDocument.PageCount - 1].Content;
            pageLayout.Measure(new Size(xpsDocument.Width, xpsDocument.Height));
            pageLayout.Arrange(new Rect(new Point(), pageSize));
            pageLayout.UpdateLayout();

            string fittingText = null;
                
            // Only pages implementing IReportPageInfo can report overflow; any other title page
            // yields a single-page document.
            if (e is IReportPageInfo) fittingText = ((IReportPageInfo)e).GetNotFittingText();
            // Each continuation page receives the text left over from the previous page; the loop
            // ends once a page reports no leftover text, null or empty.
            while (!string.IsNullOrEmpty(fittingText))
            {

                NotesContinued reportNC = new NotesContinued(fittingText, _currentTreatment.GetProjectId());

                xpsDocument.AddPage(reportNC);
                pageLayout = xpsDocument[xpsDocument.PageCount - 1].Content;

                pageLayout.Measure(new Size(xpsDocument.Width, xpsDocument.Height));
                pageLayout.Arrange(new Rect(new Point(), pageSize));
                
                pageLayout.UpdateLayout();

                fittingText = reportNC.GetNotFittingText();
            }

            // Queues an empty callback at SystemIdle priority and blocks until it runs, so every
            // higher-priority dispatcher work, such as pending layout and rendering of the added
            // pages, is done before the document is returned.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new DispatcherOperationCallback(delegate(object param) { return null; }), null);

            return xpsDocument;
        }
	}
}
