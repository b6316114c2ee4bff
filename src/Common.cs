/*
 * Holds the state and helpers that the view models reach through static calls: the settings
 * singleton, static events and a callback table through which parts of the app signal each other,
 * resource lookup for localized text, and device matching by product ID.
 * GetApplicationSettingInstance reads the settings file on its first call, and UpdateSetting
 * writes that same instance back to the same path. DeviceHelper.GetDeviceInstance prefers the
 * entry in PlugedDevices over the device passed in, so a device's reported capabilities come from
 * the plugged list.
 */
using Contract.Common;
using Ixtelin.Synapse3.Common.Helper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace Ixtelin.Synapse3.Common
{
	/// <summary>
	/// The app's settings, one instance. Only the hypershift first-load flag is persisted: it is
	/// read from the settings file at first use and written by UtilityFunctions.UpdateSetting.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class ApplicationSetting
	{
		/// <summary>
		/// Built from the executable's base directory, so the file's location follows the install
		/// folder rather than the working directory.
		/// </summary>
		public static readonly string SettingsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ApplicationSetting.json");

		/// <summary>
		/// Null until the first GetApplicationSettingInstance call; after that, the rest of the
		/// process shares this one object.
		/// </summary>
		private static ApplicationSetting instance;

		/// <summary>
		/// View models read its Handle to address the device service, so it must be set before any
		/// of them is built; ProfileViewModel's constructor reads it at once.
		/// </summary>
		public DeviceInfo CurrentDevice
		{
			get;
			set;
		}

		/// <summary>
		/// Getter only: callers add and remove devices in place, and GetDeviceInstance searches
		/// this collection by Product_ID.
		/// </summary>
		public ObservableCollection<Device> PlugedDevices
		{
			get;
		} = new ObservableCollection<Device>();

		/// <summary>
		/// CustomizeControlViewModel.OnLoad and NewCombinedLightingEffectsVM.OnLoad read its
		/// ProfileId, so it must be set before either runs; ProfileViewModel sets it in its
		/// constructor.
		/// </summary>
		public Profile ActiveProfile
		{
			get;
			set;
		}

		/// <summary>
		/// Initialized to true. Deserializing builds the object first and then sets only the fields
		/// present, so a file without this field also leaves it true.
		/// </summary>
		[JsonProperty]
		public bool IsHypershiftFirstLoad
		{
			get;
			set;
		} = true;

		/// <summary>
		/// The first call deserializes the file if it exists and otherwise builds defaults; later
		/// calls return the cached object. CurrentDevice, PlugedDevices and ActiveProfile start
		/// empty either way, because the file only fills the opted-in member.
		/// </summary>
		public static ApplicationSetting GetApplicationSettingInstance()
		{
			if (instance == null)
			{
				instance = File.Exists(SettingsPath) ? JsonConvert.DeserializeObject<ApplicationSetting>(File.ReadAllText(SettingsPath)) : new ApplicationSetting();
			}
			return instance;
		}
	}

	public class DeviceInfo : Device
	{
	}

	public enum CallBackType
	{
		HardwareConflict
	}

	public static class Constants
	{
		public const string IXTELIN_SYNAPSE = "IXTELIN_SYNAPSE";
	}

	public class PluginModelEventArgs : EventArgs
	{
		public string Name
		{
			get;
			set;
		}

		public string PluginCode
		{
			get;
			set;
		}

		public string Type
		{
			get;
			set;
		}
	}

	public static class UtilityFunctions
	{
		/// <summary>
		/// Plugin type to its index in the shell; index 0 is the dashboard.
		/// </summary>
		public static readonly Dictionary<string, int> pluginListDictionary = new Dictionary<string, int>
		{
			{ "SYNAPSE", 0 },
			{ "KEYBOARD", 1 }
		};

		/// <summary>
		/// One colour for each on-board memory slot, slot 1 first.
		/// </summary>
		public static readonly List<string> onBoardMemSlotColors = new List<string>
		{
			"#FF44D62C",
			"#FF2C9CD6",
			"#FFD6C02C",
			"#FFD62C2C",
			"#FFA62CD6"
		};

		/// <summary>
		/// The plugin's callbacks, where the shell calls them.
		/// </summary>
		public static readonly Dictionary<CallBackType, Func<object, bool>> currentPluginCallBacks = new Dictionary<CallBackType, Func<object, bool>>();

		/// <summary>
		/// These events are static, so a subscriber stays attached, and reachable from here, until
		/// it unsubscribes itself.
		/// </summary>
		public static event Action LanguageChange;

		public static event Action MacroDataLoaded;

		public static event Action<object> UpdateSelectedKey;

		public static void RaiseLanguageChange()
		{
			LanguageChange?.Invoke();
		}

		public static void RaiseMacroDataLoadedEvent()
		{
			MacroDataLoaded?.Invoke();
		}

		public static void RaiseUpdateSelectedKeyEvent(object selectedKey)
		{
			UpdateSelectedKey?.Invoke(selectedKey);
		}

		/// <summary>
		/// Uses indexer assignment, so registering a type again replaces its earlier callback
		/// instead of throwing.
		/// </summary>
		public static void SetCurrentPluginCallBack(CallBackType callBackType, Func<object, bool> callBack)
		{
			currentPluginCallBacks[callBackType] = callBack;
		}

		/// <summary>
		/// TryFindResource searches the current application's resources and gives null for a
		/// missing key, so an unknown key yields null rather than an exception.
		/// </summary>
		public static string GetLocalizedValue(string key)
		{
			return Application.Current.TryFindResource(key)?.ToString();
		}

		/// <summary>
		/// Makes a field-by-field copy into a new DeviceInfo, so later changes to the source Device
		/// are not seen through it. A field added to Device has to be added here as well.
		/// </summary>
		public static DeviceInfo ConvertToDeviceInfo(Device device)
		{
			return new DeviceInfo
			{
				Product_ID = device.Product_ID,
				Handle = device.Handle,
				Layout = device.Layout,
				IsOBMSupported = device.IsOBMSupported,
				IsChromaEnabled = device.IsChromaEnabled
			};
		}

		/// <summary>
		/// Serializes the singleton, whose only opted-in member is IsHypershiftFirstLoad, and
		/// replaces the whole file.
		/// </summary>
		public static void UpdateSetting()
		{
			File.WriteAllText(ApplicationSetting.SettingsPath, JsonConvert.SerializeObject(ApplicationSetting.GetApplicationSettingInstance()));
		}
	}
}

