// Stand-in for the device service's contracts: the service itself can't be had here, so these
// hold only the members that the project uses.
using System;
using System.Collections.Generic;

namespace Contract.Common
{
	public class Device
	{
		public int Product_ID
		{
			get;
			set;
		}

		public int Handle
		{
			get;
			set;
		}

		public int Layout
		{
			get;
			set;
		}

		public bool IsOBMSupported
		{
			get;
			set;
		}

		public bool IsChromaEnabled
		{
			get;
			set;
		}
	}

	public class Profile
	{
		public Guid ProfileId
		{
			get;
			set;
		}

		public string Name
		{
			get;
			set;
		}
	}

	public class OnBoardMemSlot
	{
		public int Index
		{
			get;
			set;
		}

		public Profile Profile
		{
			get;
			set;
		}
	}

	public class GameModeSettings
	{
		public int State
		{
			get;
			set;
		}

		public bool WindowsKey
		{
			get;
			set;
		}

		public bool AppsKey
		{
			get;
			set;
		}

		public bool AltTab
		{
			get;
			set;
		}

		public bool AltF4
		{
			get;
			set;
		}

		public bool IsGameRunning
		{
			get;
			set;
		}
	}
}

namespace Contract.MappingsLib
{
	public class Mappings
	{
		public Guid ProfileId
		{
			get;
			set;
		}

		public List<Mapping> MappingList
		{
			get;
			set;
		}
	}

	public class Mapping
	{
		public string HID
		{
			get;
			set;
		}

		public bool IsHyperShift
		{
			get;
			set;
		}

		public string Value
		{
			get;
			set;
		}
	}
}
