/*
 * Runs the keyboard customization screen. It builds and keeps the child view models for key
 * mapping, top view, onboard memory, profiles, brightness, lighting shutdown, combined effects and
 * game mode, and reloads them when device or profile events arrive. Initialize must run before
 * InitializeCommands, because it fetches the device events client that InitializeCommands
 * subscribes to and computes the layout that the loads read. The button group list is read from a
 * per-layout JSON file, adjusted for hidden and hypershift keys, then handed to the customize
 * control and the top view. The isLoading flag stays true from construction until the first real
 * tab change, and Unloaded detaches the handlers and unloads the children.
 */
using Contract.Common;
using Contract.MappingsLib;
using Newtonsoft.Json;
using Ixtelin.Synapse3.Common;
using Ixtelin.Synapse3.Common.Helper;
using Ixtelin.Synapse3.Common.Interfaces;
using Ixtelin.Synapse3.CommonVMs;
using Ixtelin.Synapse3.CommonVMs.Brightness;
using Ixtelin.Synapse3.CommonVMs.SwitchOffLighting;
using Ixtelin.Synapse3.CustomizeControlsVM;
using Ixtelin.Synapse3.CustomizeControlsVM.GameMode;
using Ixtelin.Synapse3.CustomizeModel;
using Ixtelin.Synapse3.DimLightingViewModel;
using Ixtelin.Synapse3.Model;
using Ixtelin.Synapse3.NewCombinedLightingEffectsViewModel;
using Ixtelin.Synapse3.NewProfileModel;
using Ixtelin.Synapse3.ProfileVM;
using Ixtelin.Synapse3.ViewModelCommon;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Unity;

namespace Ixtelin.Synapse3.KeyboardViewModel
{
	public class KeyboardViewModel : ObservableObjectModel
	{
		/// <summary>
		/// Starts at -1, which TabSelectionChanged ignores, so isLoading stays true until a real
		/// index arrives. Index 0 is the only tab that keeps the customize control loaded, and the
		/// unsaved assignment check on profile switch runs only there.
		/// </summary>
		private int selectedTabIndex = -1;

		/// <summary>
		/// Set true by both constructors and cleared by the first tab change. While it is true, the
		/// first-load hint can't be dismissed, CheckForCustomizeChanged reports false, and profile
		/// switches skip the assignment check.
		/// </summary>
		private bool isLoading = false;

		private LightingModel lightingDataContext;

		private CustomizeControlViewModel customizeControlDataContext;

		private TopViewModel topViewModelDataContext;

		private ProfileViewModel profileVM;

		private DimLightingVM dimLightingVM;

		private bool isHyperShift = false;

		private NewOBMViewModel obmDataContext;

		private bool isMacro = false;

		private ObservableCollection<GroupModel> groupList = new ObservableCollection<GroupModel>();

		private bool obmPanelVisible;

		private bool showLoadingAnimation;

		/// <summary>
		/// The grid passed as the toggle command's parameter. The panel width animation runs on it,
		/// so the panel animates only after a toggle has supplied one.
		/// </summary>
		private Grid obmGrid;

		private DeviceEventsClient deviceEventsClient;

		private BrightnessVM brightnessVM;

		private SwitchOffLightingVM switchOffLightingVM;

		/// <summary>
		/// Default memory icon brush. SetOBMColor resets to this resource before it applies any
		/// slot colour.
		/// </summary>
		private Brush memoryIconPath = Application.Current.TryFindResource("solidBatteryFill") as Brush;

		private NewCombinedLightingEffectsVM newCombinedLightingEffectsVM;

		private BrightnessHelper brightnessHelper;

		private LedBrightnessClient ledBrightnessClient;

		private LedPowerSettingsClient ledPowerSettingsClient;

		private SwitchOffLightingHelper switchOffLightingHelper;

		private IUnityContainer container;

		private SynchronizationContext synchronizationContext;

		private IUtility systemUtility;

		private IKeyMappingOBMMacroValidation iKeyMappingOBMMacroValidation;

		private KeyboardPropertiesVM keyboardProperties;

		private bool isHyperShiftFirstLoad;

		private LightingModel lightingModel;

		private GameModeVm gameModeVm;

		private GamingModeControllerClient gamingModeControllerClient;

		/// <summary>
		/// Common layout number set by Initialize, and -1 until then. LoadButtonGroupList casts it
		/// to LayoutEnum to pick the file, and UpdateHiddenButtons compares it with Compact.
		/// </summary>
		private int layout = -1;

		public KeyboardPropertiesVM KeyboardProperties
		{
			get
			{
				return keyboardProperties;
			}
			set
			{
				keyboardProperties = value;
				OnPropertyChanged("KeyboardProperties");
			}
		}

		public GameModeVm GameModeVm
		{
			get
			{
				return gameModeVm;
			}
			set
			{
				gameModeVm = value;
				OnPropertyChanged("GameModeVm");
			}
		}

		public LightingModel LightingModel
		{
			get
			{
				return lightingModel;
			}
			set
			{
				lightingModel = value;
				OnPropertyChanged("LightingModel");
			}
		}

		public int SelectedTabIndex
		{
			get
			{
				return selectedTabIndex;
			}
			set
			{
				// Setting the same index again raises nothing, so TabSelectionChanged runs only on
				// a real change.
				if (selectedTabIndex != value)
				{
					selectedTabIndex = value;
					OnPropertyChanged("SelectedTabIndex");
					TabSelectionChanged();
				}
			}
		}

		public LightingModel LightingDataContext
		{
			get
			{
				// Created lazily on first read, so bindings never see null here even before
				// anything assigns it.
				if (lightingDataContext == null)
				{
					lightingDataContext = new LightingModel();
				}
				return lightingDataContext;
			}
			set
			{
				lightingDataContext = value;
				OnPropertyChanged("LightingDataContext");
			}
		}

