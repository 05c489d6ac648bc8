using System.Collections.Generic;

// Contains interface definitions used mainly by selection UIs. 

namespace QuateVia.levelselector
{
	/// <summary>
	/// Chooses generic modules for levels; random may be left null.
	/// </summary>
	public interface IGenericModuleChooser
	{
		void ChooseGenericModules(List<levels.GameLevel> levels, System.Random random = null);
		void ChooseGenericModule(levels.GameLevel gameLevel, System.Random random = null);
	}

	/// <summary>
	/// Turns input on a selection screen on or off.
	/// </summary>
	public interface ILevelSelectorInput
	{
		bool EnableInputs { get; set; }
	}
}
