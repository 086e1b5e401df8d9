/*
 * Edits the value of one custom info field, with the control as its own DataContext, and writes
 * each edit straight into the wrapped ValuedJobCustomInfoField. Every accepted value, and every
 * empty value rejected on a required field, is reported through FieldValueChanged. Past values
 * come from an optional history provider, and assigning one raises PropertyChanged for History so
 * that bindings read it again.
 */
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.Views.Interfaces;
using DentalDB.Views.TreatmentPreview;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DentalConfigControl;
using DentalConfig;
using System.ComponentModel;

namespace DentalDB.Views
{
	/// <summary>
	/// Interaction logic for ValuedCustomInfoFieldControl.xaml
	/// </summary>
	public partial class ValuedCustomInfoFieldControl : UserControl, INotifyPropertyChanged
	{
		ValuedJobCustomInfoField _customField;

		public event Action<ValuedJobCustomInfoField, string> FieldValueChanged;

		public static readonly DependencyProperty LabelWidthProperty = DependencyProperty.Register("LabelWidth", typeof(double), typeof(ValuedCustomInfoFieldControl));
		public double LabelWidth
		{
			get { return (double)GetValue(LabelWidthProperty); }
			set { SetValue(LabelWidthProperty, value); }
		}

		public string FieldName
		{
			get { return this._customField.Description; }
		}

		public string Value
		{
			get { return _customField.Value; }
			set
			{
				if (value == "") value = null;
				// On a required field an empty value fires FieldValueChanged with null before the
				// exception, so listeners learn the field is empty while the stored value stays
				// unchanged; the exception carries the translated message.
				if (_customField.Field != null && _customField.Field.IsRequired && string.IsNullOrEmpty(value))
				{
					OnFieldValueChanged(null);
					throw new ArgumentException(ConfigBase.Translation["CustomInfoFieldRequired"]);
				}

				_customField.Value = value;
				OnFieldValueChanged(value);
			}
		}

		public bool IsHistoryEnabled
		{
			get { return _customField.Field != null && _customField.Field.KeepHistory; }
		}


		public IEnumerable<string> History
		{
			get
			{
				// Without a provider or a field definition an empty list is returned instead of
				// null.
				if (_historyProvider == null || _customField.Field == null)
					return new List<string>();

				return _historyProvider.GetHistory(_customField.Field);
			}
		}

		private IJobCustomInfoFieldHistoryProvider _historyProvider;

		public IJobCustomInfoFieldHistoryProvider HistoryProvider
		{
			get { return _historyProvider; }
			set
			{
				_historyProvider = value;
				OnPropertyChanged("History");
			}
		}


		public ValuedCustomInfoFieldControl(ValuedJobCustomInfoField customField)
		{
			// Every property reads _customField, so a null field is rejected up front.
			if (customField == null)
				throw new ArgumentNullException("customField");

			_customField = customField;

			InitializeComponent();
			DataContext = this;
		}

		protected void OnFieldValueChanged(string value)
		{
			if (FieldValueChanged != null)
				FieldValueChanged(this._customField, value);
		}


		protected void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
	}
}
