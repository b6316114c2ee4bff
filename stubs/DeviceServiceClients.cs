// Stand-in for the clients of the device service, which can't be had here. The service's state is
// kept in memory, shared by every client instance and keyed by the device's handle, and each
// change that the service would announce is raised through DeviceEventsClient.
using Contract.MappingsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Contract.Common
{
	public class DeviceEventsClient
	{
		private static readonly DeviceEventsClient instance = new DeviceEventsClient();

		public event Action<Device, Guid> OnProfileChanged;

		public event Action<Device, Guid, bool> OnEventRenameProfileChanged;

		public event Action<Device, bool> OnEventResetOnboardMemChanged;

		public event Action<Device, int, Guid, bool> OnEventAddProfileChanged;

		public event Action<Mappings> OnMappingsChanged;

		public event Action<Device, int, Guid, Mappings, bool> OnEventSetMappingsChanged;

		public static DeviceEventsClient getInstance()
		{
			return instance;
		}

		internal void RaiseProfileChanged(Device device, Guid profileId)
		{
			OnProfileChanged?.Invoke(device, profileId);
		}

		internal void RaiseRenameProfileChanged(Device device, Guid profileId)
		{
			OnEventRenameProfileChanged?.Invoke(device, profileId, true);
		}

		internal void RaiseResetOnboardMemChanged(Device device)
		{
			OnEventResetOnboardMemChanged?.Invoke(device, true);
		}

		internal void RaiseAddProfileChanged(Device device, int index, Guid profileId)
		{
			OnEventAddProfileChanged?.Invoke(device, index, profileId, true);
		}

		internal void RaiseMappingsChanged(Mappings mappings)
		{
			OnMappingsChanged?.Invoke(mappings);
		}

		internal void RaiseSetMappingsChanged(Device device, int index, Mappings mappings, bool success)
		{
			OnEventSetMappingsChanged?.Invoke(device, index, mappings.ProfileId, mappings, success);
		}
	}

	public interface IProfileControllerClient
	{
		List<Profile> GetProfiles(Device device);

		Profile GetActiveProfileByDeviceHandle(int handle);

		void SetActiveProfile(Device device, Guid profileId);

		void ResetProfile(Device device, Guid profileId);
	}

	public class ProfileControllerClient : IProfileControllerClient
	{
		private static readonly Dictionary<int, List<Profile>> profiles = new Dictionary<int, List<Profile>>();

		private static readonly Dictionary<int, Guid> activeProfiles = new Dictionary<int, Guid>();

		/// <summary>
		/// A device seen for the first time starts with one default profile, which is active.
		/// </summary>
		internal static List<Profile> ProfilesOf(int handle)
		{
			if (!profiles.ContainsKey(handle))
			{
				Profile profile = new Profile
				{
					ProfileId = Guid.NewGuid(),
					Name = "Default"
				};
				profiles[handle] = new List<Profile>
				{
					profile
				};
				activeProfiles[handle] = profile.ProfileId;
			}
			return profiles[handle];
		}

		public List<Profile> GetProfiles(Device device)
		{
			return ProfilesOf(device.Handle);
		}

		public Profile GetActiveProfileByDeviceHandle(int handle)
		{
			return ProfilesOf(handle).First((Profile t) => t.ProfileId == activeProfiles[handle]);
		}

		public void SetActiveProfile(Device device, Guid profileId)
		{
			if (GetActiveProfileByDeviceHandle(device.Handle).ProfileId != profileId)
			{
				activeProfiles[device.Handle] = profileId;
				DeviceEventsClient.getInstance().RaiseProfileChanged(device, profileId);
			}
		}

		public Profile AddProfile(Device device, string name)
		{
			Profile profile = new Profile
			{
				ProfileId = Guid.NewGuid(),
				Name = name
			};
			ProfilesOf(device.Handle).Add(profile);
			DeviceEventsClient.getInstance().RaiseAddProfileChanged(device, ProfilesOf(device.Handle).Count - 1, profile.ProfileId);
			return profile;
		}

		public void RenameProfile(Device device, Guid profileId, string name)
		{
			ProfilesOf(device.Handle).First((Profile t) => t.ProfileId == profileId).Name = name;
			DeviceEventsClient.getInstance().RaiseRenameProfileChanged(device, profileId);
		}

		public void ResetProfile(Device device, Guid profileId)
		{
			MappingClient.mappings.Remove(profileId);
			DeviceEventsClient.getInstance().RaiseMappingsChanged(new MappingClient().GetMappings(profileId));
		}
	}

	public interface IMappingClient
	{
		Mappings GetMappings(Guid profileId);

		bool SetMappings(Device device, Mappings mappings);
	}

	public class MappingClient : IMappingClient
	{
		internal static readonly Dictionary<Guid, Mappings> mappings = new Dictionary<Guid, Mappings>();

		public Mappings GetMappings(Guid profileId)
		{
			return mappings.TryGetValue(profileId, out Mappings stored) ? stored : new Mappings
			{
				ProfileId = profileId,
				MappingList = new List<Mapping>()
			};
		}

		/// <summary>
		/// Mappings of a profile that the device does not have are refused. The result is announced
		/// with the on-board slot that holds the profile (0 for none).
		/// </summary>
		public bool SetMappings(Device device, Mappings profileMappings)
		{
			bool success = ProfileControllerClient.ProfilesOf(device.Handle).Any((Profile t) => t.ProfileId == profileMappings.ProfileId);
			if (success)
			{
				mappings[profileMappings.ProfileId] = profileMappings;
			}
			OnBoardMemSlot slot = new OnBoardMemClient().GetOnBoardMemSlots(device).FirstOrDefault((OnBoardMemSlot t) => t.Profile.ProfileId == profileMappings.ProfileId);
			DeviceEventsClient.getInstance().RaiseSetMappingsChanged(device, slot?.Index ?? 0, profileMappings, success);
			return success;
		}
	}

	public interface IOnBoardMemClient
	{
		List<OnBoardMemSlot> GetOnBoardMemSlots(Device device);
	}

	public class OnBoardMemClient : IOnBoardMemClient
	{
		private static readonly Dictionary<int, List<OnBoardMemSlot>> slots = new Dictionary<int, List<OnBoardMemSlot>>();

		public List<OnBoardMemSlot> GetOnBoardMemSlots(Device device)
		{
			if (!device.IsOBMSupported)
			{
				return new List<OnBoardMemSlot>();
			}
			if (!slots.ContainsKey(device.Handle))
			{
				PutFirstProfileInSlot(device);
			}
			return slots[device.Handle];
		}

		public void ResetOnBoardMem(Device device)
		{
			new ProfileControllerClient().SetActiveProfile(device, PutFirstProfileInSlot(device).ProfileId);
			DeviceEventsClient.getInstance().RaiseResetOnboardMemChanged(device);
		}

		private static Profile PutFirstProfileInSlot(Device device)
		{
			Profile profile = ProfileControllerClient.ProfilesOf(device.Handle)[0];
			slots[device.Handle] = new List<OnBoardMemSlot>
			{
				new OnBoardMemSlot
				{
					Index = 1,
					Profile = profile
				}
			};
			return profile;
		}
	}

	public interface IMacroClient
	{
		List<string> GetMacros();
	}

	public class MacroClient : IMacroClient
	{
		private static readonly List<string> macros = new List<string>();

		public List<string> GetMacros()
		{
			return macros;
		}
	}

	public class LedBrightnessClient
	{
		private static readonly Dictionary<int, int> brightness = new Dictionary<int, int>();

		public static event Action<Device, int> BrightnessChanged;

		public int GetBrightness(Device device)
		{
			return brightness.TryGetValue(device.Handle, out int value) ? value : 100;
		}

		public void SetBrightness(Device device, int value)
		{
			brightness[device.Handle] = value;
			BrightnessChanged?.Invoke(device, value);
		}
	}

	public class LedPowerSettingsClient
	{
		private static readonly Dictionary<int, bool> switchOffLighting = new Dictionary<int, bool>();

		public bool GetSwitchOffLighting(Device device)
		{
			return switchOffLighting.TryGetValue(device.Handle, out bool value) && value;
		}

		public void SetSwitchOffLighting(Device device, bool value)
		{
			switchOffLighting[device.Handle] = value;
		}
	}

	public interface ILightingEffectsClient
	{
	}

	public class LightingEffectsClient : ILightingEffectsClient
	{
		private static readonly Dictionary<Guid, string> effects = new Dictionary<Guid, string>();

		public string GetEffect(Guid profileId)
		{
			return effects.TryGetValue(profileId, out string effect) ? effect : "Static";
		}

		public void SetEffect(Guid profileId, string effect)
		{
			effects[profileId] = effect;
		}
	}

	public class GamingModeControllerClient : IDisposable
	{
		private static readonly Dictionary<Guid, GameModeSettings> gameModes = new Dictionary<Guid, GameModeSettings>();

		public GameModeSettings GetGameMode(Guid profileId)
		{
			return gameModes.TryGetValue(profileId, out GameModeSettings gameMode) ? gameMode : new GameModeSettings();
		}

		public void SetGameMode(Guid profileId, GameModeSettings gameMode)
		{
			gameModes[profileId] = gameMode;
		}

		public void Dispose()
		{
			// The stand-in holds no connection to the service, so there is nothing to close.
		}
	}

	public interface IDefaultMappingClient
	{
	}

	public class DefaultMappingClient : IDefaultMappingClient
	{
	}

	public interface IKeyboardKeysClient
	{
	}

	public class KeyboardKeysClient : IKeyboardKeysClient
	{
	}

	public interface IDPIStagesControllerClient
	{
	}

	public class DPIStagesControllerClient : IDPIStagesControllerClient
	{
	}

	public interface IDPILimitsControllerClient
	{
	}

	public class DPILimitsControllerClient : IDPILimitsControllerClient
	{
	}

	public interface IFunctionSwitchClient
	{
	}

	public class FunctionSwitchClient : IFunctionSwitchClient
	{
	}
}
