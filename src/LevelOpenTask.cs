/*
 * Opens a level. Begin charges the selected boosters, marks the level as opened, takes one life
 * unless lives are unlimited, raises OnLevelBegin and returns the save task's promise. SetOptions
 * must be called before Begin, because Begin reads the options.
 */
using UnityEngine;

public class LevelOpenTask : ITask {
	private OpenLevelOptions options;

	public LevelOpenTask() { }

	public LevelOpenTask SetOptions( OpenLevelOptions options ) {
		this.options = options;

		return this;
	}

	public Promise Begin()
	{
		this.ProcessBoosterDecrement(OpenLevelOptions.Booster.Booster_1, "Booster_1", App.Data.Setting.Booster1AfterLevel);
		this.ProcessBoosterDecrement(OpenLevelOptions.Booster.Booster_2, "Booster_2", App.Data.Setting.Booster2AfterLevel);
		this.ProcessBoosterDecrement(OpenLevelOptions.Booster.Booster_3, "Booster_3", App.Data.Setting.Booster3AfterLevel);

		App.User.LevelOpened = true;
		if ( App.User.NumLifesUnlim == 0 )
			--App.User.NumLifes;

		App.OnLevelBegin.Invoke();

		return App.Do( new SaveTask() );
	}

	/// <summary>
	/// A booster is charged only if its flag bit is set and the current progress is not its free
	/// level. For example, with Booster1AfterLevel 3 and progress 3, nothing is deducted.
	/// </summary>
	private void ProcessBoosterDecrement( OpenLevelOptions.Booster booster, string name, int freeOnLevel ) {
		bool use = (this.options.Boosters & booster) != 0;
		bool freeLevel = freeOnLevel == App.User.Progress;

		if ( use && !freeLevel )
			App.User.GetItem( name ).Amount -= 1;
	}
}
