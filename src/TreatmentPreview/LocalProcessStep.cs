using DentalConfig;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Windows;
using System.Windows.Input;
using System.Runtime.Remoting.Channels;
using System.Timers;
using DentalDB.Properties;

namespace DentalDB.TreatmentPreview
{
	/// <summary>
	/// A named step shown in the local process list; its click command is enabled only when an
	/// action exists, data is present and clicking is not forced off.
	/// </summary>
	public class LocalProcessStep : ViewModelBase
	{
		/// <summary>
		/// A descriptive name
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// The storage location
		/// </summary>
		public Position Position { get; internal set; }

		bool _isHidden;
		/// <summary>
		/// Determines whether this instance should be displayed in the UI (not order related)
		/// </summary>
		public bool IsHidden
		{
			get { return _isHidden; }
			internal set { Set(() => IsHidden, ref _isHidden, value); }
		}

		//#00025635
		bool _dataPresent;
		/// <summary>
		/// Changing this does not by itself re-evaluate the click command; the command is requeried
		/// only when CommandManager requests it, e.g. after the watchdog updates indicators.
		/// </summary>
		public bool DataPresent
		{
			get { return _dataPresent; }
			internal set { Set(() => DataPresent, ref _dataPresent, value); }
		}

		/// <summary>
		/// Read through a method so the command predicate sees the current value on every requery,
		/// not the value captured at construction.
		/// </summary>
		bool GetDataPresent()
		{
			return DataPresent;
		}

		//#00025568
		public ICommand ClickCommand { get; private set; }

		// #00025635
		bool _forceDeactivateClick;
		/// <summary>
		/// If set to TRUE, the Click button will always be deactivated
		/// </summary>
		public bool ForceDeactivateClick
		{
			get { return _forceDeactivateClick; }
			set { Set(() => ForceDeactivateClick, ref _forceDeactivateClick, value); }
		}

		bool GetForceDeactivateClick()
		{
			return ForceDeactivateClick;
		}

		/// <summary>
		/// Creates an instance of the type <see cref="LocalProcessStep"/>.
		/// </summary>
		/// <param name="name">The name.</param>
		public LocalProcessStep(string name)
			: this(name, (Action)null)
		{
		}

		public LocalProcessStep(string name, Action action)
			: this(name, Position.Default, action)
		{
		}

		public LocalProcessStep(string name, Position position)
			: this(name, position, null)
		{
		}

		/// <summary>
		/// Creates an instance of the type <see cref="LocalProcessStep"/>. If an action is provided, the instance can be activated and deactivated. If no action is defined, the activation state is fixed to deactivated.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="action">The action.</param>
		/// <param name="position">The position.</param>
		public LocalProcessStep(string name, Position position, Action action)
		{
			this.Name = name;
			this.Position = position;
			// Without an action the command is permanently disabled, so DataPresent and
			// ForceDeactivateClick have no effect on it.
			if (action == null)
			{
				// deactivate the command
				ClickCommand = new RelayCommand(() => { }, () => false);
				return;
			}
			// Both conditions are checked on each CanExecute call; ForceDeactivateClick overrides
			// DataPresent.
			ClickCommand = new RelayCommand(action, () => GetDataPresent() && !GetForceDeactivateClick());
		}
	}
}
