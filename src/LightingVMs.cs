/*
 * View models for the keyboard's lighting settings; each reads its value through a device-service
 * client for the current device or the active profile. BrightnessVM and
 * NewCombinedLightingEffectsVM load in their constructors and then follow change events until
 * their unload method; they detach before attaching, so repeated loads register only once.
 * SwitchOffLightingVM reads once per OnLoad and follows no events. The helpers look up
 * CurrentDevice on every call, so they see a device switch without being rebuilt.
 */
using Contract.Common;
using Ixtelin.Synapse3.Common;
using Ixtelin.Synapse3.ViewModelCommon;
using System;

namespace Ixtelin.Synapse3.CommonVMs.Brightness
{
	public class BrightnessHelper
	{
		private readonly LedBrightnessClient ledBrightnessClient;

		public BrightnessHelper(LedBrightnessClient ledBrightnessClient)
		{
			this.ledBrightnessClient = ledBrightnessClient;
		}

		public int GetBrightness()
		{
			// Asks the client on every call, with no caching; CurrentDevice must be set.
			return ledBrightnessClient.GetBrightness(ApplicationSetting.GetApplicationSettingInstance().CurrentDevice);
		}
	}

	/// <summary>
	/// The current device's brightness, followed while loaded.
	/// </summary>
	public class BrightnessVM : ObservableObjectModel
	{
		private readonly BrightnessHelper brightnessHelper;

		private int brightness;

		public BrightnessVM(BrightnessHelper brightnessHelper)
		{
			this.brightnessHelper = brightnessHelper;
			// Construction already subscribes to the static BrightnessChanged event, so every
			// instance needs Unload, or it stays reachable from LedBrightnessClient.
			OnLoad();
		}

		public int Brightness
		{
			get
			{
				return brightness;
			}
			set
			{
				brightness = value;
				OnPropertyChanged("Brightness");
			}
		}

		public void OnLoad()
		{
			LedBrightnessClient.BrightnessChanged -= LedBrightnessClient_BrightnessChanged;
			LedBrightnessClient.BrightnessChanged += LedBrightnessClient_BrightnessChanged;
			Brightness = brightnessHelper.GetBrightness();
		}

		public void Unload()
		{
			LedBrightnessClient.BrightnessChanged -= LedBrightnessClient_BrightnessChanged;
		}

		/// <summary>
		/// Ignores the event's device and value and reads the current device's brightness again. A
		/// change on any device therefore causes a read of the current device's brightness.
		/// </summary>
		private void LedBrightnessClient_BrightnessChanged(Device device, int value)
		{
			Brightness = brightnessHelper.GetBrightness();
		}
	}
}

namespace Ixtelin.Synapse3.CommonVMs.SwitchOffLighting
{
	public class SwitchOffLightingHelper
	{
		private readonly LedPowerSettingsClient ledPowerSettingsClient;

		public SwitchOffLightingHelper(LedPowerSettingsClient ledPowerSettingsClient)
		{
			this.ledPowerSettingsClient = ledPowerSettingsClient;
		}

		public bool GetSwitchOffLighting()
		{
			return ledPowerSettingsClient.GetSwitchOffLighting(ApplicationSetting.GetApplicationSettingInstance().CurrentDevice);
		}
	}

	public class SwitchOffLightingVM : ObservableObjectModel
	{
		private readonly SwitchOffLightingHelper switchOffLightingHelper;

		private bool isSwitchOffLighting;

		public SwitchOffLightingVM(SwitchOffLightingHelper switchOffLightingHelper)
		{
			this.switchOffLightingHelper = switchOffLightingHelper;
			OnLoad();
		}

		public bool IsSwitchOffLighting
		{
			get
			{
				return isSwitchOffLighting;
			}
			set
			{
				isSwitchOffLighting = value;
				OnPropertyChanged("IsSwitchOffLighting");
			}
		}

		public void OnLoad()
		{
			// A plain read; only another OnLoad updates the flag.
			IsSwitchOffLighting = switchOffLightingHelper.GetSwitchOffLighting();
		}
	}
}

namespace Ixtelin.Synapse3.NewCombinedLightingEffectsViewModel
{
	/// <summary>
	/// The active profile's lighting effect, followed across profile changes while loaded.
	/// </summary>
	public class NewCombinedLightingEffectsVM : ObservableObjectModel
	{
		/// <summary>
		/// Each instance creates its own client.
		/// </summary>
		private readonly LightingEffectsClient lightingEffectsClient = new LightingEffectsClient();

		private string effect;

		public NewCombinedLightingEffectsVM()
		{
			// Construction reads ActiveProfile, so it must already be set, and subscribes to the
			// shared DeviceEventsClient until OnUnload.
			OnLoad();
		}

		public string Effect
		{
			get
			{
				return effect;
			}
			set
			{
				effect = value;
				OnPropertyChanged("Effect");
			}
		}

		public void OnLoad()
		{
			DeviceEventsClient.getInstance().OnProfileChanged -= DeviceEventsClient_OnProfileChanged;
			DeviceEventsClient.getInstance().OnProfileChanged += DeviceEventsClient_OnProfileChanged;
			Effect = lightingEffectsClient.GetEffect(ApplicationSetting.GetApplicationSettingInstance().ActiveProfile.ProfileId);
		}

		public void OnUnload()
		{
			DeviceEventsClient.getInstance().OnProfileChanged -= DeviceEventsClient_OnProfileChanged;
		}

		private void DeviceEventsClient_OnProfileChanged(Device device, Guid guid)
		{
			// Only profile changes for the current device's handle update Effect. The effect is
			// read for the profile ID carried by the event, not for
			// ApplicationSetting.ActiveProfile.
			if (device.Handle == ApplicationSetting.GetApplicationSettingInstance().CurrentDevice.Handle)
			{
				Effect = lightingEffectsClient.GetEffect(guid);
			}
		}
	}
}

namespace Ixtelin.Synapse3.DimLightingViewModel
{
	public class DimLightingVM : ObservableObjectModel
	{
		public void Unload()
		{
			// Nothing is attached while loaded, so there is nothing to release.
		}
	}
}

namespace Ixtelin.Synapse3.CommonVMs
{
	public class KeyboardPropertiesVM : ObservableObjectModel
	{
		public KeyboardPropertiesVM(Common.ProcessProxy processProxy)
		{
		}
	}
}

namespace Ixtelin.Synapse3.CommonVMs.Common
{
	public class ProcessProxy
	{
	}
}

namespace Ixtelin.Synapse3.Model
{
	public class LightingModel
	{
	}
}