		public CustomizeControlViewModel CustomizeControlDataContext
		{
			get
			{
				return customizeControlDataContext;
			}
			set
			{
				customizeControlDataContext = value;
				OnPropertyChanged("CustomizeControlDataContext");
			}
		}

		public ProfileViewModel ProfileVM
		{
			get
			{
				return profileVM;
			}
			set
			{
				profileVM = value;
				OnPropertyChanged("ProfileVM");
			}
		}

		public DimLightingVM DimLightingVM
		{
			get
			{
				return dimLightingVM;
			}
			set
			{
				dimLightingVM = value;
				OnPropertyChanged("DimLightingVM");
			}
		}

		public NewCombinedLightingEffectsVM NewCombinedLightingEffectsVM
		{
			get
			{
				return newCombinedLightingEffectsVM;
			}
			set
			{
				newCombinedLightingEffectsVM = value;
				OnPropertyChanged("NewCombinedLightingEffectsVM");
			}
		}

		public TopViewModel TopViewModelDataContext
		{
			get
			{
				return topViewModelDataContext;
			}
			set
			{
				topViewModelDataContext = value;
				OnPropertyChanged("TopViewModelDataContext");
			}
		}

		public NewOBMViewModel OBMDataContext
		{
			get
			{
				return obmDataContext;
			}
			set
			{
				obmDataContext = value;
				OnPropertyChanged("OBMDataContext");
			}
		}

		public ObservableCollection<GroupModel> GroupList
		{
			get
			{
				return groupList;
			}
			set
			{
				groupList = value;
				OnPropertyChanged("GroupList");
			}
		}

		public bool IsHyperShift
		{
			get
			{
				return isHyperShift;
			}
			set
			{
				isHyperShift = value;
				OnPropertyChanged("IsHyperShift");
			}
		}

		public BrightnessVM BrightnessVM
		{
			get
			{
				return brightnessVM;
			}
			set
			{
				brightnessVM = value;
				OnPropertyChanged("BrightnessVM");
			}
		}

		public SwitchOffLightingVM SwitchOffLightingVM
		{
			get
			{
				return switchOffLightingVM;
			}
			set
			{
				switchOffLightingVM = value;
				OnPropertyChanged("SwitchOffLightingVM");
			}
		}

		public bool IsMacro
		{
			get
			{
				return isMacro;
			}
			set
			{
				isMacro = value;
				OnPropertyChanged("IsMacro");
			}
		}

		public bool OBMPanelVisible
		{
			get
			{
				return obmPanelVisible;
			}
			set
			{
				obmPanelVisible = value;
				OnPropertyChanged("OBMPanelVisible");
				// Every assignment restarts the width animation, including one equal to the
				// current value.
				OBMPanelVisibilityChanged();
			}
		}

		/// <summary>
		/// Both properties look up the current device's capabilities on each read and raise no
		/// change notice, so a new device shows only when a binding reads them again.
		/// </summary>
		public bool IsOBMSupported => DeviceHelper.GetDeviceInstance(ApplicationSetting.GetApplicationSettingInstance().CurrentDevice).IsOBMSupported;

		public bool IsCSSupported => DeviceHelper.GetDeviceInstance(ApplicationSetting.GetApplicationSettingInstance().CurrentDevice).IsChromaEnabled;

		public bool ShowLoadingAnimation
		{
			get
			{
				return showLoadingAnimation;
			}
			set
			{
				showLoadingAnimation = value;
				OnPropertyChanged("ShowLoadingAnimation");
			}
		}

		public Brush MemoryIconPath
		{
			get
			{
				return memoryIconPath;
			}
			set
			{
				memoryIconPath = value;
				OnPropertyChanged("MemoryIconPath");
			}
		}

		public bool IsHypershiftFirstLoad
		{
			get
			{
				return isHyperShiftFirstLoad;
			}
			set
			{
				isHyperShiftFirstLoad = value;
				OnPropertyChanged("IsHypershiftFirstLoad");
			}
		}

		public ICommand UnLoadedCommand
		{
			get;
			set;
		}

		public ICommand HyperShiftCheckedCommand
		{
			get;
			set;
		}

		public ICommand ConfigureMacrosCommand
		{
			get;
			set;
		}

		public ICommand ConfigureLightpacsCommand
		{
			get;
			set;
		}

		public ICommand HideHypershiftFirstLoadCommand
		{
			get;
			set;
		}

		public ICommand ToggleOBMPanelVisbilityCommand
		{
			get;
			set;
		}

		public ICommand CloseOBMPanelCommand
		{
			get;
			set;
		}

		public event Action ConfigureMacrosAction;

		public event Action ConfigureLightpacsAction;

		public KeyboardViewModel(IUnityContainer container, SynchronizationContext synchronizationContext, IUtility utility, IKeyMappingOBMMacroValidation iKeyMappingOBMMacroValidate)
		{
			// Steps run in order: Initialize provides the events client and layout,
			// InitializeCommands subscribes, and ProfileVM is built before the tab load because
			// the OBM callbacks wired there read it.
			ShowHideLoadingAnimation(true);
			this.container = container;
			this.synchronizationContext = synchronizationContext;
			iKeyMappingOBMMacroValidation = iKeyMappingOBMMacroValidate;
			systemUtility = utility;
			isLoading = true;
			Initialize();
			InitializeCommands();
			CheckFirstLoads();
			LoadProfileControls();
			LoadControlsForSelectedTab(reloadMapping: true);
		}

