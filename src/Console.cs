using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Консоль разработчика, drawn with IMGUI over the whole screen: a grid six columns wide, filled row
/// by row with the labels and buttons added to cmd (an item that does not fit in the row starts
/// the next one), and the latest lines of the app log below.
/// </summary>
public class Console : MonoBehaviour
{
	protected const int Columns = 6;

	protected string Send = "Send";
	protected string Prev = "<";
	protected string Next = ">";
	protected string Prev2 = "<<";
	protected string Next2 = ">>";

	protected readonly CommandList cmd = new CommandList();
	protected readonly LogView log = new LogView();

	public class CommandList
	{
		internal class Command
		{
			public int Width;
			public Func<string> Name;
			public Action Action;
			public float FontScale = 1f;
			public TextAnchor Anchor = TextAnchor.MiddleCenter;
			public Func<bool> Condition;
			public string Text;
			public bool Visible;
		}

		internal readonly List<Command> Items = new List<Command>();
		Func<bool> condition;

		/// <summary>
		/// A button when there is an action, a label otherwise; with no name an empty cell.
		/// </summary>
		public void Add(int width, Func<string> name = null, Action action = null)
		{
			Items.Add(new Command { Width = width, Name = name, Action = action, Condition = condition });
		}

		public void Add(int width, Func<string> name, float fontScale, TextAnchor anchor)
		{
			Items.Add(new Command { Width = width, Name = name, FontScale = fontScale, Anchor = anchor, Condition = condition });
		}

		/// <summary>
		/// Items added after this show only while the condition holds; If(null) ends it.
		/// </summary>
		public void If(Func<bool> condition)
		{
			this.condition = condition;
		}

		/// <summary>
		/// Re-reads each item's condition and text (a failing one hides the item).
		/// </summary>
		public void Update()
		{
			foreach (var item in Items)
			{
				try
				{
					item.Visible = item.Condition == null || item.Condition();
					item.Text = item.Visible && item.Name != null ? item.Name() : string.Empty;
				}
				catch (Exception)
				{
					item.Visible = false;
				}
			}
		}
	}

	public class LogView
	{
		const int ShownCount = 5;

		public IEnumerable<DeveloperMenu.Log> Logs => DeveloperMenu.Logger.Instance.LogList;
		internal List<DeveloperMenu.Log> Latest = new List<DeveloperMenu.Log>();

		public void Update()
		{
			var list = DeveloperMenu.Logger.Instance.LogList;
			Latest = list.Skip(Math.Max(0, list.Count - ShownCount)).ToList();
		}
	}

	/// <summary>
	/// Лог собирается с самого старта.
	/// </summary>
	private void Awake()
	{
		_ = DeveloperMenu.Logger.Instance;
	}

	protected void Draw()
	{
		float unit = Screen.width / (float)Columns;
		float height = Screen.height / 16f;
		GUI.Box(new Rect(0, 0, Screen.width, Screen.height), string.Empty);
		GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
		GUILayout.BeginHorizontal();
		int used = 0;
		foreach (var item in cmd.Items.Where(x => x.Visible))
		{
			if (used + item.Width > Columns)
			{
				GUILayout.EndHorizontal();
				GUILayout.BeginHorizontal();
				used = 0;
			}
			used += item.Width;
			var style = new GUIStyle(item.Action == null ? GUI.skin.label : GUI.skin.button)
			{
				fontSize = (int)(height / 3f * item.FontScale),
				alignment = item.Anchor
			};
			var options = new[] { GUILayout.Width(unit * item.Width), GUILayout.Height(height) };
			if (item.Action == null)
				GUILayout.Label(item.Text, style, options);
			else if (GUILayout.Button(item.Text, style, options))
				item.Action();
		}
		GUILayout.EndHorizontal();
		foreach (var entry in log.Latest)
			GUILayout.Label(entry.Message, GUILayout.Width(Screen.width));
		GUILayout.EndArea();
	}
}
