// Stand-in for the parts of the app shell that the page reaches: the shell's tab menu control, its
// view model and the plugin it switches to. The shell itself is not rebuilt here.
using System.Windows.Controls;

namespace DynamicTabMenuControl
{
	public class TabMenu : Control
	{
	}
}

namespace Ixtelin.Synapse3.ViewModel
{
	public class TabMenuVM
	{
		public Ixtelin.Synapse3.Model.PluginModel CurentPlugin
		{
			get;
			set;
		}
	}
}

namespace Ixtelin.Synapse3.Model
{
	public class PluginModel
	{
		public string Name
		{
			get;
			set;
		}

		public string PluginCode
		{
			get;
			set;
		}

		public string Type
		{
			get;
			set;
		}
	}
}