		/// <summary>
		/// The macro constructor passes no utility, validation or container, so the loads fall back
		/// to new default instances. It skips the first-load check, lighting and game mode, then
		/// raises the macro data loaded event.
		/// </summary>
		public KeyboardViewModel(bool forMacro)
		{
			ShowHideLoadingAnimation(true);
			IsMacro = forMacro;
			isLoading = true;
			Initialize();
			InitializeCommands();
			LoadProfileControls(isMacro: true);
			LoadCustomizeControl(reloadMapping: true);
			UtilityFunctions.RaiseMacroDataLoadedEvent();
		}

		private bool GetListOfConnected()
		{
			// Replaces the stored current device with the plugged device that has the same product
			// ID, so later reads see its live details. If none is plugged, the stored device is
			// left as is. The result is true either way.
			DeviceInfo selectedDevice = ApplicationSetting.GetApplicationSettingInstance().CurrentDevice;
			Device connectedDevice = ApplicationSetting.GetApplicationSettingInstance().PlugedDevices.FirstOrDefault((Device device) => DeviceUtilities.IsDeviceEqualWithProductID(device, selectedDevice));
			if (connectedDevice != null)
			{
				ApplicationSetting.GetApplicationSettingInstance().CurrentDevice = UtilityFunctions.ConvertToDeviceInfo(connectedDevice);
			}
			return true;
		}

		private void Initialize()
		{
			if (!GetListOfConnected())
			{
				return;
			}
			deviceEventsClient = DeviceEventsClient.getInstance();
			// Maps the device's own layout onto the shared layout number used for file names and
			// the compact check.
			layout = TopViewLoader.GetCommonLayout(ApplicationSetting.GetApplicationSettingInstance().CurrentDevice.Layout);
		}

		private void InitializeCommands()
		{
			UnLoadedCommand = new RelayCommand(Unloaded);
			HyperShiftCheckedCommand = new RelayCommand(HyperShiftModified);
			ConfigureMacrosCommand = new RelayCommand(ConfigureMacrosCommandExecute);
			ConfigureLightpacsCommand = new RelayCommand(ConfigureLightpacsCommandExecute);
			HideHypershiftFirstLoadCommand = new RelayCommand(HideHypershiftFirstLoadCommandExecute);
			ToggleOBMPanelVisbilityCommand = new RelayCommand(ToggleOBMPanelVisibilityCommandExecute);
			CloseOBMPanelCommand = new RelayCommand(CloseOBMPanelCommandExecute);
			// Every handler added from here on is removed again in Unloaded. The hardware conflict
			// callback asks CheckForCustomizeChanged whether unsaved assignments exist.
			UtilityFunctions.LanguageChange += LanguageChanged;
			deviceEventsClient.OnProfileChanged += DeviceEventsClient_OnProfileChanged;
			deviceEventsClient.OnEventRenameProfileChanged += DeviceEventsClient_OnEventRenameProfileChanged;
			deviceEventsClient.OnEventResetOnboardMemChanged += DeviceEventsClient_OnEventResetOnboardMemChanged;
			deviceEventsClient.OnEventAddProfileChanged += DeviceEventsClient_OnEventAddProfileChanged;
			deviceEventsClient.OnMappingsChanged += DeviceEventsClient_OnMappingsChanged;
			deviceEventsClient.OnEventSetMappingsChanged += DeviceEventsClient_OnEventSetMappingsChanged;
			ApplicationSetting.GetApplicationSettingInstance().PlugedDevices.CollectionChanged += PlugedDevices_CollectionChanged;
			UtilityFunctions.SetCurrentPluginCallBack(CallBackType.HardwareConflict, (object func) => CheckForCustomizeChanged());
		}

		private void DeviceEventsClient_OnEventRenameProfileChanged(Device device, Guid guid, bool success)
		{
			// The spinner is shown only when RequireSynapse is false. After the OBM profile name
			// is refreshed, the spinner is hidden either way.
			if (!customizeControlDataContext.RequireSynapse)
			{
				ShowHideLoadingAnimation(true);
			}
			obmDataContext.UpdateActiveProfileName();
			ShowHideLoadingAnimation(false);
		}

		private void CustomizeControlDataContext_SaveMappingStarted(object sender, EventArgs e)
		{
			ShowHideLoadingAnimation(true);
		}

		/// <summary>
		/// When hideLoading is false the spinner stays up, so a later step such as the set-mappings
		/// event can hide it.
		/// </summary>
		private void CustomizeControlDataContext_SaveMappingEnded(object sender, bool hideLoading)
		{
			if (hideLoading)
			{
				ShowHideLoadingAnimation(false);
			}
		}

		private void GameModeVm_UpdateDisableKeys(int state, bool windowsKey, bool appsKey, bool isAltTabKey, bool isAltF4Key, bool isGameRunning)
		{
			// Only state 1 turns gaming mode on; any other value turns it off. The key flags are
			// not used here.
			if (state == 1)
			{
				CustomizeControlDataContext.IsGamingMode = true;
			}
			else
			{
				CustomizeControlDataContext.IsGamingMode = false;
			}
		}

		private void DeviceEventsClient_OnEventSetMappingsChanged(Device device, int index, Guid guid, Mappings mappings, bool success)
		{
			// Refreshes the OBM macro list once mappings reach the device, then hides the spinner
			// whatever its current state.
			obmDataContext.UpdateStoredMacroList();
			ShowHideLoadingAnimation(false);
		}

		private void DeviceEventsClient_OnEventAddProfileChanged(Device device, int index, Guid guid, bool success)
		{
			// A fresh lighting model replaces the old one, so lighting bindings start from a new
			// instance after a profile is added.
			LightingModel = new LightingModel();
		}

