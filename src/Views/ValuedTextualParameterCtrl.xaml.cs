using DentalConfig;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using DentalDB.Base.WorkParameters.Model.Treatment;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DataAccess.Model.Treatment.TreatmentParameters;
namespace DentalDB.Views
{
	public delegate void ParameterValueChangedEvent(ValuedTextualTreatmentParameter sender, TextualTreatmentParameterValue newValue);

	/// <summary>
	/// Interaction logic for ValuedTextualParameterCtrl.xaml
	/// </summary>
	public partial class ValuedTextualParameterCtrl : UserControl
	{
		private ValuedTextualTreatmentParameter _valuedParam;
		private ObservableCollection<TextualTreatmentParameterValue> _availValues;
		private ICollectionView _valuesViewSource;

		public event ParameterValueChangedEvent ParameterValueChanged;

		internal ValuedTextualTreatmentParameter ValuedParam
		{
			get { return _valuedParam; }
		}
		public String DisplayName
		{
			get
			{
				return _valuedParam.Description;
			}
		}

		public ICollectionView ParameterValueList
		{
			get { return _valuesViewSource; }
		}

		public TextualTreatmentParameterValue CurrentValue
		{
			get { return (TextualTreatmentParameterValue)this._valuedParam.Value; }
			set { this._valuedParam.Value = value; }
		}

		private bool _bothJawsHasReconstrtuctions;

		/// <summary>
		/// When the parameter has no value, a temporary entry built from its value string is added
		/// to this control's copy of the parameter list so the combo box can display it.
		/// </summary>
		public ValuedTextualParameterCtrl(ValuedTextualTreatmentParameter param, bool bothJawsHasReconstructions)
		{
			this._valuedParam = param;

			// FIXES: #0007789
			if (this._valuedParam.Value == null)
			{
				specialCase = true;
				this.tempValue = new TextualTreatmentParameterValue { Parameter = this._valuedParam.Parameter, ShortName = this.ValuedParam.ValueString };
			}
			this._availValues = new ObservableCollection<TextualTreatmentParameterValue>(this._valuedParam.ParameterList);
			if (specialCase)
				this._availValues.Add(this.tempValue);

			// Hide values, which are not supported on a double or single jaw restoration
			this._valuesViewSource = CollectionViewSource.GetDefaultView(this._availValues);
			this._valuesViewSource.Filter = VisibeParameterValuesFilter;
			// END

			DataContext = this;

			InitializeComponent();

			// Set after the filter is attached; the filter reads this field, so items show
			// unfiltered-by-jaw state until the first Refresh.
			this._bothJawsHasReconstrtuctions = bothJawsHasReconstructions;

			Style comboxBoxStyle = this.TryFindResource("EnlargedCombobox") as Style;
			if (comboxBoxStyle != null)
				this.cbAvalValues.Style = comboxBoxStyle;
		}

		#region Conditional visibility and enablement

		public bool BothJawsHasReconstructions
		{
			set
			{
				_bothJawsHasReconstrtuctions = value;
				if (this.ValuedParam.Parameter != null)
					if (this.ValuedParam.EnforcedValueString == null)
					{
						// The temporary entry is removed only once the control is loaded, so a
						// change before loading keeps it for UserControl_Loaded to select.
						if (specialCase && tempValue != null && _availValues != null && this.IsLoaded)
						{
							this.cbAvalValues.IsEnabled = true;
							this._availValues.Remove(tempValue);
							tempValue = null;
						}
						UpdateVisibleParameterValues();
						// Selecting a default here raises SelectionChanged, which writes the value
						// and notifies listeners if the handler is already attached.
						if (value)
							this.cbAvalValues.SelectedItem = this.ValuedParam.Parameter.DefaultValueOnBothJaws;
						else
							this.cbAvalValues.SelectedItem = this.ValuedParam.Parameter.DefaultValue;
					}
			}
		}

