/*
 * Holds the settings of one dialog-panel Timeline clip: up to three characters with side,
 * horizontal offset and emoji, the speaking character and text, quest and black-screen flags, and
 * timing fields. DialogPanelClip passes an instance as the template to ScriptPlayable.Create.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

[Serializable]
public class DialogPanelBehaviour : PlayableBehaviour {
	public Type TypeDialog;
	public Character[] Charracters;
	public DialogPanelChar.Name Charracter1;
	public DialogPanelChar.Name Charracter2;
	public DialogPanelChar.Name Charracter3;
	public bool IsLeftCharracter1;
	public bool IsLeftCharracter2;
	public bool IsLeftCharracter3;
	public float CharracterOffsetX1;
	public float CharracterOffsetX2;
	public float CharracterOffsetX3;
	public string EmojiCharracter1 = "neutral";
	public string EmojiCharracter2 = "neutral";
	public string EmojiCharracter3 = "neutral";
	public DialogPanelChar.Name CharracterToShow;
	public DialogPanelChar.Name DialogCharracter;
	public string DialogText;
	public string DialogEmoji;
	public bool ShowQuest;
	public string ShowQuestID;
	public bool QuestShowed;
	public bool QuestHiden;
	public bool IsBlackScreenText;
	public bool WasPaused;
	public bool IsPause;
	/// <summary>
	/// While true, DialogPanelTrack leaves the clip's length alone. When false, Dialog-type clips
	/// are resized in the editor to fit their translated text.
	/// </summary>
	public bool LockedChangeDuration = true;
	/// <summary>
	/// DialogPanelTrack overwrites these five timing fields from the TimelineClip each time it
	/// builds its mixer.
	/// </summary>
	public double EaseInDuration;
	public double EaseOutDuration;
	public double StartTime;
	public double EndTime;
	public double Duration;

	[Serializable]
	public class Character {
		public DialogPanelChar.Name Name;
		public string Emoji;
		public bool IsLeft;
		public float OffsetX;
	}

	public enum Type {
		Init,
		Show,
		Dialog
	}

	public override void OnPlayableCreate(Playable playable) {
		
	}
}