namespace Ixtelin.Synapse3.Common.Helper
{
	public static class DeviceUtilities
	{
		/// <summary>
		/// Gives false when either side is null, so null matches nothing, not even another null.
		/// Handle is not compared.
		/// </summary>
		public static bool IsDeviceEqualWithProductID(Device device, Device otherDevice)
		{
			return device != null && otherDevice != null && device.Product_ID == otherDevice.Product_ID;
		}
	}

	public static class DeviceHelper
	{
		/// <summary>
		/// The plugged device of the same product, with the capabilities it reports, else the
		/// device given.
		/// </summary>
		public static Device GetDeviceInstance(Device device)
		{
			// Matches on Product_ID only, so with two plugged devices of the same product the
			// first one in the collection wins. The ?? falls back to the argument, so a non-null
			// argument always gives a non-null result.
			return ApplicationSetting.GetApplicationSettingInstance().PlugedDevices.FirstOrDefault((Device t) => DeviceUtilities.IsDeviceEqualWithProductID(t, device)) ?? device;
		}
	}

	public class Utility : Interfaces.IUtility
	{
	}

	public class KeyMappingOBMMacroValidation : Interfaces.IKeyMappingOBMMacroValidation
	{
	}

	public class DeviceInstanceHelper : Interfaces.IDeviceHelper
	{
	}

	public class ProductNameHelperInstance : Interfaces.IProductNameHelper
	{
	}

	public class KeyAssignmentHelper : Interfaces.IKeyAssignmentHelper
	{
	}
}

namespace Ixtelin.Synapse3.Common.Interfaces
{
	public interface IUtility
	{
	}

	public interface IKeyMappingOBMMacroValidation
	{
	}

	public interface IDeviceHelper
	{
	}

	public interface IProductNameHelper
	{
	}

	public interface IKeyAssignmentHelper
	{
	}

	public interface CommonNavigationalPropertiesInterface
	{
		int SelectedTab
		{
			get;
			set;
		}
	}
}
