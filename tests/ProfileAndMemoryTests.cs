/*
 * Checks the profile view model and the on-board memory view model against the profile, mapping
 * and memory clients. The helper builds a profile view model over a fresh controller client. Each
 * test then drives a selection, reset, rename or device change and checks the events and lists
 * that follow.
 */
using Contract.Common;
using Contract.MappingsLib;
using Ixtelin.Synapse3.Common;
using Ixtelin.Synapse3.Common.Helper;
using Ixtelin.Synapse3.NewProfileModel;
using Ixtelin.Synapse3.ProfileVM;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Keyboard.Tests
{
	public class ProfileAndMemoryTests
	{
		private static ProfileViewModel NewProfileViewModel()
		{
			return new ProfileViewModel(new ProfileControllerClient(), AccountsClient.Instance(), new Utility(), new List<int>(), false);
		}

		[Fact]
		public void SelectingAProfileActivatesItAndResettingItDropsItsMappings()
		{
			Device device = TestDevices.Use(101, false);
			ProfileControllerClient service = new ProfileControllerClient();
			Profile game = service.AddProfile(device, "Game");
			ProfileViewModel profiles = NewProfileViewModel();
			List<string> raised = new List<string>();
			profiles.SelectedProfileChangedEvent += (NewDeviceProfile profile, bool flag) => raised.Add("changed " + profile.DeviceProfile.Name + " " + flag);
			profiles.SelectedProfileResetEvent += (NewDeviceProfile profile, bool flag) => raised.Add("reset " + profile.DeviceProfile.Name + " " + flag);

			// Assigning a list entry, with no call to the service, must make the profile active
			// both in the service and in ApplicationSetting.
			profiles.SelectedProfile = profiles.ProfileList.Single((NewDeviceProfile t) => t.DeviceProfile.ProfileId == game.ProfileId);
			Assert.Equal(game.ProfileId, service.GetActiveProfileByDeviceHandle(device.Handle).ProfileId);
			Assert.Equal(game.ProfileId, ApplicationSetting.GetApplicationSettingInstance().ActiveProfile.ProfileId);

			MappingClient mappingClient = new MappingClient();
			Assert.True(mappingClient.SetMappings(device, new Mappings
			{
				ProfileId = game.ProfileId,
				MappingList = new List<Mapping>
				{
					new Mapping
					{
						// One mapping on HID 4 gives the reset something to remove.
						HID = "4",
						Value = "B"
					}
				}
			}));
			profiles.ResetProfileCommand.Execute(null);
			Assert.Empty(mappingClient.GetMappings(game.ProfileId).MappingList);
			// Selection raises the changed event with false, and the reset raises the reset event
			// with true, each once and in that order.
			Assert.Equal(new[] { "changed Game False", "reset Game True" }, raised);
		}

		[Fact]
		public void OnBoardMemoryHandsOnTheSlotOfTheActiveProfileWithItsCurrentName()
		{
			// This device reports on-board memory support, so the memory list gets a slot.
			Device device = TestDevices.Use(102, true);
			ProfileViewModel profiles = NewProfileViewModel();
			List<NewOBMModel> colored = null;
			NewOBMViewModel obm = new NewOBMViewModel((List<NewOBMModel> slots) => colored = slots, new OnBoardMemClient(), AccountsClient.Instance(), new Utility(), new MacroClient(), new MappingClient());
			obm.GetProfilesAction += () => profiles.ProfileList.ToList();
			// Right after construction the callback has received one slot, index 1, holding the
			// selected profile.
			NewOBMModel slot = Assert.Single(colored);
			Assert.Equal(1, slot.Index);
			Assert.Equal(profiles.SelectedProfile.DeviceProfile.ProfileId, slot.Profile.DeviceProfile.ProfileId);

			new ProfileControllerClient().RenameProfile(device, slot.Profile.DeviceProfile.ProfileId, "Renamed");
			List<string> changed = new List<string>();
			obm.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
			// After the rename through the service, refreshing the name raises PropertyChanged
			// only for OBMList, and the slot then carries the new name.
			obm.UpdateActiveProfileName();
			Assert.Equal(new[] { "OBMList" }, changed);
			Assert.Equal("Renamed", obm.OBMList.Single().Profile.DeviceProfile.Name);

			// Device 103 has no on-board memory support, so reloading passes an empty slot list to
			// the callback.
			TestDevices.Use(103, false);
			obm.Load();
			Assert.Empty(colored);
		}
	}
}
