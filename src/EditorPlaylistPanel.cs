/*
 * Keeps an editor playlist of level JSON files as a linked list of UI rows, one per chosen file,
 * in the order they were picked. Rows are added through a file dialog. A level is selected by
 * clicking its row or by pressing the up and down buttons. Every selection goes through TryLoad,
 * which records the current node, highlights only that row and raises onLevelLoad with its path.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SFB;

public class EditorPlaylistPanel : MonoBehaviour
{
	/// <summary>
	/// Holds the rows in display order; the up and down buttons walk the Previous and Next links of
	/// these nodes.
	/// </summary>
	LinkedList<Item>	items = new LinkedList<Item>();
	/// <summary>
	/// Null until a level is first loaded, and reset to null when the list is replaced; while it is
	/// null, up and down do nothing.
	/// </summary>
	LinkedListNode<Item>    currentLevel;

	[SerializeField] Data          data;
    [SerializeField] View          view;

    string lastPath {
		get { return PlayerPrefs.GetString("LastPath", string.Empty); }
		set { PlayerPrefs.SetString("LastPath", value); }
	}

	/// <summary>
	/// Starts with an empty handler so Invoke needs no null check.
	/// </summary>
	public event Action<string> onLevelLoad = a => {};

    void Awake()
    {
		view.btnUp.onClick.AddListener(TryLoadPrevious);
        view.btnDown.onClick.AddListener(TryLoadNext);
        view.btnAdd.onClick.AddListener(() => LoadLevels(false));
    }

	/// <summary>
	/// With replace true, the old rows are destroyed and the first chosen file is loaded. With
	/// false, the new rows are appended and the selection is left as it was.
	/// </summary>
	public void LoadLevels(bool replace)
	{
		if (replace) {
			foreach (var i in items)
				i.Destroy();
			items.Clear();
			currentLevel = null;
		}

		string[] paths = StandaloneFileBrowser.OpenFilePanel("Choose level files to load", lastPath, "json", true);
		App.Log(this, "selected paths:\n" + string.Join("\n", paths));
		foreach (string path in paths) {
			
            GameObject itemObj = Instantiate(data.itemPrefab, data.scrollable.transform);
			var item = new Item(itemObj, path);
			var itemNode = items.AddLast(item);

            // Captures the node rather than an index, so a row still loads itself after rows above
            // it are removed.
            item.OnLevelLoad += () => TryLoad(itemNode);
            item.OnRemove += () => { items.Remove(item); item.Destroy(); };
		}

		// If the dialog returned no files, items.First is null and TryLoad only logs.
		if (replace)
			TryLoad(items.First);
	}

    void TryLoad(LinkedListNode<Item> node)
	{
        App.Log(this, "try load {0}", node);
        if (node == null) {
			App.Log(this, "can't load null");
			return;
		}

		currentLevel = node;
		// Walks the whole list so that only the current row is highlighted.
		for (var i = items.First; i != null; i = i.Next)
			i.Value.Selected = i == currentLevel;
		onLevelLoad.Invoke(node.Value.Path);
    }

	public void TryLoadPrevious()
	{
		// At either end of the list, Previous or Next is null, so TryLoad logs and the selection
		// is kept.
		if(currentLevel != null)
			TryLoad(currentLevel.Previous);
	}

	public void TryLoadNext()
	{
		if (currentLevel != null)
			TryLoad(currentLevel.Next);
	}

    [Serializable]
	class View
	{
		public Button btnUp;
		public Button btnDown;
        public Button btnAdd;
    }

	[Serializable]
	class Data
	{
		public GameObject itemPrefab;
		public GameObject scrollable;
    }

	[Serializable]
	class Item
	{
		public readonly string	Path;
		readonly GameObject		go;
		bool					selected;

		public Item(GameObject go, string path)
		{
			this.go = go;
			this.Path = path;

			// The prefab must have children named lvl, lvl/text and -; Transform.Find returns null
			// otherwise, and the GetComponent call then throws.
			TextMeshProUGUI txtLvl = go.transform.Find("lvl/text").GetComponent<TextMeshProUGUI>();
			Button btnLvl = go.transform.Find("lvl").GetComponent<Button>();
			Button btnClose = go.transform.Find("-").GetComponent<Button>();

			txtLvl.text = System.IO.Path.GetFileName(path);
			btnLvl.onClick.AddListener(() => OnLevelLoad());
			btnClose.onClick.AddListener(() => OnRemove());
		}	

		public bool Selected {
			get { return selected; }
			set { selected = value; go.transform.Find("lvl").GetComponent<Image>().color = value ? Color.red : Color.white; }
		}

		public void Destroy()
		{
			UnityEngine.Object.Destroy(go);
		}

		public event Action OnLevelLoad = () => {};
		public event Action	OnRemove = () => {};
	}
}
