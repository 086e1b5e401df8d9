/*
 * Control that tracks a current page index and a zoom factor for a SolverenDocument and exposes
 * paging and zooming as commands for its template. Zoom and MasterPageNumber are dependency
 * properties whose coercion callbacks keep them inside [MinZoom, MaxZoom] and inside the
 * document's page range. Assigning Document re-coerces the page index, copies the page count into
 * the read-only PageCount and has WPF re-query command availability. DoZoom and DoThumb only
 * change the two values; coercion enforces the limits, and CanDoThumb also disables paging at
 * either end.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DentalDB.ViewModels;
using GalaSoft.MvvmLight.CommandWpf;

namespace DentalDB.View
{
    /// <summary>
    /// Represents a control designed to view as SolverenDocument
    /// </summary>
    [TemplatePart(Name = "PART_ThumbNext", Type = typeof(Button))]
    [TemplatePart(Name = "PART_ZoomIn", Type = typeof(Button))]
    [TemplatePart(Name = "PART_ThumbPrevious", Type = typeof(Button))]
    [TemplatePart(Name = "PART_ZoomOut", Type = typeof(Button))]
    public class SolverenDocumentPageViewer : Control
    {
        public const string PART_ZoomIn = "PART_ZoomIn";
        public const string PART_ZoomOut = "PART_ZoomOut";
        public const string PART_ThumbNext = "PART_ThumbNext";
        public const string PART_ThumbPrevious = "PART_ThumbPrevious";

        #region Properties

        /// <summary>
        /// Setting a document recalculates PageCount, re-coerces MasterPageNumber into the new
        /// document's pages and has the page commands re-evaluated.
        /// </summary>
        public static DependencyProperty DocumentProperty = DependencyProperty.Register(
            "Document",
            typeof(SolverenDocument),
            typeof(SolverenDocumentPageViewer),
            new PropertyMetadata(DocumentChanged));

        public SolverenDocument Document
        {
            get { return (SolverenDocument)GetValue(DocumentProperty); }
            set { SetValue(DocumentProperty, value); }
        }

        /// <summary>
        /// PageCount is read-only to callers; only code that holds this key can set it, which
        /// happens in UpdateReadOnlyProperties.
        /// </summary>
        protected static readonly DependencyPropertyKey PageCountPropertyKey =
           DependencyProperty.RegisterReadOnly(
               "PageCount", // Property Name
               typeof(int), // Property type
               typeof(SolverenDocumentPageViewer), // Owner Type
               new FrameworkPropertyMetadata((int)0) // Property metadata
               );

        public static readonly DependencyProperty PageCountProperty = PageCountPropertyKey.DependencyProperty;
        public int PageCount
        {
            get { return (int)GetValue(PageCountProperty); }
        }

        /// <summary>
        /// Every value set on Zoom passes through CoerceZoom. Changing MinZoom or MaxZoom does not
        /// re-coerce the current Zoom; the new bounds apply at the next set.
        /// </summary>
        public static readonly DependencyProperty ZoomProperty =
           DependencyProperty.Register(
               "Zoom", // Property Name
               typeof(double), // Property type
               typeof(SolverenDocumentPageViewer), // Owner Type
               new FrameworkPropertyMetadata(
                   (double)1, // Default value
                   null, // Handles Propety Changed
                   CoerceZoom // Coerce
                   )
               );

        public static readonly DependencyProperty MaxZoomProperty =
            DependencyProperty.Register(
               "MaxZoom", // Property Name
               typeof(double), // Property type
               typeof(SolverenDocumentPageViewer), // Owner Type
               new FrameworkPropertyMetadata((double)3) // Default Value
               );

        public static readonly DependencyProperty MinZoomProperty =
            DependencyProperty.Register(
               "MinZoom", // Property Name
               typeof(double), // Property type
               typeof(SolverenDocumentPageViewer), // Owner Type
               new FrameworkPropertyMetadata((double)0.4) // Default Value
               );

        /// <summary>
        /// Together with MinZoom, the step defines the grid DoZoom snaps to; with the defaults this
        /// is 0.4, 0.5 and so on up to 3.0. A step of zero makes DoZoom's decimal division throw
        /// DivideByZeroException.
        /// </summary>
        public static readonly DependencyProperty ZoomIncrementProperty =
            DependencyProperty.Register(
               "ZoomIncrement", // Property Name
               typeof(double), // Property type
               typeof(SolverenDocumentPageViewer), // Owner Type
               new FrameworkPropertyMetadata((double)0.1) // Default Value
               );

        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        public double MaxZoom
        {
            get { return (double)GetValue(MaxZoomProperty); }
            set { SetValue(MaxZoomProperty, value); }
        }

        public double MinZoom
        {
            get { return (double)GetValue(MinZoomProperty); }
            set { SetValue(MinZoomProperty, value); }
        }

        public double ZoomIncrement
        {
            get { return (double)GetValue(ZoomIncrementProperty); }
            set { SetValue(ZoomIncrementProperty, value); }
        }

        /// <summary>
        /// Zero-based index of the current page; CoerceMasterPageNumber sets it to -1 when there is
        /// no document or the document has no pages.
        /// </summary>
        public static readonly DependencyProperty MasterPageNumberProperty =
           DependencyProperty.Register(
               "MasterPageNumber", // Property Name
               typeof(int), // Property type
               typeof(SolverenDocumentPageViewer), // Owner Type
               new FrameworkPropertyMetadata(
                   (int)0, // Default Value
                   null, // Handles Property Changed
                   CoerceMasterPageNumber // Handles Coercion
                   )
               );

        public virtual int MasterPageNumber
        {
            get { return (int)GetValue(MasterPageNumberProperty); }
            set { SetValue(MasterPageNumberProperty, value); }
        }

        protected static readonly DependencyPropertyKey ZoomCommandPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "ZoomCommand", // Property Name
                typeof(ICommand), // Property Type
                typeof(SolverenDocumentPageViewer), // Owner Type
                new PropertyMetadata(null) // Metadata
                );

        public static readonly DependencyProperty ZoomCommandProperty = ZoomCommandPropertyKey.DependencyProperty;
        public ICommand ZoomCommand
        {
            get { return (ICommand)GetValue(ZoomCommandProperty); }
        }

        protected static readonly DependencyPropertyKey SwitchPageCommandPropertyKey =
            DependencyProperty.RegisterReadOnly(
            "SwitchPageCommand",
            typeof(ICommand),
            typeof(SolverenDocumentPageViewer),
            new PropertyMetadata(null));
        public static readonly DependencyProperty SwitchPageCommandProperty = SwitchPageCommandPropertyKey.DependencyProperty;
        public ICommand SwitchPageCommand { get { return (ICommand)GetValue(SwitchPageCommandProperty); } }

        /// <summary>
        /// Makes WPF look up the control's default style, and with it the template, by this type.
        /// </summary>
        static SolverenDocumentPageViewer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(SolverenDocumentPageViewer),
                new FrameworkPropertyMetadata(
                    typeof(SolverenDocumentPageViewer)
                    )
                );
        }

        public SolverenDocumentPageViewer()
        {
            // CanDoThumb is passed as canExecute so that paging is disabled at the first and last
            // page; the zoom command has no such check and leaves its limits to CoerceZoom.
            SetValue(SwitchPageCommandPropertyKey, new RelayCommand<ThumbDirection>(DoThumb, CanDoThumb));
            SetValue(ZoomCommandPropertyKey, new RelayCommand<ZoomDirection>(DoZoom));
        }


        #endregion // Properties

        #region Methods 

        /// <summary>
        /// Moves Zoom by one step along the grid MinZoom + k × ZoomIncrement, first snapping an
        /// off-grid value to the next grid point in the chosen direction. Any direction other than
        /// ZoomIn zooms out.
        /// </summary>
        private void DoZoom(ZoomDirection direction)
        {
            int directionIncrement = 0;
            switch (direction)
            {
                case ZoomDirection.ZoomIn:
                    directionIncrement = 1;
                    break;
                default:
                    directionIncrement = -1;
                    break;
            }
            // Decimal keeps a quotient like (1.0 - 0.4) / 0.1 at exactly 6, so an on-grid zoom is
            // recognised as on-grid; in double arithmetic such a quotient can land a hair below
            // the integer.
            decimal currentZoom = Convert.ToDecimal(Zoom);
            decimal minZoom = Convert.ToDecimal(MinZoom);
            decimal zoomInc = Convert.ToDecimal(ZoomIncrement);
            decimal modVal = ((currentZoom - minZoom) / zoomInc);
            int modInt = (int)modVal;
            double changeTo = Zoom;

            // Example with MinZoom 0.4 and step 0.1: from 1.05 the quotient is 6.5, so zooming in
            // rounds up to 7 and gives 1.1, and zooming out truncates to 6 and gives 1.0.
            if (modVal != modInt) // Current zoom not on current zoom interval. Fit to interval.
            {
                changeTo = Convert.ToDouble((directionIncrement < 0
                    ? Math.Truncate(modVal)
                    : Math.Ceiling(modVal))
                    * zoomInc
                    + minZoom);
            }
            else // Increment current zoom in the direction specified.
            {
                // An on-grid zoom moves one step, so 1.0 becomes 1.1 or 0.9. At 0.4, zooming out
                // asks for 0.3, which CoerceZoom raises back to 0.4.
                changeTo = Zoom + (directionIncrement * ZoomIncrement);
            }

            Zoom = changeTo;
        }

        /// <summary>
        /// Moves the page by one; any direction other than Forward goes back. Out-of-range results
        /// are pulled back by CoerceMasterPageNumber.
        /// </summary>
        private void DoThumb(ThumbDirection direction)
        {
            int directionIncrement = 0;
            switch (direction)
            {
                case ThumbDirection.Forward:
                    directionIncrement = 1;
                    break;
                default:
                    directionIncrement = -1;
                    break;
            }
            MasterPageNumber = MasterPageNumber + directionIncrement;
        }

        private bool CanDoThumb(ThumbDirection direction)
        {
            if (direction == ThumbDirection.Forward)
            {
                // Forward is allowed while a later page exists: with 5 pages, index 3 can advance
                // but index 4 cannot. With no document PageCount is 0 and the index is 0 or -1, so
                // both directions are disabled.
                return (MasterPageNumber + 1) < PageCount;
            }
            return MasterPageNumber > 0;
        }

        void DocumentChanged()
        {
            OnDocumentChanged();
        }

        protected virtual void OnDocumentChanged()
        {
            // An index valid for the old document may lie past the new one's last page; index 7
            // becomes 2 for a three-page document.
            CoerceValue(MasterPageNumberProperty);
            UpdateReadOnlyProperties(true, true);
        }
        /// <summary>
        /// Requerying makes CommandManager re-evaluate CanExecute, so CanDoThumb runs again against
        /// the new PageCount.
        /// </summary>
        void UpdateReadOnlyProperties(bool pageCountChanged, bool masterPageChanged)
        {
            if (pageCountChanged)
            {
                // A null Document gives 0; the count is a copy taken at this moment.
                SetValue(PageCountPropertyKey, Document != null ? Document.PageCount : 0);
            }

            bool changed = false;
            if (pageCountChanged || masterPageChanged) changed = true;

            if (changed) CommandManager.InvalidateRequerySuggested();
        }

        static void DocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = (SolverenDocumentPageViewer)d;
            viewer.DocumentChanged();
        }

        /// <summary>
        /// Example with the default bounds 0.4 and 3: 3.5 becomes 3, 0.2 becomes 0.4, and 1.7 stays
        /// as it is.
        /// </summary>
        static object CoerceZoom(DependencyObject d, object value)
        {
            var viewer = (SolverenDocumentPageViewer)d;
            var newZoom = (double)value;

            var maxZoom = viewer.MaxZoom;
            if (maxZoom < newZoom)
                return maxZoom;

            var minZoom = viewer.MinZoom;
            if (minZoom > newZoom)
                return minZoom;
            return value;
        }

        /// <summary>
        /// Accepts only finite values greater than zero; NaN, infinities, zero and negative values
        /// are rejected.
        /// </summary>
        static bool ZoomValidateValue(object o)
        {
            double d = (double)o;
            return (!(double.IsNaN(d) || double.IsInfinity(d))) && d > 0d;
        }

        /// <summary>
        /// Raises a value below MinZoom up to MinZoom.
        /// </summary>
        static object CoerceMaxZoom(DependencyObject d, object value)
        {
            var viewer = (SolverenDocumentPageViewer)d;
            var minZoom = viewer.MinZoom;

            if (((double)value) < minZoom)
            {
                return minZoom;
            }
            return value;
        }

        static object CoerceMasterPageNumber(DependencyObject d, object baseValue)
        {
            var viewer = d as SolverenDocumentPageViewer;

            if (viewer == null) return baseValue;

            if (viewer.Document == null)
            {
                return -1;
            }
            int pageCount = viewer.Document.PageCount;
            // A missing document and an empty one both map to -1, meaning no current page.
            if (pageCount == 0)
            {
                return -1;
            }

            var newPageNumber = (int)baseValue;

            // Otherwise the index is clamped to 0..pageCount-1: with 5 pages, 7 becomes 4, -3
            // becomes 0 and 2 stays 2.
            return newPageNumber > 0 && newPageNumber < pageCount
                ? newPageNumber
                : Math.Max(0, Math.Min(pageCount - 1, newPageNumber));
        }
        #endregion
    }
}
