using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DentalConfig;
using GalaSoft.MvvmLight;

namespace DentalDB.ViewModels
{
    /// <summary>
    /// Represents a page of an SolverenDocument.
    /// </summary>
    public class SolverenDocumentPage : ViewModelBase
    {
        #region Properties

        FrameworkElement _content;
        /// <summary>
        /// Gets / sets the content of this document page
        /// </summary>
        public FrameworkElement Content
        {
            get { return _content; }
            set { Set( () => Content, ref _content, value ); }
        }

        /// <summary>
        /// Returns the SolverenDocument that this page is a part of
        /// </summary>
        public SolverenDocument Document { get; set; }

        internal SolverenDocumentPage(SolverenDocument doc, FrameworkElement content)
        {
            // The footer binds to PageNumber and Document.PageCount on this object, so Document
            // must be set before it is shown.
            this.Document = doc;

            // needed to create a nice void around the border
            Border containerBorder = new Border();
            containerBorder.Padding = new Thickness(20);
 	        DockPanel dockPanel = new DockPanel();

            // Page Numbers
            TextBlock pageText = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center };
            // The font and brush come from resources at runtime, so they follow whatever print
            // theme is loaded.
            pageText.SetResourceReference(TextBlock.FontSizeProperty, "PrintReportFontSizeNormal");
            pageText.SetResourceReference(TextBlock.FontFamilyProperty, "PrintReportFontFamily");
            pageText.SetResourceReference(TextBlock.ForegroundProperty, "BlackBrushForPrinting");
            MultiBinding pageBinding = new MultiBinding();
            pageBinding.StringFormat = "{0} {1} {2} {3}";

            // The empty-path bindings pass the whole data context on, and the converter only uses
            // the parameter as a translation key, giving for example "Page 2 of 5".
            pageBinding.Bindings.Add(new Binding("") { Converter = new TranslationConverter(), ConverterParameter = "!DentalDB.UI.Print.Page" });
            pageBinding.Bindings.Add(new Binding("PageNumber"));
            pageBinding.Bindings.Add(new Binding("") { Converter = new TranslationConverter(), ConverterParameter = "!DentalDB.UI.Print.PageOf" });
            pageBinding.Bindings.Add(new Binding("Document.PageCount"));
            // The binding has no explicit source and so takes its values from the DataContext,
            // which must be this page object for the footer to fill in.
            pageText.SetBinding(TextBlock.TextProperty, pageBinding);
            pageText.DataContext = this;
            DockPanel.SetDock(pageText, Dock.Bottom);
            dockPanel.Children.Add(pageText);

            // note: child will get added to the dock panel as last item below

            // Child
            dockPanel.Children.Add(content);
            
			containerBorder.Child = dockPanel;
            // Content is replaced by the wrapper, so the original element is reached only through
            // the border and the panel.
            Content = containerBorder;
        }
        int _pageNumber;
        /// <summary>
        /// Gets / sets the page number of this page.
        /// </summary>
        public int PageNumber
        {
            get { return _pageNumber; }
            set { Set( () => PageNumber, ref _pageNumber, value ); }
        }

        #endregion
    }
}