		public void LanguageChanged()
		{
			// Reloads the controls in the current mode so localized labels are rebuilt, then
			// reapplies the hidden-button labels to the group list.
			if (IsMacro)
			{
				LoadCustomizeControl();
			}
			else
			{
				LoadControlsForSelectedTab();
			}
			UpdateHiddenButtons();
		}

		private void TabSelectionChanged()
		{
			if (SelectedTabIndex != -1)
			{
				// The hint is dismissed before isLoading is cleared. On the first tab change,
				// while loading is still true, the hint therefore stays up; it closes on a later
				// change.
				HideHypershiftFirstLoadCommandExecute(null);
				if (SelectedTabIndex != 0)
				{
					// Leaving tab 0 unloads the customize control, so key mapping state is
					// released while another tab shows.
					CustomizeControlDataContext.Unload();
				}
				isLoading = false;
			}
		}

		private void LoadControlsForSelectedTab(bool reloadMapping = false)
		{
			// The spinner is hidden before game mode loads. On a first load LoadLightingControls
			// has already created game mode and called OnLoad, so LoadGameMode calls OnLoad a
			// second time.
			ShowHideLoadingAnimation(true);
			LoadCustomizeControl(reloadMapping);
			LoadLightingControls();
			ShowHideLoadingAnimation(false);
			LoadGameMode();
		}

		private void ConfigureMacrosCommandExecute(object obj)
		{
			ConfigureMacrosAction?.Invoke();
		}

		private void ConfigureLightpacsCommandExecute(object obj)
		{
			ConfigureLightpacsAction?.Invoke();
		}

		/// <summary>
		/// Releases the child view models and detaches the event handlers attached at load time.
		/// </summary>
		private void Unloaded(object obj)
		{
			// Hypershift is turned off and the hint dismissal is tried before the children unload.
			// The dismissal does nothing while isLoading is still true.
			IsHyperShift = false;
			HideHypershiftFirstLoadCommandExecute(null);
			CustomizeControlDataContext?.Unload();
			NewCombinedLightingEffectsVM?.OnUnload();
			BrightnessVM?.Unload();
			gamingModeControllerClient?.Dispose();
			gameModeVm?.Unload();
			DimLightingVM?.Unload();
			OBMPanelVisible = false;
			// Removes the handlers that InitializeCommands added.
			UtilityFunctions.LanguageChange -= LanguageChanged;
			deviceEventsClient.OnProfileChanged -= DeviceEventsClient_OnProfileChanged;
			deviceEventsClient.OnEventResetOnboardMemChanged -= DeviceEventsClient_OnEventResetOnboardMemChanged;
			deviceEventsClient.OnEventRenameProfileChanged -= DeviceEventsClient_OnEventRenameProfileChanged;
			deviceEventsClient.OnEventSetMappingsChanged -= DeviceEventsClient_OnEventSetMappingsChanged;
			deviceEventsClient.OnMappingsChanged -= DeviceEventsClient_OnMappingsChanged;
			deviceEventsClient.OnEventAddProfileChanged -= DeviceEventsClient_OnEventAddProfileChanged;
			// Removes the handlers that LoadProfileControls added to the current ProfileVM.
			ProfileVM.SelectedProfileChangedEvent -= ProfileVM_SelectedProfileChangedEvent;
			ProfileVM.SelectedProfileResetEvent -= ProfileVM_SelectedProfileResetEvent;
			if (GameModeVm != null)
			{
				// Game mode handlers exist only once LoadGameMode has built GameModeVm, hence the
				// null check.
				GameModeVm.UpdateDisableKeys -= GameModeVm_UpdateDisableKeys;
			}
			ApplicationSetting.GetApplicationSettingInstance().PlugedDevices.CollectionChanged -= PlugedDevices_CollectionChanged;
			if (CustomizeControlDataContext != null)
			{
				// Removes the three handlers that LoadCustomizeControl re-adds on every load.
				CustomizeControlDataContext.HideHyperShiftFirstLoadEvent -= HideHypershiftFirstLoadCommandExecute;
				CustomizeControlDataContext.SaveMappingStarted -= CustomizeControlDataContext_SaveMappingStarted;
				CustomizeControlDataContext.SaveMappingEnded -= CustomizeControlDataContext_SaveMappingEnded;
			}
		}

		private void CheckFirstLoads()
		{
			CheckHyperShiftFirstLoad();
		}

		private void CheckHyperShiftFirstLoad()
		{
			IsHypershiftFirstLoad = ApplicationSetting.GetApplicationSettingInstance().IsHypershiftFirstLoad;
		}

		private void HideHypershiftFirstLoadCommandExecute(object obj)
		{
			// The hint closes only once and stores false in the application settings. Calls made
			// while loading, or after it has closed, change nothing.
			if (IsHypershiftFirstLoad && !isLoading)
			{
				IsHypershiftFirstLoad = false;
				ApplicationSetting.GetApplicationSettingInstance().IsHypershiftFirstLoad = false;
				UtilityFunctions.UpdateSetting();
			}
		}

