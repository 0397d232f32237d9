using System;
using System.Collections.Generic;

/// <summary>
/// Информация о диалоге
/// </summary>
[Serializable]
public class DialogInfo
{
	public string ID;

	/// <summary>
	/// Информация о персонаже
	/// </summary>
	[Serializable]
	public struct CharInfo
	{
		public string Name;
		public bool Left;
	}

	public List<CharInfo> Actors = new List<CharInfo>();

	/// <summary>
	/// Информация о фразе персонажа
	/// </summary>
	[Serializable]
	public struct CharPhrase
	{
		public string Name;
		public string Emoji;
		public string EmojiFX;

		/// <summary>
		/// Shows Text in the inspector as a three-line box.
		/// </summary>
		[UnityEngine.Multiline(3)]
		public string Text;

		public string QuestID;
		public string QuestID2;
	}

	public List<CharPhrase> Phrases = new List<CharPhrase>();
}
