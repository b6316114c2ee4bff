/*
 * Base pieces for the view models: ObservableObjectModel raises PropertyChanged for a name that
 * its subclasses pass in, and RelayCommand wraps an action as an ICommand that is always enabled.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Ixtelin.Synapse3.ViewModelCommon
{
	public class ObservableObjectModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	public class RelayCommand : ICommand
	{
		private readonly Action<object> execute;

		public RelayCommand(Action<object> execute)
		{
			this.execute = execute;
		}

		/// <summary>
		/// Adding or removing handlers does nothing, since CanExecute never changes.
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			add
			{
			}
			remove
			{
			}
		}

		public bool CanExecute(object parameter)
		{
			return true;
		}

		public void Execute(object parameter)
		{
			execute(parameter);
		}
	}
}