		private void LoadCustomizeControl(bool reloadMapping = false)
		{
			// Falls back to new default instances when the constructor supplied none, as the macro
			// constructor does.
			IUtility systemUtility = this.systemUtility ?? new Utility();
			IKeyMappingOBMMacroValidation keyMappingOBMMacroValidation = iKeyMappingOBMMacroValidation ?? new KeyMappingOBMMacroValidation();
			IOnBoardMemClient iOnBoardMemClient = new OnBoardMemClient();
			IAccountsClient iAccountsClient = AccountsClient.Instance();
			IMacroClient iMacroClient = new MacroClient();
			IMappingClient iMappingClient = new MappingClient();
			IDefaultMappingClient iDefaultMappingClient = new DefaultMappingClient();
			IKeyboardKeysClient iKeyboardKeyClient = new KeyboardKeysClient();
			ILightingEffectsClient iLightingEffectClient = new LightingEffectsClient();
			IProfileControllerClient iProfileControllerClient = new ProfileControllerClient();
			IDPIStagesControllerClient iDPIStagesControllerClient = new DPIStagesControllerClient();
			IDPILimitsControllerClient iDPILimitsControllerClient = new DPILimitsControllerClient();
			IDeviceHelper iDeviceHelper = new DeviceInstanceHelper();
			IProductNameHelper iProductNameHelper = new ProductNameHelperInstance();
			IKeyAssignmentHelper iKeyAssignmentHelper = new KeyAssignmentHelper();
			new GamingModeControllerClient().Dispose();
			new FunctionSwitchClient();
			// The file is read on the first load or when a reload is asked for. Otherwise the
			// current list is reused along with its hidden-button edits.
			if (GroupList.Count == 0 || reloadMapping)
			{
				LoadButtonGroupList();
			}
			if (TopViewModelDataContext == null)
			{
				TopViewModelDataContext = new MultimediaTopViewModel(systemUtility, layout);
			}
			if (CustomizeControlDataContext == null)
			{
				// On the first load the customize control is built from the group list and
				// clients. Later loads push the current list and reload it with the present
				// hypershift state.
				CustomizeControlDataContext = new KeyboardCustomizeControlViewModel(GroupList, TopViewModelDataContext, systemUtility, iDefaultMappingClient, iMappingClient, iKeyboardKeyClient, iMacroClient, iLightingEffectClient, iProfileControllerClient, iDPIStagesControllerClient, iDPILimitsControllerClient, iDeviceHelper, iProductNameHelper, iKeyAssignmentHelper, null, IsMacro, keyMappingOBMMacroValidation);
			}
			else
			{
				CustomizeControlDataContext.UpdateGroupList(GroupList);
				CustomizeControlDataContext.OnLoad(IsHyperShift, reloadMapping);
			}
			if (OBMDataContext == null)
			{
				// SetOBMColor is the callback the OBM view model uses to recolour the memory icon
				// from its slot list.
				OBMDataContext = new NewOBMViewModel(SetOBMColor, iOnBoardMemClient, iAccountsClient, systemUtility, iMacroClient, iMappingClient);
			}
			else
			{
				OBMDataContext.Load();
			}
			// Each handler is removed before it is added so that repeated loads keep exactly one
			// subscription.
			OBMDataContext.GetProfilesAction -= OBMDataContext_GetProfilesAction;
			OBMDataContext.GetProfilesAction += OBMDataContext_GetProfilesAction;
			CustomizeControlDataContext.HideHyperShiftFirstLoadEvent -= HideHypershiftFirstLoadCommandExecute;
			CustomizeControlDataContext.HideHyperShiftFirstLoadEvent += HideHypershiftFirstLoadCommandExecute;
			CustomizeControlDataContext.SaveMappingStarted -= CustomizeControlDataContext_SaveMappingStarted;
			CustomizeControlDataContext.SaveMappingStarted += CustomizeControlDataContext_SaveMappingStarted;
			CustomizeControlDataContext.SaveMappingEnded -= CustomizeControlDataContext_SaveMappingEnded;
			CustomizeControlDataContext.SaveMappingEnded += CustomizeControlDataContext_SaveMappingEnded;
			if (KeyboardProperties == null)
			{
				// Built once and then kept across reloads.
				KeyboardProperties = new KeyboardPropertiesVM(new Ixtelin.Synapse3.CommonVMs.Common.ProcessProxy());
			}
		}

		private void LoadGameMode()
		{
			if (GameModeVm == null)
			{
				// Game mode is built once and reused. The events client is fetched again here
				// before it is passed to the assembler along with the current device and active
				// profile.
				deviceEventsClient = DeviceEventsClient.getInstance();
				gamingModeControllerClient = new GamingModeControllerClient();
				GameModeAssembler gameModeAssembler = new GameModeAssembler(gamingModeControllerClient, UtilityFunctions.ConvertToDeviceInfo(ApplicationSetting.GetApplicationSettingInstance().CurrentDevice), deviceEventsClient, ApplicationSetting.GetApplicationSettingInstance().ActiveProfile);
				GameModeVm = new GameModeVm(gameModeAssembler);
				GameModeVm.AppsKeyVisibility = true;
				GameModeVm.UpdateDisableKeys += GameModeVm_UpdateDisableKeys;
			}
			// OnLoad runs on every call, whether game mode was just built or reused.
			GameModeVm.OnLoad();
		}

		private void HyperShiftModified(object obj)
		{
			HideHypershiftFirstLoadCommandExecute(null);
			// obj must be a bool holding the toggle's new state. When
			// CheckForAssignmentChanges(false, true) returns true, the new state is kept and the
			// groups are reloaded for it. Otherwise IsHyperShift is set to the opposite of obj so
			// the bound toggle returns to its prior state; for example, switching on with a false
			// result leaves IsHyperShift false.
			bool newHyperShiftValue = (bool)obj;
			if (CustomizeControlDataContext.CheckForAssignmentChanges(false, true))
			{
				IsHyperShift = newHyperShiftValue;
				IsHyperShiftChanged();
			}
			else
			{
				IsHyperShift = !newHyperShiftValue;
			}
		}

