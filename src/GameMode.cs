/*
 * Delivers the game-mode settings of whichever profile is active on one device to the keyboard
 * view. GameModeAssembler keeps the profile ID given at construction and replaces it when
 * DeviceEventsClient reports a profile change for the same handle, then raises GameModeChanged.
 * GameModeVm answers each such signal by reading the settings again and passing their six fields
 * out through UpdateDisableKeys.
 */
using Contract.Common;
using Ixtelin.Synapse3.Common;
using Ixtelin.Synapse3.ViewModelCommon;
using System;

namespace Ixtelin.Synapse3.CustomizeControlsVM.GameMode
{
	/// <summary>
	/// The game mode of the device's active profile; it follows the device's profile changes.
	/// </summary>
	public class GameModeAssembler
	{
		private readonly GamingModeControllerClient gamingModeControllerClient;

		private readonly DeviceInfo device;

		/// <summary>
		/// Starts as the active profile passed in, and changes only on profile-change events for
		/// this device.
		/// </summary>
		private Guid profileId;

		public GameModeAssembler(GamingModeControllerClient gamingModeControllerClient, DeviceInfo device, DeviceEventsClient deviceEventsClient, Profile activeProfile)
		{
			this.gamingModeControllerClient = gamingModeControllerClient;
			this.device = device;
			profileId = activeProfile.ProfileId;
			// The assembler stays subscribed for as long as the events client lives, since it
			// never detaches this handler.
			deviceEventsClient.OnProfileChanged += DeviceEventsClient_OnProfileChanged;
		}

		public event Action GameModeChanged;

		public GameModeSettings GetGameMode()
		{
			return gamingModeControllerClient.GetGameMode(profileId);
		}

		private void DeviceEventsClient_OnProfileChanged(Device changedDevice, Guid guid)
		{
			// Compares by Handle, so profile changes on other devices are ignored.
			if (changedDevice.Handle == device.Handle)
			{
				profileId = guid;
				GameModeChanged?.Invoke();
			}
		}
	}

	public class GameModeVm : ObservableObjectModel
	{
		private readonly GameModeAssembler gameModeAssembler;

		private bool appsKeyVisibility;

		public GameModeVm(GameModeAssembler gameModeAssembler)
		{
			this.gameModeAssembler = gameModeAssembler;
		}

		public event Action<int, bool, bool, bool, bool, bool> UpdateDisableKeys;

		public bool AppsKeyVisibility
		{
			get
			{
				return appsKeyVisibility;
			}
			set
			{
				appsKeyVisibility = value;
				OnPropertyChanged("AppsKeyVisibility");
			}
		}

		/// <summary>
		/// Raises UpdateDisableKeys from the active profile's game mode, and again on each profile
		/// change until Unload.
		/// </summary>
		public void OnLoad()
		{
			// Removing the handler first stops a repeated OnLoad from attaching it twice, which
			// would raise UpdateDisableKeys twice per change.
			gameModeAssembler.GameModeChanged -= RaiseUpdateDisableKeys;
			gameModeAssembler.GameModeChanged += RaiseUpdateDisableKeys;
			RaiseUpdateDisableKeys();
		}

		public void Unload()
		{
			gameModeAssembler.GameModeChanged -= RaiseUpdateDisableKeys;
		}

		private void RaiseUpdateDisableKeys()
		{
			GameModeSettings gameMode = gameModeAssembler.GetGameMode();
			// The argument order is State, WindowsKey, AppsKey, AltTab, AltF4, IsGameRunning.
			// Subscribers must rely on this order, because the event's types cannot tell the five
			// bools apart.
			UpdateDisableKeys?.Invoke(gameMode.State, gameMode.WindowsKey, gameMode.AppsKey, gameMode.AltTab, gameMode.AltF4, gameMode.IsGameRunning);
		}
	}
}
