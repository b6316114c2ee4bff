/*
 * Lists the current device's profiles and on-board memory slots for selection. ProfileViewModel
 * loads the profiles, selects the one the service reports as active and copies it into
 * ApplicationSetting.ActiveProfile. Choosing another profile updates that setting, tells the
 * service and raises SelectedProfileChangedEvent. NewOBMViewModel wraps each memory slot's profile
 * in a NewOBMModel, lets a caller-supplied action colour the slots, and takes current profile
 * names from whoever handles GetProfilesAction.
 */
using Contract.Common;
using Ixtelin.Synapse3.Common;
using Ixtelin.Synapse3.Common.Interfaces;
using Ixtelin.Synapse3.NewProfileModel;
using Ixtelin.Synapse3.ViewModelCommon;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Ixtelin.Synapse3.NewProfileModel
{
	public class NewDeviceProfile
	{
		public Profile DeviceProfile
		{
			get;
			set;
		}
	}

	public class NewOBMModel
	{
		public int Index
		{
			get;
			set;
		}

		public NewDeviceProfile Profile
		{
			get;
			set;
		}
	}
}

namespace Ixtelin.Synapse3.ProfileVM
{
	/// <summary>
	/// The current device's profiles. Selecting another profile makes it the active one.
	/// </summary>
	public class ProfileViewModel : ObservableObjectModel
	{
		private readonly IProfileControllerClient profileControllerClient;

		private ObservableCollection<NewDeviceProfile> profileList;

		private NewDeviceProfile selectedProfile;

		public ProfileViewModel(IProfileControllerClient profileControllerClient, IAccountsClient accountsClient, IUtility utility, List<int> list, bool isMacro)
		{
			this.profileControllerClient = profileControllerClient;
			ResetProfileCommand = new RelayCommand(ResetProfileCommandExecute);
			// ProfileList has to be filled before the active profile can be looked up in it.
			ReloadProfiles();
			Profile activeProfile = profileControllerClient.GetActiveProfileByDeviceHandle(ApplicationSetting.GetApplicationSettingInstance().CurrentDevice.Handle);
			// First throws if the active profile is missing from the list. The backing field is
			// set directly, so construction raises no change notice, makes no service call and
			// does not raise SelectedProfileChangedEvent.
			selectedProfile = ProfileList.First((NewDeviceProfile t) => t.DeviceProfile.ProfileId == activeProfile.ProfileId);
			ApplicationSetting.GetApplicationSettingInstance().ActiveProfile = activeProfile;
		}

		public event Action<NewDeviceProfile, bool> SelectedProfileChangedEvent;

		public event Action<NewDeviceProfile, bool> SelectedProfileResetEvent;

		public ICommand ResetProfileCommand
		{
			get;
			set;
		}

		public ObservableCollection<NewDeviceProfile> ProfileList
		{
			get
			{
				return profileList;
			}
			set
			{
				profileList = value;
				OnPropertyChanged("ProfileList");
			}
		}

		public NewDeviceProfile SelectedProfile
		{
			get
			{
				return selectedProfile;
			}
			set
			{
				// Compares references. ReloadProfiles creates new wrappers, so picking the same
				// profile after a reload still counts as a change and calls the service again.
				if (selectedProfile != value)
				{
					selectedProfile = value;
					OnPropertyChanged("SelectedProfile");
					// The shared ActiveProfile is updated before the service is told and before
					// subscribers run, so handlers already read the new profile.
					ApplicationSetting.GetApplicationSettingInstance().ActiveProfile = value.DeviceProfile;
					profileControllerClient.SetActiveProfile(ApplicationSetting.GetApplicationSettingInstance().CurrentDevice, value.DeviceProfile.ProfileId);
					// false marks a selection; the reset command raises its own event with true.
					SelectedProfileChangedEvent?.Invoke(value, false);
				}
			}
		}