		private void LoadButtonGroupList()
		{
			// layout is -1 until Initialize runs. The number is taken as a LayoutEnum member and
			// its name picks the button assignment file, which is resolved two folders up from the
			// executing assembly and deserialized as a JSON list of groups.
			LayoutEnum currentLayout = (LayoutEnum)layout;
			using (StreamReader reader = new StreamReader(Path.GetFullPath(Path.Combine(Assembly.GetExecutingAssembly().Location, "..\\..\\")).TrimEnd('\\') + $"/ButtonAssignmentList_{currentLayout}.txt"))
			{
				// For an assembly at C:\App\bin\Plugin.dll with layout equal to Compact, the file
				// read is C:\App/ButtonAssignmentList_Compact.txt. Replacing GroupList raises its
				// change notice before the hidden-button pass runs.
				List<GroupModel> items = JsonConvert.DeserializeObject<List<GroupModel>>(reader.ReadToEnd());
				GroupList = new ObservableCollection<GroupModel>(items);
			}
			UpdateHiddenButtons();
		}

		private void IsHyperShiftChanged()
		{
			// Reloading from the file comes first because, for keys with an HID, the hidden-button
			// pass only hides them in hypershift. Apart from the HID 6 key on non-compact layouts,
			// a fresh list is how those keys reappear when hypershift turns off.
			LoadButtonGroupList();
			UpdateCustomizeForHyperShift();
		}

		private void UpdateCustomizeForHyperShift()
		{
			// Does nothing before the customize control exists. Otherwise the new list goes to
			// both the customize control and the top view, and the hidden-button pass runs again.
			if (CustomizeControlDataContext != null)
			{
				CustomizeControlDataContext.UpdateGroupList(GroupList);
				CustomizeControlDataContext.OnLoad(IsHyperShift, false);
				TopViewModelDataContext.AssignButtons(GroupList);
				UpdateHiddenButtons();
			}
		}

		private void UpdateHiddenButtons()
		{
			// A shallow copy taken first. The loop edits the same group and button objects, so the
			// copy carries every edit.
			List<GroupModel> unHiddenList = GroupList.ToList();
			foreach (GroupModel group in GroupList)
			{
				// Buttons with no HID are always hidden. Those whose default is FN get the
				// hypershift label as key and value, and the rest get the localized keyboard
				// assignment type.
				group.ButtonList.ToList().FindAll((ButtonInfoModel t) => string.IsNullOrEmpty(t.HID)).ForEach(delegate(ButtonInfoModel t)
				{
					if (t.DefaultValue.Equals("FN", StringComparison.InvariantCultureIgnoreCase))
					{
						t.AssignmentKey = "IXTELIN HYPERSHIFT";
						t.AssignmentValue = "IXTELIN HYPERSHIFT";
					}
					else
					{
						t.AssignmentKey = UtilityFunctions.GetLocalizedValue("assignmentTypeKeyboard");
					}
					t.IsHidden = true;
				});
				if (IsHyperShift)
				{
					// In hypershift, buttons with HID 58 to 72 inclusive are also hidden; HID 60
					// is hidden, while 57 and 73 are left as they were.
					group.ButtonList.ToList().FindAll((ButtonInfoModel t) => !string.IsNullOrEmpty(t.HID) && Convert.ToInt32(t.HID) >= 58 && Convert.ToInt32(t.HID) <= 72).ForEach(delegate(ButtonInfoModel t)
					{
						t.IsHidden = true;
					});
					// END keys are hidden while hypershift is on.
					group.ButtonList.ToList().FindAll((ButtonInfoModel t) => t.DefaultValue.Equals("END", StringComparison.InvariantCultureIgnoreCase)).ForEach(delegate(ButtonInfoModel t)
					{
						if (IsHyperShift)
						{
							t.IsHidden = true;
						}
						else
						{
							t.IsHidden = false;
						}
					});
					// The HID 6 key is hidden and given the cycle-up profile value only on the
					// compact layout. On other layouts it is shown with the keyboard assignment
					// type.
					ButtonInfoModel button = group.ButtonList.FirstOrDefault((ButtonInfoModel t) => !string.IsNullOrEmpty(t.HID) && Convert.ToInt32(t.HID) == 6);
					if (button != null)
					{
						// The HID 6 button is hidden and relabelled only for the compact layout in
						// hypershift; otherwise it is shown again with the keyboard assignment
						// type.
						if (IsHyperShift && layout == (int)LayoutEnum.Compact)
						{
							button.IsHidden = true;
							button.AssignmentKey = UtilityFunctions.GetLocalizedValue("assignmentTypeKeyboard");
							button.AssignmentValue = UtilityFunctions.GetLocalizedValue("CYCLEUP_PROFILE");
						}
						else
						{
							button.AssignmentKey = UtilityFunctions.GetLocalizedValue("assignmentTypeKeyboard");
							button.IsHidden = false;
						}
					}
					// The menu key is hidden in hypershift whatever the layout.
					ButtonInfoModel buttonMenu = group.ButtonList.FirstOrDefault((ButtonInfoModel t) => !string.IsNullOrEmpty(t.ButtonKey) && t.ButtonKey == "Key_Menu");
					if (buttonMenu != null)
					{
						buttonMenu.IsHidden = true;
					}
				}
			}
			// Setting null first makes two change notices, so bindings rebuild even though the new
			// collection holds the same groups.
			GroupList = null;
			GroupList = new ObservableCollection<GroupModel>(unHiddenList);
		}

		public bool CheckForCustomizeChanged()
		{
			// Returns false while loading or before the customize control exists. Otherwise it
			// returns true when CheckForAssignmentChanges(false, true) returns false.
			if (isLoading || CustomizeControlDataContext == null)
			{
				return false;
			}
			return !CustomizeControlDataContext.CheckForAssignmentChanges(false, true);
		}

