// What scene "Main" holds for the story beyond blank references: DialogPanel's dialog view and
// the characters a dialog brings on (one prefab a DialogPanelChar.Name, its emoji sprites by
// key), and the quest desk item's flying-cheese effect.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class StoryScene
{
	/// <summary>Fills the story's parts of the panels and popups under the UI root.</summary>
	public static void Build(GameObject ui)
	{
		var prefabs = new GameObject("StoryPrefabs");
		prefabs.SetActive(false);
		var dialog = ui.GetComponentInChildren<DialogPanel>(true);
		var view = dialog.view;
		view.imgDialogBody = Scenes.Child(dialog, "DialogBody", typeof(Image)).GetComponent<Image>();
		view.textBody = Writer(view.imgDialogBody, "Text");
		view.imgTitle = Scenes.Child(view.imgDialogBody, "Title", typeof(Image)).GetComponent<Image>();
		view.textTitle = Scenes.Child(view.imgTitle, "Name", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
		view.imgDialogСursor = Scenes.Child(view.imgDialogBody, "Cursor", typeof(Image)).GetComponent<Image>();
		view.textAtBlackScreen = Writer(dialog, "BlackScreenText");
		view.btnSkip = dialog.SkipButton;
		foreach (DialogPanelChar.Name name in Enum.GetValues(typeof(DialogPanelChar.Name)))
		{
			var actor = Scenes.Prefab(prefabs, name.ToString(), typeof(RectTransform), typeof(Image), typeof(DialogPanelChar)).GetComponent<DialogPanelChar>();
			actor.СharacterName = name;
			foreach (var emoji in new[] { "neutral", "happy", "sad", "angry", "surprised" })
				actor.EmojiList.Add(new DialogPanelChar.EmojiSprite { EmojiKey = emoji, Sprite = Resources.Load<Sprite>(name + "_" + emoji) });
			view.actors.Add(actor.gameObject);
		}

		var questItem = ui.GetComponentInChildren<DeskPopupSectionQuestsItem>(true);
		Scenes.SetField(questItem, "m_FlyCheeseFX", Scenes.Prefab(prefabs, "FlyCheeseFX", typeof(RectTransform), typeof(Image)));
	}

	/// <summary>A text that types itself out (TextWriter).</summary>
	static TextMeshProUGUI Writer(Component parent, string name)
	{
		return Scenes.Child(parent, name, typeof(TextMeshProUGUI), typeof(TextWriter)).GetComponent<TextMeshProUGUI>();
	}
}
