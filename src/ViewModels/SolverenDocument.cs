using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DentalConfig;
using DentalDB.Utils;
using GalaSoft.MvvmLight;
using PdfSharp;

namespace DentalDB.ViewModels
{
    /// <summary>
    /// The SolverenDocument class represents a generic document containing 0..n pages.
    /// </summary>
    public class SolverenDocument : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// Width and height of an A4 Page in portrait orientation
        /// </summary>
        public const double A4_Width = 796.8;
        /// <summary>
        /// These sizes are in WPF device-independent units (1/96 inch), which correspond to 210 x
        /// 297 mm; Width and Height swap them for landscape.
        /// </summary>
        public const double A4_Height = 1123.2;

        // default = A4
        PageSize _pageSize = PageSize.A4;
        /// <summary>
        /// Gets / sets the size of the document pages
        /// </summary>
        public PdfSharp.PageSize PageSize
        {
            get { return _pageSize; }
            set { Set(() => PageSize, ref _pageSize, value); }
        }

        string _documentName;
        /// <summary>
        /// Gets / sets the name of the document
        /// </summary>
        public string DocumentName
        {
            get { return _documentName; }
            set { Set(() => DocumentName, ref _documentName, value); }
        }

        // default = portrait

        System.Printing.PageOrientation _pageOrientation = System.Printing.PageOrientation.Portrait;
        /// <summary>
        /// Gets / sets the orientation of the document pages
        /// </summary>
        public System.Printing.PageOrientation PageOrientation
        {
            get { return _pageOrientation; }
            set { Set( () => PageOrientation, ref _pageOrientation, value ); }
        }

        /// <summary>
        /// Width of all document pages
        /// </summary>
        public double Width
        {
            get
            {
                if (_pageOrientation == System.Printing.PageOrientation.Portrait)
                    return A4_Width;
                else
                    return A4_Height;
            }
        }

        /// <summary>
        /// Height of all document pages
        /// </summary>
        public double Height
        {
            get
            {
                if (_pageOrientation == System.Printing.PageOrientation.Portrait)
                    return A4_Height;
                else
                    return A4_Width;
            }
        }

        /// <summary>
        /// Number of pages for this document
        /// </summary>
        public int PageCount
        {
            // Width and Height always use these A4 values whatever PageSize is set to.
            get { return _pages != null ? _pages.Count : 0; }
        }

        /// <summary>
        /// Pages
        /// </summary>
        ObservableCollection<SolverenDocumentPage> _pages = new ObservableCollection<SolverenDocumentPage>();
        public ObservableCollection<SolverenDocumentPage> Pages
        {
            get { return _pages; }
        }

        public SolverenDocumentPage this[int pos]
        {
            get
            {
                // An index outside 0..PageCount-1 gives null rather than throwing.
                if (_pages == null || pos<0 || pos>=_pages.Count)
                    return null;
                else
                    return _pages[pos];
            }
        }
        #endregion // Properties

        #region Methods

        /// <summary>
        /// Adds the given content to a new page of this document. The content will be made the only
        /// content of this document page, therefore the content can't be owned by another control!
        /// </summary>
        /// <param name="content"></param>
        public void AddPage(FrameworkElement content)
        {
            // The page wraps the content in its own panel, so the element must not already have a
            // parent.
            SolverenDocumentPage page = new SolverenDocumentPage(this, content);
            // Page numbers are 1-based and follow the add order, and there is no way here to
            // remove a page.
            page.PageNumber = _pages.Count + 1;
            _pages.Add(page);
            RaisePropertyChanged("PageCount");
        }

        public OpResult SaveAsPDF(string fileName)
        {
            if (Pages == null || Pages.Count == 0)
            {
                // An empty document is returned as an error result with the "NoData" key, so no
                // empty PDF is written.
                return OpResult.FromError("NoData");
            }

            DentalDB.Utils.PDFReportWriter reportDocument = new DentalDB.Utils.PDFReportWriter();

            foreach (SolverenDocumentPage page in this.Pages)
            {
                // Each page exports its wrapped content, so the padding and the page-number footer
                // appear in the PDF as well.
                reportDocument.AddPage(page.Content);
            }

            return reportDocument.WriteReport(fileName, true);
        }
        #endregion
    }
}