		private void DeviceEventsClient_OnProfileChanged(Device device, Guid guid)
		{
			// A profile ID missing from ProfileVM's list is ignored. A match becomes the selection
			// and gets a fresh lighting model.
			NewDeviceProfile newProfile = ProfileVM.ProfileList.FirstOrDefault((NewDeviceProfile t) => t.DeviceProfile.ProfileId == guid);
			if (newProfile == null)
			{
				return;
			}
			ProfileVM.SelectedProfile = newProfile;
			LightingModel = new LightingModel();
		}

		private void DeviceEventsClient_OnMappingsChanged(Mappings mappings)
		{
			// Runs the reload on the application dispatcher and blocks the caller until it ends,
			// then raises the selected-key update with null.
			Application.Current.Dispatcher.Invoke(delegate
			{
				LoadCustomizeControl(reloadMapping: true);
				UtilityFunctions.RaiseUpdateSelectedKeyEvent(null);
			});
		}

		private void DeviceEventsClient_OnEventResetOnboardMemChanged(Device device, bool success)
		{
			// Resets of any device other than the current product are ignored.
			if (device.Product_ID != ApplicationSetting.GetApplicationSettingInstance().CurrentDevice.Product_ID)
			{
				return;
			}
			ProfileVM.ReloadProfiles();
			// Reloads the profile list first, then asks for the device's active profile by handle
			// and selects the matching entry. With no match the selection stays as it was.
			Profile activeProfile = new ProfileControllerClient().GetActiveProfileByDeviceHandle(device.Handle);
			NewDeviceProfile newProfile = ProfileVM.ProfileList.FirstOrDefault((NewDeviceProfile t) => t.DeviceProfile.ProfileId == activeProfile.ProfileId);
			if (newProfile == null)
			{
				return;
			}
			ProfileVM.SelectedProfile = newProfile;
		}

		private void PlugedDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Uses the first new item for Add and the first old item for any other action. If that
			// device matches the current one by product ID, the view moves to the dashboard;
			// otherwise the customize control refreshes its assignments for the current hypershift
			// state and its interdevice assignment.
			Device device = e.Action == NotifyCollectionChangedAction.Add ? (Device)e.NewItems[0] : (Device)e.OldItems[0];
			DeviceInfo currentDevice = ApplicationSetting.GetApplicationSettingInstance().CurrentDevice;
			if (DeviceUtilities.IsDeviceEqualWithProductID(device, currentDevice))
			{
				NavigateToSynapseDashboard();
				return;
			}
			CustomizeControlDataContext.UpdateAssignments(IsHyperShift);
			CustomizeControlDataContext.UpdateInterdeviceAssignment();
		}

		private void NavigateToSynapseDashboard()
		{
			// The dashboard entry takes the topBarSynapse resource in invariant upper case as its
			// name, and its type is the first pluginListDictionary key mapped to 0.
			PluginModelEventArgs eventArgs = new PluginModelEventArgs
			{
				Name = Application.Current?.TryFindResource("topBarSynapse").ToString().ToUpper(CultureInfo.InvariantCulture),
				PluginCode = Constants.IXTELIN_SYNAPSE,
				Type = UtilityFunctions.pluginListDictionary.FirstOrDefault((KeyValuePair<string, int> p) => p.Value == 0).Key
			};
			OpenModule(eventArgs);
		}

		private void OpenModule(PluginModelEventArgs eventArgs)
		{
			// Acts only when a main window exists. It sets the tab menu's current plugin, and for
			// the dashboard plugin it also selects tab 0 of the plugin content.
			if (Application.Current != null && Application.Current.MainWindow != null)
			{
				Window navigationParent = Window.GetWindow(Application.Current.MainWindow);
				DynamicTabMenuControl.TabMenu tabMenu = (DynamicTabMenuControl.TabMenu)navigationParent?.FindName("MainTabMenu");
				Ixtelin.Synapse3.ViewModel.TabMenuVM tabMenuDataContext = (Ixtelin.Synapse3.ViewModel.TabMenuVM)tabMenu?.DataContext;
				tabMenuDataContext.CurentPlugin = new PluginModel
				{
					Name = eventArgs.Name,
					PluginCode = eventArgs.PluginCode,
					Type = eventArgs.Type
				};
				if (eventArgs.PluginCode == Constants.IXTELIN_SYNAPSE)
				{
					ContentControl pluginControl = (ContentControl)navigationParent.FindName("pluginContent");
					((CommonNavigationalPropertiesInterface)pluginControl.Content).SelectedTab = 0;
				}
			}
		}

		private void LoadLightingControls()
		{
			// Each lighting child is built once with its own client and helper. On later loads
			// only OnLoad is called again.
			if (BrightnessVM == null)
			{
				ledBrightnessClient = new LedBrightnessClient();
				brightnessHelper = new BrightnessHelper(ledBrightnessClient);
				BrightnessVM = new BrightnessVM(brightnessHelper);
			}
			else
			{
				BrightnessVM.OnLoad();
			}
			if (SwitchOffLightingVM == null)
			{
				ledPowerSettingsClient = new LedPowerSettingsClient();
				switchOffLightingHelper = new SwitchOffLightingHelper(ledPowerSettingsClient);
				SwitchOffLightingVM = new SwitchOffLightingVM(switchOffLightingHelper);
			}
			else
			{
				SwitchOffLightingVM.OnLoad();
			}
			if (NewCombinedLightingEffectsVM == null)
			{
				NewCombinedLightingEffectsVM = new NewCombinedLightingEffectsVM();
			}
			else
			{
				NewCombinedLightingEffectsVM.OnLoad();
			}
			// Game mode is loaded here as well, so it is ready before LoadControlsForSelectedTab
			// calls LoadGameMode.
			if (GameModeVm == null)
			{
				LoadGameMode();
			}
			else
			{
				GameModeVm.OnLoad();
			}
		}