		public void ReloadProfiles()
		{
			// Wraps the profiles afresh on every load, so SelectedProfile no longer refers to an
			// item of the new list.
			ProfileList = new ObservableCollection<NewDeviceProfile>(profileControllerClient.GetProfiles(ApplicationSetting.GetApplicationSettingInstance().CurrentDevice).Select((Profile t) => new NewDeviceProfile
			{
				DeviceProfile = t
			}));
		}

		private void ResetProfileCommandExecute(object obj)
		{
			// Acts on SelectedProfile, and SelectedProfileResetEvent subscribers receive that same
			// wrapper.
			profileControllerClient.ResetProfile(ApplicationSetting.GetApplicationSettingInstance().CurrentDevice, SelectedProfile.DeviceProfile.ProfileId);
			SelectedProfileResetEvent?.Invoke(SelectedProfile, true);
		}
	}

	/// <summary>
	/// The current device's on-board memory slots and the macros stored there.
	/// </summary>
	public class NewOBMViewModel : ObservableObjectModel
	{
		/// <summary>
		/// Supplied by the owner. It runs with the new list after every Load, but not after
		/// UpdateActiveProfileName.
		/// </summary>
		private readonly Action<List<NewOBMModel>> setColor;

		private readonly IOnBoardMemClient onBoardMemClient;

		private readonly IMacroClient macroClient;

		private List<NewOBMModel> obmList;

		private List<string> storedMacroList;

		public NewOBMViewModel(Action<List<NewOBMModel>> setColor, IOnBoardMemClient onBoardMemClient, IAccountsClient accountsClient, IUtility utility, IMacroClient macroClient, IMappingClient mappingClient)
		{
			this.setColor = setColor;
			this.onBoardMemClient = onBoardMemClient;
			this.macroClient = macroClient;
			// Both reads run at construction, so CurrentDevice must already be set.
			Load();
			UpdateStoredMacroList();
		}

		/// <summary>
		/// An event used as a query: calling it returns the last handler's result.
		/// UpdateActiveProfileName calls it without a null check, so a handler must be attached
		/// first.
		/// </summary>
		public event Func<List<NewDeviceProfile>> GetProfilesAction;

		public List<NewOBMModel> OBMList
		{
			get
			{
				return obmList;
			}
			set
			{
				obmList = value;
				OnPropertyChanged("OBMList");
			}
		}

		public List<string> StoredMacroList
		{
			get
			{
				return storedMacroList;
			}
			set
			{
				storedMacroList = value;
				OnPropertyChanged("StoredMacroList");
			}
		}

		public void Load()
		{
			// Wraps slot profiles in new NewDeviceProfile objects, separate from those in
			// ProfileViewModel.ProfileList.
			OBMList = onBoardMemClient.GetOnBoardMemSlots(ApplicationSetting.GetApplicationSettingInstance().CurrentDevice).Select((OnBoardMemSlot t) => new NewOBMModel
			{
				Index = t.Index,
				Profile = new NewDeviceProfile
				{
					DeviceProfile = t.Profile
				}
			}).ToList();
			setColor(OBMList);
		}

		/// <summary>
		/// Each slot takes its profile, with the name it has now, from the profiles that
		/// GetProfilesAction hands in.
		/// </summary>
		public void UpdateActiveProfileName()
		{
			List<NewDeviceProfile> profiles = GetProfilesAction();
			// Rebuilds the list rather than editing it, so the setter raises a change notice. A
			// slot whose profile is not in the list keeps its old wrapper. Example: slot 1 holds
			// profile P named Old and the list holds P named New, so slot 1 gets the list's
			// wrapper named New.
			OBMList = OBMList.Select((NewOBMModel t) => new NewOBMModel
			{
				Index = t.Index,
				Profile = profiles.FirstOrDefault((NewDeviceProfile p) => p.DeviceProfile.ProfileId == t.Profile.DeviceProfile.ProfileId) ?? t.Profile
			}).ToList();
		}

		public void UpdateStoredMacroList()
		{
			StoredMacroList = macroClient.GetMacros();
		}
	}
}
