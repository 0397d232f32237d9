/*
 * Completes a quest. Begin spends its cheese cost, marks its decor as done, grants the rewards,
 * plays the end cutscene and starts every unstarted quest whose Prev is this quest. It returns the
 * save task's promise. SetQuest must be called first; a null quest yields a rejected promise.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class QuestCompleteTask : ITask {
	private UserQuest quest;

	public QuestCompleteTask() { }

	public Promise Begin()
	{
		if ( this.quest == null ) {
			Promise reject = new Promise();
			reject.Reject();
			return reject;
		}

		try {
			// Cost is subtracted directly from the cheese count.
			App.User.NumCheese -= this.quest.Cost;

			if ( !string.IsNullOrEmpty( this.quest.Decor ) ) {
				// The decor is updated only if the user already holds an entry for it.
				UserDecor unlockedDecor = App.User.GetDecorOrNull( this.quest.Decor );
				if ( unlockedDecor != null ) {
					unlockedDecor.ID = this.quest.Decor;
					unlockedDecor.State = (byte)DecorState.Done;
				}
			}

			this.quest.State = UserQuest.QuestState.Completed;

			App.UI.PausePanelUpdates();
			foreach ( var item in this.quest.Reward ) {
				App.User.GetItem( item.ID ).Amount += item.Amount;
			}

			App.OnQuestChange.Invoke( this.quest );
			App.UI.Get<GiftPopup>().SetItems( this.quest.Reward.ToList() ); // shown by the cutscene's Gift step
			App.CutsceneManager.Play( App.Data.Quests.Find( q => q.ID == this.quest.ID ).CutsceneEnd );

			// Follow-up quests are those linked to this one through Prev that have not started
			// yet.
			IEnumerable<UserQuest> nextQuests = App.User.Quests
					.Where( q => ( q.State == UserQuest.QuestState.Unstarted ) && ( q.Prev == this.quest.ID ) );

			App.Log( this, nextQuests.Count().ToString() );

			foreach ( var nextQuest in nextQuests ) {
				App.Log( this, nextQuest.ID );
				nextQuest.State = UserQuest.QuestState.Started;
				App.OnQuestChange.Invoke( nextQuest );
			}

			return App.Do( new SaveTask() );
		} catch ( Exception e ) {
			App.LogException( this, e );

			Promise reject = new Promise();
			reject.Reject( e );

			return reject;
		}
	}

	public QuestCompleteTask SetQuest( UserQuest quest ) {
		this.quest = quest;

		return this;
	}
}
