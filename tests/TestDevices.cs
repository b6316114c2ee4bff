using Contract.Common;
using Ixtelin.Synapse3.Common;
using Xunit;

// The tests share the stand-ins' static state and ApplicationSetting, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Keyboard.Tests
{
	internal static class TestDevices
	{
		/// <summary>
		/// Makes a device with its own handle the current one.
		/// </summary>
		internal static Device Use(int handle, bool isOBMSupported)
		{
			Device device = new Device
			{
				Product_ID = handle,
				Handle = handle,
				IsOBMSupported = isOBMSupported
			};
			ApplicationSetting.GetApplicationSettingInstance().CurrentDevice = UtilityFunctions.ConvertToDeviceInfo(device);
			return device;
		}
	}
}
