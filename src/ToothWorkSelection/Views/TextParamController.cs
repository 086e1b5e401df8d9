using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DentalConfig;
using DentalDB.Base.WorkParameters.Model.Materials;
using DentalDB.Base.WorkParameters.Model.Treatment.Parameters;
using DentalDB.DentalObjects.Model.Treatment.Parameters.Dependent;
using DentalDB.ToothWorkSelection.Controllers;

namespace DentalDB.ToothWorkSelection.Views
{
    /// <summary>
    /// The choice of one textual parameter's value and of the values of the dependent parameters
    /// that apply to it (each shown once its parent value offers values).
    /// </summary>
    public class TextParamController : UserControl
    {
        private readonly TextualWorkTypeParameter _parameter;
        private readonly ComboBox _valueBox = new ComboBox { DisplayMemberPath = "Description", MinWidth = 150 };
        private readonly StackPanel _dependentPanel = new StackPanel { Margin = new Thickness(10, 0, 0, 0) };
        private IDictionary<string, string> _dependentValues;

        public TextParamController(Base.WorkParameters.DAO.DAOFactory factory, TextualWorkTypeParameter parameter, WorkDefinition wd, ParamTextValue initialValue)
            : this(factory, parameter, wd, initialValue, null)
        {
        }

        /// <param name="dependentValues">Values of dependent parameters (by unique id) kept when
        /// they are offered, e.g. those of the work being edited.</param>
        public TextParamController(Base.WorkParameters.DAO.DAOFactory factory, TextualWorkTypeParameter parameter, WorkDefinition wd, ParamTextValue initialValue, IDictionary<string, string> dependentValues)
        {
            _parameter = parameter;
            _dependentValues = dependentValues ?? new Dictionary<string, string>();
            _valueBox.ItemsSource = parameter.ParameterList.ToList();
            _valueBox.SelectedItem = parameter.ParameterList.FirstOrDefault(v => v.Equals(initialValue ?? parameter.Value));
            _valueBox.SelectionChanged += (s, e) => Refresh();
            var panel = new StackPanel();
            panel.Children.Add(_valueBox);
            panel.Children.Add(_dependentPanel);
            Content = panel;
            Refresh();
        }

        public ParamTextValue CurrentValue
        {
            get { return _valueBox.SelectedItem as ParamTextValue; }
        }

        /// <summary>
        /// The dependent parameters that apply to the current value, by unique id, with the short
        /// name of their value.
        /// </summary>
        public IDictionary<string, string> DependentParameterValues
        {
            get { return _dependentValues; }
        }

        private void Refresh()
        {
            _dependentValues = ToothWorkParamsController.GetDependentParameterValues(_parameter.Parameter, CurrentValue, _dependentValues);
            _dependentPanel.Children.Clear();
            AddDependentBoxes(_parameter.Parameter == null ? Enumerable.Empty<DependentTextualParameter>() : _parameter.Parameter.DependentParameterList, CurrentValue);
        }

        private void AddDependentBoxes(IEnumerable<DependentTextualParameter> dependents, object parentValue)
        {
            foreach (DependentTextualParameter dependent in dependents)
            {
                string value;
                if (!_dependentValues.TryGetValue(dependent.UniqueId, out value))
                {
                    continue;
                }
                var offered = dependent.GetDependentValuesFromObject(parentValue).ToList();
                var box = new ComboBox { DisplayMemberPath = "Description", ItemsSource = offered, MinWidth = 150 };
                box.SelectedItem = offered.FirstOrDefault(v => v.ShortName == value);
                string id = dependent.UniqueId;
                box.SelectionChanged += (s, e) =>
                {
                    var chosen = box.SelectedItem as ParamTextValue;
                    if (chosen != null)
                    {
                        _dependentValues[id] = chosen.ShortName;
                        Refresh();
                    }
                };
                _dependentPanel.Children.Add(new TextBlock { Text = ConfigBase.Translation[AParameter.TranslateKey(dependent.ShortName)] });
                _dependentPanel.Children.Add(box);
                AddDependentBoxes(dependent.DependentParameterList, value);
            }
        }
    }
}
