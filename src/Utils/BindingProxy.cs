/*
 * Holds one bindable object in the Data dependency property of a Freezable; CreateInstanceCore
 * returns a new BindingProxy, which Freezable uses when cloning.
 */
using System.Windows;

namespace DentalDB.Utils
{
	public class BindingProxy : Freezable
	{
		public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));

		public object Data
		{
			get
			{
				return GetValue(DataProperty);
			}
			set
			{
				SetValue(DataProperty, value);
			}
		}

		protected override System.Windows.Freezable CreateInstanceCore()
		{
			return new BindingProxy();
		}
	}
}
