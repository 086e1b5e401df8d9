/*
 * Builds a printable batch title page: the treatment and multi-die data go into a
 * TreatmentPrintModel, the supplied image goes into bowImage, and the XAML bindings resolve
 * against the control itself through its DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using DentalConfig;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.ViewModels;
using DentalDB.Utils;
using MultiDiePlugin.Common;

namespace DentalDB.Views.Printing.DentalProject
{
   /// <summary>
   /// Interaction logic for ProjectBatchTitlePage.xaml
   /// </summary>
   public partial class ProjectBatchTitlePage : UserControl, IReportPageInfo
   {
      public TreatmentPrintModel TreatmentPrintModel { get; set; }

      public ProjectBatchTitlePage(Treatment t, BitmapSource image, IMultiDie multidie)
      {
         InitializeComponent();

         TreatmentPrintModel = new TreatmentPrintModel(t, multidie);
         bowImage.Source = image;

         this.DataContext = this;

         VisualTreeConfigurator.Walk(this);
      }

      public string GetNotFittingText()
      {
         // The not-fitting text for IReportPageInfo is taken from labelNotes through TextHelper.
         return TextHelper.GetNotFittingText(this.labelNotes);
      }
   }
}
