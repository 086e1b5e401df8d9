/*
 * Builds a printable patient title page that shows the treatment and the supplied image. It also
 * draws each bridge of the treatment as a bold gray label over the tooth columns of the upper or
 * lower jaw grid. MarkBridgesOnSketch reads TreatmentPrintModel, so it runs only after the model
 * is created in the constructor. ThicknessDependOnID and MarginDependOnID give each label's edge
 * borders and left offset, depending on where the bridge's end teeth sit in the jaw.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DentalConfig;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.ViewModels;
using DentalDB.Utils;

namespace DentalDB.Views.Printing.DentalProject
{
   /// <summary>
   /// Interaction logic for ProjectPatientTitlePage.xaml
   /// </summary>
   public partial class ProjectPatientTitlePage : UserControl, IReportPageInfo
   {


      public TreatmentPrintModel TreatmentPrintModel { get; set; }

      public ProjectPatientTitlePage(Treatment t, BitmapSource image)
      {
         InitializeComponent();

         VisualTreeConfigurator.Walk(this);

         TreatmentPrintModel = new TreatmentPrintModel(t);
         bowImage.Source = image;

         this.DataContext = this;

         MarkBridgesOnSketch();
      }

      /// <summary>
      /// Gives the border width at one end of a bridge label: 1 by default, 2 when the first tooth
      /// passes IsJawMiddleRightQuarter or the last tooth passes IsJawMiddleLeftQuarter, and 0 when
      /// IsEndOrBeginOfJaw is true.
      /// </summary>
      public double ThicknessDependOnID(string id, bool firstToothElseLast)
      {
         double th = 1.0;

         if (firstToothElseLast && TreatmentPrintModel.IsJawMiddleRightQuarter(id))
         {
            th = 2;
         }
         if (!firstToothElseLast && TreatmentPrintModel.IsJawMiddleLeftQuarter(id))
         {
            th = 2;
         }

         // This test comes last, so a jaw-end tooth gets 0 even if a quarter test matched first.
         if (TreatmentPrintModel.IsEndOrBeginOfJaw(id))
         {
            th = 0;
         }

         return th;
      }

      /// <summary>
      /// Gives the same cases as ThicknessDependOnID with negated values (-1, -2, 0). For the first
      /// tooth, the label's left margin pulls it left by exactly its left border width; a 2-wide
      /// border gives a -2 margin.
      /// </summary>
      public double MarginDependOnID(string id, bool firstToothElseLast)
      {
         double margin = -1.0;

         if (firstToothElseLast && TreatmentPrintModel.IsJawMiddleRightQuarter(id))
         {
            margin = -2;
         }
         if (!firstToothElseLast && TreatmentPrintModel.IsJawMiddleLeftQuarter(id))
         {
            margin = -2;
         }

         if (TreatmentPrintModel.IsEndOrBeginOfJaw(id))
         {
            margin = 0;
         }

         return margin;
      }

      public void MarkBridgesOnSketch()
      {

         // Guards against a missing model before the bridges list is read.
         if (TreatmentPrintModel == null) return;

         foreach (var bridge in TreatmentPrintModel.BridgesList)
         {

            var l = new Label();
            l.HorizontalContentAlignment = HorizontalAlignment.Center;
            l.HorizontalAlignment = HorizontalAlignment.Stretch;
            l.Margin = new Thickness(MarginDependOnID(bridge.FirstToothID, true), 0, 0, 0);
            l.Content = bridge.Description;
            l.FontWeight = FontWeights.Bold;
            l.Background = TryFindResource("brushGray") as SolidColorBrush;
            // The left border comes from the first tooth and the right border from the last tooth;
            // top and bottom are 0 either way.
            l.BorderThickness = new Thickness(ThicknessDependOnID(bridge.FirstToothID, true), 0,
                                             ThicknessDependOnID(bridge.LastToothID, false),
                                             TeethNumberingHelper.IsUpperTooth(bridge.FirstToothID) ? 0 : 0);
            // Placement uses the grid columns: a bridge whose first tooth has index 3 and whose
            // Length is 3 covers columns 3, 4 and 5.
            Grid.SetColumn(l, TeethNumberingHelper.IndexOfTooth(bridge.FirstToothID));
            Grid.SetColumnSpan(l, bridge.Length);

            // The first tooth alone decides which jaw grid gets the label.
            if (TeethNumberingHelper.IsUpperTooth(bridge.FirstToothID))
            {
               grdUpperJaw.Children.Add(l);
            }
            else
            {
               grdLowerJaw.Children.Add(l);
            }
         }
      }

      public string GetNotFittingText()
      {
         return TextHelper.GetNotFittingText(this.labelNotes);
      }
   }
}
