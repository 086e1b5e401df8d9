/*
 * Shows a tooltip for a tooth work with a work type name, a material name and an optional table of
 * parameter names and values. The control is its own DataContext, so the two names and the
 * separator visibility are exposed as dependency properties. Assigning ParameterNameValueList
 * rebuilds the parameter grid from scratch and toggles the separator to match. The two caption
 * labels are filled from translations in the constructor.
 */
using DentalConfig;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DentalDB.Views.ToolTip
{
    /// <summary>
    /// Interaction logic for ToothWorkToolTipControl.xaml
    /// </summary>
    public partial class ToothWorkToolTipControl : UserControl, IToothWorkToolTipControl
    {
        public static readonly DependencyProperty WorkTypeNameProperty = DependencyProperty.Register("WorkTypeName", typeof(string), typeof(ToothWorkToolTipControl));
        public string WorkTypeName
        {
            get
            {
                return (string)GetValue(WorkTypeNameProperty);
            }
            set
            {
                SetValue(WorkTypeNameProperty, value);
            }            
        }

        public static readonly DependencyProperty MaterialNameProperty = DependencyProperty.Register("MaterialName", typeof(string), typeof(ToothWorkToolTipControl)); 
        public string MaterialName
        {
            get
            {
                return (string)GetValue(MaterialNameProperty);
            }
            set
            {
                SetValue(MaterialNameProperty, value);
            }
        }
        
        /// <summary>
        /// The getter returns this dictionary itself, and changing it directly adds no rows. The
        /// grid only changes when a dictionary is assigned.
        /// </summary>
        private IDictionary<string, string> _parameterNameValueList = new Dictionary<string, string>();
        public IDictionary<string, string> ParameterNameValueList
        {
            get
            {
                return _parameterNameValueList;
            }
            set
            {
                // The old rows and separator are cleared before the empty check, so assigning null
                // or an empty dictionary leaves the tooltip with no parameter section. A new local
                // list is taken, as the value may be the one the getter returned.
                _parameterNameValueList = new Dictionary<string, string>();
                ParameterContainer.Children.Clear();

                SeparatorVisibility = Visibility.Collapsed;
                if (value == null || value.Count == 0)
                {
                    return;
                }

                SeparatorVisibility = Visibility.Visible;

                // Each call builds a two-column grid, with names in column 0 and values in column
                // 1, inside ParameterContainer.
                Grid paramGrid = new Grid();
                var cd = new ColumnDefinition();
                var cd2 = new ColumnDefinition();
                paramGrid.ColumnDefinitions.Add(cd);
                paramGrid.ColumnDefinitions.Add(cd2);

                this.ParameterContainer.Children.Add(paramGrid);

                int count = 0;
                foreach (var keyValue in value)
                {
                    // Add throws on a duplicate key, which cannot happen while copying from a
                    // dictionary into the new local list.
                    _parameterNameValueList.Add(keyValue);

                    // Each entry gets one auto-height row at the index held in count. For example,
                    // three entries fill rows 0, 1 and 2.
                    var rowDef1 = new RowDefinition();
                    rowDef1.Height = GridLength.Auto;
                    paramGrid.RowDefinitions.Add(rowDef1);

                    var paramLable = new TextBlock();
                    paramLable.Text = keyValue.Key;
                    // The right margin of 5 keeps a gap between the name and its value.
                    paramLable.Margin = new Thickness(0, 0, 5, 0);

                    var paramValue = new TextBlock();                    
                    paramValue.Text = keyValue.Value;

                    // The value is added to Children before the label, but the placement comes
                    // only from the row and column settings below, so the order of adding does not
                    // affect the layout.
                    paramGrid.Children.Add(paramValue);
                    paramGrid.Children.Add(paramLable);

                    Grid.SetRow(paramLable, count);
                    Grid.SetColumn(paramLable, 0);

                    Grid.SetRow(paramValue, count);
                    Grid.SetColumn(paramValue, 1);
                    
                    count++;
                    
                }

                paramGrid.InvalidateVisual();
                this.ParameterContainer.InvalidateVisual();
            }
        }

        public static readonly DependencyProperty SeparatorVisibilityProperty = DependencyProperty.Register("SeparatorVisibility", typeof(Visibility), typeof(ToothWorkToolTipControl));
        public Visibility SeparatorVisibility
        {
            get
            {
                return (Visibility)GetValue(SeparatorVisibilityProperty);
            }
            set
            {
                SetValue(SeparatorVisibilityProperty, value);
            }
        }

        public ToothWorkToolTipControl()
        {
            InitializeComponent();

            // The XAML can bind straight to WorkTypeName, MaterialName and SeparatorVisibility on
            // this control.
            this.DataContext = this;

            tBWorkTypeLabel.Text = ConfigBase.Translation["ToothWork.ToolTip.WorkType"];
            tBMaterialLabel.Text = ConfigBase.Translation["ToothWork.ToolTip.Material"];            
        }

    }
}