		private void LoadProfileControls(bool isMacro = false)
		{
			IProfileControllerClient iProfileControllerClient = new ProfileControllerClient();
			IUtility systemUtility = this.systemUtility ?? new Utility();
			IAccountsClient iAccountsClient = AccountsClient.Instance();
			// A new ProfileViewModel is built on each call and gets the two handlers. Unloaded
			// removes them from whichever instance ProfileVM holds then.
			ProfileVM = new ProfileViewModel(iProfileControllerClient, iAccountsClient, systemUtility, new List<int>(), isMacro);
			ProfileVM.SelectedProfileChangedEvent += ProfileVM_SelectedProfileChangedEvent;
			ProfileVM.SelectedProfileResetEvent += ProfileVM_SelectedProfileResetEvent;
		}

		private void ProfileVM_SelectedProfileResetEvent(NewDeviceProfile selectedProfile, bool isProfileReset)
		{
			SetProfileOnResetOrDelete(selectedProfile, isProfileReset);
		}

		private void ProfileVM_SelectedProfileChangedEvent(NewDeviceProfile selectedProfile, bool isProfileDeleted)
		{
			SetProfileOnResetOrDelete(selectedProfile, isProfileDeleted);
		}

		private void SetProfileOnResetOrDelete(NewDeviceProfile selectedProfile, bool isActionSuccess)
		{
			// Acts only for a non-null profile whose DeviceProfile is null or has a non-empty
			// name.
			if (selectedProfile != null && (selectedProfile.DeviceProfile == null || !string.IsNullOrEmpty(selectedProfile.DeviceProfile.Name)))
			{
				// The assignment check runs only on tab 0, after loading has ended, and when the
				// event's flag is false.
				if (SelectedTabIndex == 0 && !isLoading && !isActionSuccess)
				{
					CustomizeControlDataContext.CheckForAssignmentChanges(true, false);
				}
				// Normal mode reloads every tab's controls. Macro mode reloads only the customize
				// control, with its own spinner, and raises the selected-key update.
				if (!IsMacro)
				{
					LoadControlsForSelectedTab(reloadMapping: true);
				}
				else
				{
					ShowHideLoadingAnimation(true);
					LoadCustomizeControl(reloadMapping: true);
					UtilityFunctions.RaiseUpdateSelectedKeyEvent(null);
					ShowHideLoadingAnimation(false);
				}
				// Each accepted reset, delete or change ends with a fresh lighting model.
				LightingModel = new LightingModel();
			}
		}

		private void ShowHideLoadingAnimation(bool show)
		{
			ShowLoadingAnimation = show;
		}

		private List<NewDeviceProfile> OBMDataContext_GetProfilesAction()
		{
			// Returns a copy, so the OBM view model can't alter ProfileVM's collection through it.
			return ProfileVM.ProfileList.ToList();
		}

		private List<NewDeviceProfile> GetProfiles()
		{
			return ProfileVM.ProfileList.ToList();
		}

		private void ToggleOBMPanelVisibilityCommandExecute(object obj)
		{
			// A parameter that isn't a Grid sets obmGrid to null, and visibility then flips with
			// no animation.
			obmGrid = obj as Grid;
			OBMPanelVisible = !OBMPanelVisible;
		}

		private void OBMPanelVisibilityChanged()
		{
			// Width animates over half a second with elastic ease-out and no oscillation: 0 to 270
			// when opening, 270 to 0 when closing. BeginAnimation replaces any width animation
			// still running.
			if (obmGrid != null)
			{
				DoubleAnimation animation;
				if (OBMPanelVisible)
				{
					animation = new DoubleAnimation();
					animation.BeginTime = TimeSpan.FromSeconds(0.0);
					animation.Duration = TimeSpan.FromSeconds(0.5);
					animation.From = 0.0;
					animation.To = 270.0;
					animation.EasingFunction = new ElasticEase
					{
						EasingMode = EasingMode.EaseOut,
						Oscillations = 0,
						Springiness = 3.0
					};
					obmGrid.BeginAnimation(FrameworkElement.WidthProperty, animation);
				}
				else
				{
					animation = new DoubleAnimation();
					animation.BeginTime = TimeSpan.FromSeconds(0.0);
					animation.Duration = TimeSpan.FromSeconds(0.5);
					animation.From = 270.0;
					animation.To = 0.0;
					animation.EasingFunction = new ElasticEase
					{
						EasingMode = EasingMode.EaseOut,
						Oscillations = 0,
						Springiness = 3.0
					};
					obmGrid.BeginAnimation(FrameworkElement.WidthProperty, animation);
				}
			}
		}

		private void CloseOBMPanelCommandExecute(object obj)
		{
			OBMPanelVisible = false;
		}

		private void SetOBMColor(List<NewOBMModel> obmList)
		{
			// Runs on the dispatcher. It resets to the default brush, then uses
			// onBoardMemSlotColors[Index - 1] for each slot that holds the selected profile and
			// has an index other than 0; index 2 takes entry 1. When several slots match, the last
			// one wins.
			Application.Current.Dispatcher.Invoke(delegate
			{
				MemoryIconPath = Application.Current.TryFindResource("solidBatteryFill") as Brush;
				foreach (NewOBMModel obm in obmList)
				{
					if (obm.Profile.DeviceProfile.ProfileId == ProfileVM.SelectedProfile.DeviceProfile.ProfileId && obm.Index != 0)
					{
						MemoryIconPath = new SolidColorBrush((Color)ColorConverter.ConvertFromString(UtilityFunctions.onBoardMemSlotColors[obm.Index - 1]));
					}
				}
			});
		}
	}
}
