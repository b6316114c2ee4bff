/*
 * Checks that the game mode and brightness view models pass on device state while loaded and stop
 * once unloaded. Each test makes its own device, changes state through the clients, and compares
 * what the view model raised or shows before and after Unload.
 */
using Contract.Common;
using Ixtelin.Synapse3.Common;
using Ixtelin.Synapse3.CommonVMs.Brightness;
using Ixtelin.Synapse3.CustomizeControlsVM.GameMode;
using System.Collections.Generic;
using Xunit;

namespace Keyboard.Tests
{
	public class LightingAndGameModeTests
	{
		[Fact]
		public void GameModeRaisesTheProfilesDisabledKeysUntilUnload()
		{
			// Handle 201 is used by this test alone, so the profiles it adds stay apart from other
			// tests' profiles in the shared static state.
			Device device = TestDevices.Use(201, false);
			ProfileControllerClient service = new ProfileControllerClient();
			Profile first = service.GetActiveProfileByDeviceHandle(device.Handle);
			Profile game = service.AddProfile(device, "Game");
			GamingModeControllerClient client = new GamingModeControllerClient();
			client.SetGameMode(game.ProfileId, new GameModeSettings
			{
				State = 1,
				WindowsKey = true,
				AltF4 = true
			});
			GameModeVm gameModeVm = new GameModeVm(new GameModeAssembler(client, ApplicationSetting.GetApplicationSettingInstance().CurrentDevice, DeviceEventsClient.getInstance(), first));
			List<string> raised = new List<string>();
			// Each raise is stored as one string in parameter order, so the final assertion can
			// compare the whole sequence at once.
			gameModeVm.UpdateDisableKeys += (int state, bool windowsKey, bool appsKey, bool altTab, bool altF4, bool isGameRunning) => raised.Add($"{state} {windowsKey} {appsKey} {altTab} {altF4} {isGameRunning}");

			gameModeVm.OnLoad();
			gameModeVm.OnLoad();
			service.SetActiveProfile(device, game.ProfileId);
			gameModeVm.Unload();
			service.SetActiveProfile(device, first.ProfileId);
			// Both OnLoad calls report the first profile, which has no game mode settings, as all
			// off. The switch to the game profile reports state 1 with the Windows key and Alt+F4.
			// The switch back after Unload adds nothing.
			Assert.Equal(new[] { "0 False False False False False", "0 False False False False False", "1 True False False True False" }, raised);
		}

		[Fact]
		public void BrightnessFollowsTheDeviceUntilUnload()
		{
			Device device = TestDevices.Use(202, false);
			LedBrightnessClient client = new LedBrightnessClient();
			client.SetBrightness(device, 40);
			BrightnessVM brightnessVM = new BrightnessVM(new BrightnessHelper(client));
			Assert.Equal(40, brightnessVM.Brightness);
			client.SetBrightness(device, 70);
			Assert.Equal(70, brightnessVM.Brightness);
			brightnessVM.Unload();
			client.SetBrightness(device, 10);
			// The value set before Unload is kept.
			Assert.Equal(70, brightnessVM.Brightness);
		}
	}
}
