using System.Collections.Generic;

namespace Ixtelin.Synapse3.CustomizeModel
{
	/// <summary>
	/// The keyboard layouts that have a button list; each name picks its ButtonAssignmentList file.
	/// </summary>
	public enum LayoutEnum
	{
		Default = 0,
		Compact = 12
	}

	public class GroupModel
	{
		public List<ButtonInfoModel> ButtonList
		{
			get;
			set;
		}
	}

	public class ButtonInfoModel
	{
		public string ButtonKey
		{
			get;
			set;
		}

		public string HID
		{
			get;
			set;
		}

		public string DefaultValue
		{
			get;
			set;
		}

		public string AssignmentKey
		{
			get;
			set;
		}

		public string AssignmentValue
		{
			get;
			set;
		}

		public bool IsHidden
		{
			get;
			set;
		}
	}
}