		/// <summary>
		/// Update visible treatment parameter values upon receiving information about the existence of 
		/// restorations on other jaw.
		/// </summary>
		private void UpdateVisibleParameterValues()
		{
			if (ParameterValueList != null)
				ParameterValueList.Refresh();
		}

		/// <summary>
		/// Parameter values are hidden when there is no restorations on another jaw.
		/// </summary>
		/// <param name="o"></param>
		/// <returns></returns>
		private bool VisibeParameterValuesFilter(object o)
		{
			// With restorations on both jaws every value is shown.
			if (this._bothJawsHasReconstrtuctions)
				return true;

			TextualTreatmentParameterValue value = o as TextualTreatmentParameterValue;

			// For non Textual treatment parameters, we get no criterion to filter:
			return value == null || value.DisabledOnSingleJaw == this._bothJawsHasReconstrtuctions;
		}

		protected void OnParameterValueChanged(TextualTreatmentParameterValue newValue, TextualTreatmentParameterValue oldValue)
		{
			if (ParameterValueChanged != null)
				ParameterValueChanged(this._valuedParam, newValue);
		}

		#endregion

		private void cbAvalValues_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// An empty selection stores NO_DEFAULT_VALUE rather than null.
			var newItem = e.AddedItems.Count > 0 ? (TextualTreatmentParameterValue)e.AddedItems[0] : TextualTreatmentParameter.NO_DEFAULT_VALUE;
			this._valuedParam.Value = newItem;

			OnParameterValueChanged(newItem, e.RemovedItems.Count > 0 ? (TextualTreatmentParameterValue)e.RemovedItems[0] : null);
		}


		private TextualTreatmentParameterValue tempValue;
		private bool specialCase;
		private bool makeMissingEditable;


		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Make the final UI changes, but only if they are not a result connected to databasing operations
			{


				UpdateVisibleParameterValues();



				// A differing persisted value disables the control; otherwise an enforced value is
				// either shown disabled on a light blue background in reviewer mode or collapsed.
				if (this.ValuedParam.EnforcedValueString != null)
				{
					if (ValuedParam.IsPersisted && ValuedParam.ValueString != ValuedParam.EnforcedValueString)
					{
						// allow the special case of the missing parameter				
						if (this.ValuedParam.EnforcedValueString != null)
							this.IsEnabled = false;
					}
					else
					{
						if (ApplicationSettingsProviderBase.CommandLine.Contains("/Reviewer#"))
						{
							this.IsEnabled = false;
							this.Background = new SolidColorBrush(Colors.AliceBlue);
						}
						else
						{
							this.Visibility = Visibility.Collapsed;
						}
					}
				}

				if (specialCase)
				{
					this.cbAvalValues.SelectedItem = tempValue;
					if (!makeMissingEditable)
						this.cbAvalValues.IsEnabled = false;
				}
				else if (this._valuedParam.EnforcedValueString != null && !this._valuedParam.IsPersisted)
				{
					// When no list entry matches the enforced short name, a new value is created
					// and added to this control's items, so the combo box can show it.
					var match = this._availValues.FirstOrDefault(b => this._valuedParam.EnforcedValueString.Equals(b.ShortName));
					if (match == null)
					{
						match = new TextualTreatmentParameterValue { Parameter = this._valuedParam.Parameter, ShortName = this._valuedParam.EnforcedValueString };
						this._availValues.Add(match);
					}
					this.cbAvalValues.SelectedItem = match;
				}
				else
					this.cbAvalValues.SelectedItem = _valuedParam.Value;

				// Activate logic (once, also when the control is loaded again)
				this.cbAvalValues.SelectionChanged -= new SelectionChangedEventHandler(this.cbAvalValues_SelectionChanged);
				this.cbAvalValues.SelectionChanged += new SelectionChangedEventHandler(this.cbAvalValues_SelectionChanged);
			}
		}
	}

}
