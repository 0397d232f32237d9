// Scene "Editor": the level editor as the game's editor scene holds it (src/EditorScene): the
// EditorController with its wind layer, the editor canvas with its view, the cell palette, the
// playlist, and the prefabs and popups the editor instantiates. The controller loads "Main" itself.
// (The class is not named EditorScene: that is the editor's namespace.)
using System;
using System.Linq;
using System.Reflection;
using EditorScene;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class EditorSceneBuilder
{
	public static void Build()
	{
		var controller = new GameObject("EditorController").AddComponent<EditorController>();
		controller.gameObject.AddComponent<EditorWindLayer>();
		var canvas = new GameObject("EditorCanvas", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
		var main = Child(canvas.transform, "mainPanel").gameObject;
		var palette = Child(main.transform, "palette");
		var prefabs = new GameObject("EditorPrefabs").transform;
		prefabs.gameObject.SetActive(false);
		var weights = Child(prefabs, "EditorAddictionalPopup", typeof(EditorAddictionalPopup)).GetComponent<EditorAddictionalPopup>();
		var weightsPalette = Child(weights.transform, "cells");

		// The palette, and the weights and targets popup's own copy of it: one entry a piece and
		// counter (Floor -1 an empty cell, Chip -1 a random chip). A piece keeps the layers of its
		// cell, a layer keeps the piece and the other layers.
		var types = Enum.GetValues(typeof(BoardObjectType)).Cast<BoardObjectType>().ToArray();
		var layers = new[] { BoardObjectType.Cover, BoardObjectType.Ice, BoardObjectType.Sand, BoardObjectType.Cloud, BoardObjectType.Chain,
			BoardObjectType.Portal, BoardObjectType.Fence, BoardObjectType.Tile, BoardObjectType.Highlight };
		foreach (var type in types)
			for (int counter = type == BoardObjectType.Floor || type == BoardObjectType.Chip ? -1 : 0; counter <= (type == BoardObjectType.Chip ? 5 : 3); counter++)
			{
				var kept = type == BoardObjectType.Floor || type == BoardObjectType.Generator ? new BoardObjectType[0]
					: layers.Contains(type) ? types.Where(t => t != type && t != BoardObjectType.Floor && t != BoardObjectType.Generator).ToArray() : layers;
				foreach (var parent in new[] { palette, weightsPalette })
				{
					var entry = Child(parent, type + " " + counter, typeof(Image), typeof(Button), typeof(BoardEditorObject)).GetComponent<BoardEditorObject>();
					entry.GetComponent<Image>().sprite = Resources.Load<Sprite>("Editor/" + type + " " + counter);
					entry.data = new EditorController.CellData(type) { counter = counter, incompatibleTypes = kept.ToList() };
					entry.Init();
				}
			}

		var view = controller.view = new EditorController.View { mainPanel = main, canvas = canvas.GetComponent<Canvas>() };
		view.ScrollRect = Child(main.transform, "ScrollRect", typeof(ScrollRect)).GetComponent<ScrollRect>();
		view.ScrollRect.content = (RectTransform)Child(view.ScrollRect.transform, "Content");
		Wire(view, main.transform);
		view.backgroundLock.gameObject.SetActive(false);
		view.widthText.text = view.heigthText.text = "9";
		view.turnsText.text = "20";
		view.btnTime1x.isOn = true;

		Wire(Field(view.playlistPanel, "view"), view.playlistPanel.transform);
		var item = Child(prefabs, "PlaylistItem");
		Child(Child(item, "lvl", typeof(Image), typeof(Button)), "text", typeof(TextMeshProUGUI));
		Child(item, "-", typeof(Image), typeof(Button));
		Scenes.SetField(Field(view.playlistPanel, "data"), "itemPrefab", item.gameObject);
		Scenes.SetField(Field(view.playlistPanel, "data"), "scrollable", Child(view.playlistPanel.transform, "scrollable").gameObject);

		var board = Child(prefabs, "EditorBoard", typeof(GridLayoutGroup));
		board.GetComponent<GridLayoutGroup>().constraint = GridLayoutGroup.Constraint.FixedColumnCount;
		var area = Child(prefabs, "EditorArea", typeof(Image), typeof(Button), typeof(EditorArea));
		Scenes.SetField(area.GetComponent<EditorArea>(), "m_Button", area.gameObject);
		controller.data = new EditorController.Data { boardPrefab = board.gameObject, PrefabArea = area.gameObject, spriteCell = Resources.Load<Sprite>("Editor/Cell"),
			currentCellData = new EditorController.CellData(BoardObjectType.Chip) { incompatibleTypes = layers.ToList() } };
		controller.FillCellData();
		// The counter label a large piece (apples, pot bank) shows on its cell.
		Resources.Load<GameObject>("TextEditorCell").AddComponent<TextMeshProUGUI>();

		// The popups: weights and targets (one prefab for both), seeds, bot run and bot results.
		Wire(Field(weights, "view"), weights.transform);
		weights.data = new EditorAddictionalPopup.Data { cellsList = weightsPalette.GetComponentsInChildren<BoardEditorObject>(true).ToList(),
			itemPrefab = Child(prefabs, "AddictionalItem").gameObject };
		Child(weights.data.itemPrefab.transform, "btnRemove", typeof(Image), typeof(Button));
		Child(weights.data.itemPrefab.transform, "icon", typeof(Image));
		Child(weights.data.itemPrefab.transform, "Text_Weights", typeof(TextMeshProUGUI));
		Child(weights.data.itemPrefab.transform, "Text_Limits", typeof(TextMeshProUGUI));

		var seeds = Child(prefabs, "EditorSeedsPopup", typeof(EditorSeedsPopup)).GetComponent<EditorSeedsPopup>();
		Wire(Field(seeds, "view"), seeds.transform);
		seeds.view.amountInput.text = "10";
		seeds.view.weightInput.text = "1";
		seeds.data = new EditorSeedsPopup.Data { itemPrefab = Child(prefabs, "SeedItem").gameObject };
		Child(seeds.data.itemPrefab.transform, "btn_del", typeof(Image), typeof(Button));
		Child(seeds.data.itemPrefab.transform, "btn_play", typeof(Image), typeof(Button));
		Child(seeds.data.itemPrefab.transform, "txt_seed", typeof(TextMeshProUGUI));
		Child(seeds.data.itemPrefab.transform, "txt_input_weight", typeof(TMP_InputField));

		var bot = Child(prefabs, "EditorBotPopup", typeof(EditorBotPopup));
		var botView = Field(bot.GetComponent<EditorBotPopup>(), "view");
		Wire(botView, bot);
		((TMP_InputField)Field(botView, "runAmountInput")).text = "10";
		((TMP_InputField)Field(botView, "timeMultiplierInput")).text = "1";
		var botResults = Child(prefabs, "EditorBotResultsPopup", typeof(EditorBotResultsPopup));
		Wire(Field(botResults.GetComponent<EditorBotResultsPopup>(), "view"), botResults);
		controller.addictionalCellSettings = new EditorController.AddictionalCellSettings { wieghtsPrefab = weights.gameObject,
			targetsPrefab = weights.gameObject, seedsPrefab = seeds.gameObject, botPrefab = bot.gameObject, botResultsPrefab = botResults.gameObject };
	}

	static Transform Child(Transform parent, string name, params Type[] components)
	{
		var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
		go.transform.SetParent(parent, false);
		return go.transform;
	}

	/// <summary>Each unset component reference of a view (a plain serialized class) gets a child named after it.</summary>
	static void Wire(object view, Transform parent)
	{
		foreach (var f in view.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
		{
			if (!typeof(Component).IsAssignableFrom(f.FieldType) || f.GetValue(view) != null)
				continue;
			var transform = typeof(Transform).IsAssignableFrom(f.FieldType);
			var child = Child(parent, f.Name, transform ? new Type[0] : new[] { f.FieldType == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : f.FieldType });
			f.SetValue(view, transform ? child : child.GetComponent(f.FieldType));
		}
	}

	/// <summary>A serialized field's value by name (private ones too), a new one if it is still unset.</summary>
	static object Field(object target, string name)
	{
		var field = target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		var value = field.GetValue(target) ?? Activator.CreateInstance(field.FieldType, true);
		field.SetValue(target, value);
		return value;
	}
}
