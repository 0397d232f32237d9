using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Счётчик сыра (звёзд). Следит за количеством, пока обновления панелей не на паузе.
/// </summary>
public class ScorePanel : BasePanel
{
	[Serializable]
	public class View
	{
		public Image icon;
		public TextMeshProUGUI text;
	}

	public View view = new View();

	private void Awake()
	{
		// Parts the scene left empty are made as children, so the star has an icon to fly to.
		if (view.icon == null)
		{
			view.icon = new GameObject("icon").AddComponent<Image>();
			view.icon.transform.SetParent(transform, false);
		}
		if (view.text == null)
		{
			view.text = new GameObject("text").AddComponent<TextMeshProUGUI>();
			view.text.transform.SetParent(transform, false);
		}
	}

	private void Start()
	{
		// Like StartPanel, any cheese change is shown.
		App.User.GetItem("Cheese").OnChange += Sync;
		Sync();
	}

	/// <summary>
	/// Shows the stored count unless panel updates are paused.
	/// </summary>
	public void Sync()
	{
		if (!App.UI.IsPanelUpdatesPaused)
		{
			FakeTextUpdate(App.User.NumCheese);
		}
	}

	/// <summary>
	/// Shows a count that need not be the stored one, e.g. before a star has landed.
	/// </summary>
	public void FakeTextUpdate(int count)
	{
		view.text.text = count.ToString();
	}
}
