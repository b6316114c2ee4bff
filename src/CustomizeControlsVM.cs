/*
 * Keeps the keyboard's button assignments in step with the mappings stored for the active profile.
 * CustomizeControlViewModel loads a profile's Mappings from IMappingClient and writes each
 * assignable button's AssignmentValue from them, or from the button's DefaultValue. It then hands
 * the flattened buttons to a TopViewModel for display. A button whose AssignmentValue differs from
 * that stored value counts as changed, and CheckForAssignmentChanges either sends those changes to
 * the client or puts the stored values back. The isHyperShift flag from the last UpdateAssignments
 * call decides which layer both reading and saving use.
 */
using Contract.Common;
using Contract.MappingsLib;
using Ixtelin.Synapse3.Common;
using Ixtelin.Synapse3.Common.Helper;
using Ixtelin.Synapse3.Common.Interfaces;
using Ixtelin.Synapse3.CustomizeModel;
using Ixtelin.Synapse3.ViewModelCommon;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Ixtelin.Synapse3.CustomizeControlsVM
{
	public static class TopViewLoader
	{
		/// <summary>
		/// The LayoutEnum value that the device's layout names, else the default layout.
		/// </summary>
		public static int GetCommonLayout(int layout)
		{
			// Enum.IsDefined on an int checks the declared values: with Default = 0 and Compact =
			// 12, an input of 12 stays 12 while 5 gives 0.
			return Enum.IsDefined(typeof(LayoutEnum), layout) ? layout : (int)LayoutEnum.Default;
		}
	}

	public class TopViewModel : ObservableObjectModel
	{
		private List<ButtonInfoModel> buttonList;

		public List<ButtonInfoModel> ButtonList
		{
			get
			{
				return buttonList;
			}
			set
			{
				buttonList = value;
				OnPropertyChanged("ButtonList");
			}
		}

		/// <summary>
		/// Flattens every group's buttons in group order, hidden buttons and buttons without an HID
		/// included. It replaces the whole list so that the setter raises a change notice.
		/// </summary>
		public void AssignButtons(ObservableCollection<GroupModel> groupList)
		{
			ButtonList = groupList.SelectMany((GroupModel t) => t.ButtonList).ToList();
		}
	}

	public class MultimediaTopViewModel : TopViewModel
	{
		public MultimediaTopViewModel(IUtility utility, int layout)
		{
		}
	}

	/// <summary>
	/// Shows the active profile's mappings on the buttons of the current layer. A button whose
	/// assignment differs from what is stored is a pending change until it is saved or reverted.
	/// </summary>
	public class CustomizeControlViewModel : ObservableObjectModel
	{
		private readonly TopViewModel topViewModel;

		private readonly IMappingClient mappingClient;

		/// <summary>
		/// Replaced by UpdateGroupList; the next UpdateAssignments or change check then works on
		/// the new groups.
		/// </summary>
		private ObservableCollection<GroupModel> groupList;

		/// <summary>
		/// Holds the mappings last loaded or successfully saved, which are the baseline for
		/// spotting changes. The constructor loads them before any button is read.
		/// </summary>
		private Mappings mappings;

		/// <summary>
		/// The layer that the current assignments belong to; only UpdateAssignments sets it.
		/// </summary>
		private bool isHyperShift;

		private bool isGamingMode;

		/// <summary>
		/// The constructor loads the mappings at once, so ApplicationSetting.ActiveProfile must
		/// already be set.
		/// </summary>
		public CustomizeControlViewModel(ObservableCollection<GroupModel> groupList, TopViewModel topViewModel, IMappingClient mappingClient)
		{
			this.groupList = groupList;
			this.topViewModel = topViewModel;
			this.mappingClient = mappingClient;
			OnLoad(false, true);
		}

		public event Action<object> HideHyperShiftFirstLoadEvent;

		public event EventHandler SaveMappingStarted;

		public event EventHandler<bool> SaveMappingEnded;

		/// <summary>
		/// True when the plugged device matching the current device's product does not support
		/// on-board memory. It is read after each save and passed to SaveMappingEnded.
		/// </summary>
		public bool RequireSynapse => !DeviceHelper.GetDeviceInstance(ApplicationSetting.GetApplicationSettingInstance().CurrentDevice).IsOBMSupported;

		public bool IsGamingMode
		{
			get
			{
				return isGamingMode;
			}
			set
			{
				isGamingMode = value;
				OnPropertyChanged("IsGamingMode");
			}
		}

		/// <summary>
		/// With reloadMapping false the cached mappings are reused, for example to switch layers
		/// without a service call.
		/// </summary>
		public void OnLoad(bool isHyperShift, bool reloadMapping)
		{
			if (reloadMapping)
			{
				mappings = mappingClient.GetMappings(ApplicationSetting.GetApplicationSettingInstance().ActiveProfile.ProfileId);
			}
			UpdateAssignments(isHyperShift);
		}

		/// <summary>
		/// Overwrites every assignable button and so discards any pending edit. Call
		/// CheckForAssignmentChanges first if edits are to be kept.
		/// </summary>
		public void UpdateAssignments(bool isHyperShift)
		{
			this.isHyperShift = isHyperShift;
			foreach (ButtonInfoModel button in GetAssignableButtons())
			{
				button.AssignmentKey = UtilityFunctions.GetLocalizedValue("assignmentTypeKeyboard");
				button.AssignmentValue = GetStoredValue(button);
			}
			// Runs after the values are written, so the top view shows the new ones.
			topViewModel.AssignButtons(groupList);
		}

		public void UpdateGroupList(ObservableCollection<GroupModel> groupList)
		{
			this.groupList = groupList;
		}

		/// <summary>
		/// Keeps the current layer but fetches the mappings again.
		/// </summary>
		public void UpdateInterdeviceAssignment()
		{
			OnLoad(isHyperShift, true);
		}

		/// <summary>
		/// With no pending change the answer is true. Saving answers what the service answered,
		/// reverting shows the stored values again and answers true; doing neither answers false.
		/// </summary>
		public bool CheckForAssignmentChanges(bool revertChanges, bool saveChanges)
		{
			// Compares each button with the value stored now. For example, a button with HID "4"
			// that shows "B" counts as changed when its layer stores nothing and its DefaultValue
			// is "A".
			List<ButtonInfoModel> changedButtons = GetAssignableButtons().Where((ButtonInfoModel t) => t.AssignmentValue != GetStoredValue(t)).ToList();
			if (changedButtons.Count == 0)
			{
				return true;
			}
			if (saveChanges)
			{
				SaveMappingStarted?.Invoke(this, EventArgs.Empty);
				// Builds a full replacement list. Entries of the other layer and of unchanged keys
				// are kept, each changed key's old entry on this layer is dropped, and one new
				// entry is appended per changed button. Example: stored {4/layer0=X, 4/layer1=Y},
				// with button 4 changed to Z on layer 0, gives {4/layer1=Y, 4/layer0=Z}.
				Mappings changedMappings = new Mappings
				{
					ProfileId = mappings.ProfileId,
					MappingList = mappings.MappingList.Where((Mapping m) => m.IsHyperShift != isHyperShift || !changedButtons.Any((ButtonInfoModel t) => t.HID == m.HID)).Concat(changedButtons.Select((ButtonInfoModel t) => new Mapping
					{
						HID = t.HID,
						IsHyperShift = isHyperShift,
						Value = t.AssignmentValue
					})).ToList()
				};
				bool saved = mappingClient.SetMappings(ApplicationSetting.GetApplicationSettingInstance().CurrentDevice, changedMappings);
				if (saved)
				{
					// The baseline moves only when saving succeeds. On failure the buttons stay
					// changed, and a later check finds them again.
					mappings = changedMappings;
				}
				// Both events fire whether or not the save succeeded.
				SaveMappingEnded?.Invoke(this, RequireSynapse);
				HideHyperShiftFirstLoadEvent?.Invoke(null);
				return saved;
			}
			if (revertChanges)
			{
				// Recomputes each stored value from the baseline; only the buttons found changed
				// are touched.
				changedButtons.ForEach(delegate(ButtonInfoModel t)
				{
					t.AssignmentValue = GetStoredValue(t);
				});
				return true;
			}
			return false;
		}

		public void Unload()
		{
			// Reverts without saving, so edits still pending when the page unloads are dropped.
			CheckForAssignmentChanges(true, false);
		}

		private IEnumerable<ButtonInfoModel> GetAssignableButtons()
		{
			// Buttons with no HID, or marked hidden, are never loaded, compared or saved.
			return groupList.SelectMany((GroupModel t) => t.ButtonList).Where((ButtonInfoModel t) => !string.IsNullOrEmpty(t.HID) && !t.IsHidden);
		}

		private string GetStoredValue(ButtonInfoModel button)
		{
			// Matches both HID and the current layer, and the first entry wins if there are
			// duplicates. DefaultValue stands in when there is no entry, so a button that shows
			// its default with nothing stored is not a change.
			return mappings.MappingList.FirstOrDefault((Mapping m) => m.HID == button.HID && m.IsHyperShift == isHyperShift)?.Value ?? button.DefaultValue;
		}
	}

	public class KeyboardCustomizeControlViewModel : CustomizeControlViewModel
	{
		public KeyboardCustomizeControlViewModel(ObservableCollection<GroupModel> groupList, TopViewModel topViewModel, IUtility utility, IDefaultMappingClient defaultMappingClient, IMappingClient mappingClient, IKeyboardKeysClient keyboardKeysClient, IMacroClient macroClient, ILightingEffectsClient lightingEffectsClient, IProfileControllerClient profileControllerClient, IDPIStagesControllerClient dpiStagesControllerClient, IDPILimitsControllerClient dpiLimitsControllerClient, IDeviceHelper deviceHelper, IProductNameHelper productNameHelper, IKeyAssignmentHelper keyAssignmentHelper, IFunctionSwitchClient functionSwitchClient, bool isMacro, IKeyMappingOBMMacroValidation keyMappingOBMMacroValidation)
			: base(groupList, topViewModel, mappingClient)
		{
		}
	}
}
