/*
 * Checks that a setting persists to the settings file, that every layout has a readable button
 * list file, and that the layout number 7 falls back to the default layout.
 */
using Ixtelin.Synapse3.Common;
using Ixtelin.Synapse3.CustomizeControlsVM;
using Ixtelin.Synapse3.CustomizeModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Keyboard.Tests
{
	public class SettingsAndLayoutTests
	{
		[Fact]
		public void DismissedHypershiftHintStaysDismissedInTheSettingsFile()
		{
			// Clears the flag and writes the settings, then reads the file back as JSON to show
			// that the saved value is false.
			ApplicationSetting.GetApplicationSettingInstance().IsHypershiftFirstLoad = false;
			UtilityFunctions.UpdateSetting();
			Assert.False(JsonConvert.DeserializeObject<ApplicationSetting>(File.ReadAllText(ApplicationSetting.SettingsPath)).IsHypershiftFirstLoad);
		}

		[Fact]
		public void EachLayoutHasItsButtonListWhereThePageReadsIt()
		{
			// The assembly's folder as deployed: the runner may run a shadow copy of it elsewhere.
			string folder = Path.GetDirectoryName(Path.GetDirectoryName(new Uri(typeof(LayoutEnum).Assembly.CodeBase).LocalPath));
			foreach (string name in Enum.GetNames(typeof(LayoutEnum)))
			{
				// Each layout name maps to a file named ButtonAssignmentList_ plus that name. A
				// missing file makes ReadAllText throw, which fails the test.
				List<GroupModel> groups = JsonConvert.DeserializeObject<List<GroupModel>>(File.ReadAllText(Path.Combine(folder, $"ButtonAssignmentList_{name}.txt")));
				Assert.NotEmpty(groups);
				// A HID must be empty or parse as an integer. The message names the layout and the
				// button key that broke this rule.
				Assert.All(groups.SelectMany((GroupModel t) => t.ButtonList), (ButtonInfoModel t) => Assert.True(t.HID == "" || int.TryParse(t.HID, out _), name + " " + t.ButtonKey));
			}
		}

		[Fact]
		public void AnUnknownDeviceLayoutFallsBackToTheDefault()
		{
			// 12 maps to Compact, while 7, unknown per the test name, gets Default.
			Assert.Equal((int)LayoutEnum.Compact, TopViewLoader.GetCommonLayout(12));
			Assert.Equal((int)LayoutEnum.Default, TopViewLoader.GetCommonLayout(7));
		}
	}
}
