// The start: does the app shell's part and no more, then opens the keyboard page. WPF runs on
// Windows only, so this starts there.
using Contract.Common;
using DynamicTabMenuControl;
using Ixtelin.Synapse3.Common;
using Ixtelin.Synapse3.Common.Helper;
using Ixtelin.Synapse3.Common.Interfaces;
using Ixtelin.Synapse3.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Unity;

namespace Keyboard.Example
{
	/// <summary>
	/// Stands in for the shell's dashboard, which the page goes back to when its device is unplugged.
	/// </summary>
	public class Dashboard : CommonNavigationalPropertiesInterface
	{
		public int SelectedTab
		{
			get;
			set;
		}
	}

	public static class Program
	{
		[STAThread]
		public static void Main()
		{
			Application application = new Application();
			application.Resources["solidBatteryFill"] = Brushes.Gray;
			application.Resources["topBarSynapse"] = "Synapse";
			application.Resources["assignmentTypeKeyboard"] = "Keyboard";
			application.Resources["CYCLEUP_PROFILE"] = "Cycle up profile";
			Device device = new Device
			{
				Product_ID = 1,
				Handle = 1,
				IsOBMSupported = true,
				IsChromaEnabled = true
			};
			ApplicationSetting.GetApplicationSettingInstance().PlugedDevices.Add(device);
			ApplicationSetting.GetApplicationSettingInstance().CurrentDevice = UtilityFunctions.ConvertToDeviceInfo(device);
			Window window = new Window
			{
				Title = "Keyboard"
			};
			NameScope.SetNameScope(window, new NameScope());
			TabMenu tabMenu = new TabMenu
			{
				DataContext = new TabMenuVM()
			};
			ContentControl pluginContent = new ContentControl
			{
				Content = new Dashboard()
			};
			window.RegisterName("MainTabMenu", tabMenu);
			window.RegisterName("pluginContent", pluginContent);
			StackPanel panel = new StackPanel();
			panel.Children.Add(tabMenu);
			panel.Children.Add(pluginContent);
			window.Content = panel;
			application.MainWindow = window;
			Ixtelin.Synapse3.KeyboardViewModel.KeyboardViewModel page = new Ixtelin.Synapse3.KeyboardViewModel.KeyboardViewModel(new UnityContainer(), new DispatcherSynchronizationContext(), new Utility(), new KeyMappingOBMMacroValidation());
			page.SelectedTabIndex = 0;
			window.DataContext = page;
			application.Run(window);
		}
	}
}
