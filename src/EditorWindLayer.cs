/*
 * Shows and hides the wind-editing overlay for an editor board. ShowLayer places one pooled
 * EditorWind tile over each cell, seeded from board.wind. Hide writes copies of the active tiles'
 * data back into board.wind before deactivating them, so ShowLayer must come before Hide. Tiles
 * are reused through pool and destroyed only by Clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameDataEditor;
using UnityEngine;
using UnityEngine.UI;

public class EditorWindLayer : MonoBehaviour
{
    [SerializeField] private RectTransform secondLayer;
    [SerializeField] private Image background;
    [SerializeField] private Sprite arrowSprite;
    [SerializeField] private Sprite arrowBackground;

    [NonSerialized] public bool IsActive;

    private List<EditorWind> pool = new List<EditorWind>();
    private EditorScene.EditorController.EditorBoard board;

    public void Toggle(EditorScene.EditorController.EditorBoard board)
    {
        if (IsActive == false)
            ShowLayer(board);
        else
        {
            Hide();
        }
    }

    public void ShowLayer(EditorScene.EditorController.EditorBoard board)
    {
        IsActive = true;
        background.enabled = true;
        this.board = board;
        foreach (EditorScene.EditorCell editorCell in board.cells)
        {
            AddImage(editorCell);
        }

        // Moving secondLayer to the end of its parent's children draws it above its siblings.
        secondLayer.SetSiblingIndex(secondLayer.parent.childCount);
    }

    public void Hide()
    {
        IsActive = false;
        background.enabled = false;
        board.wind.Clear();
        // The old list is emptied first, which also empties it for anyone else holding it. It is
        // then replaced by one clone per active tile.
        board.wind = pool.Where(x=>x.gameObject.activeInHierarchy).Select(x=>(EditorWind.Data)x.DataItem.Clone()).ToList();
        foreach (EditorWind editorWind in pool)
        {
            editorWind.gameObject.SetActive(false);
        }
    }

    private void AddImage(EditorScene.EditorCell cell)
    {
        // True when every stored entry is None, including when the list is empty. In that case
        // cells with no entry default to Bottom, otherwise to None; an empty wind list therefore
        // gives every cell Bottom.
        bool isNone = board.wind.Where(x => x.Direction == Cell.Direction.None).Count() == board.wind.Count;
        
        EditorWind editorWind = GetFromPool();
        editorWind.RectTransform.sizeDelta = cell.GetComponent<RectTransform>().sizeDelta;
        editorWind.name = "WindDirrection";
        editorWind.ArrowSprite = arrowSprite;
        editorWind.BackgroundSprite = arrowBackground;
        editorWind.transform.position = cell.transform.position;
        editorWind.DataItem.Cell = cell;

        var selectedItem = board.wind.Find(x => x.Cell == cell);
        editorWind.DataItem.Direction = selectedItem == null ? (isNone ? Cell.Direction.Bottom : Cell.Direction.None) : selectedItem.Direction;
        editorWind.UpdateView();
    }

    EditorWind GetFromPool()
    {
        // A tile counts as free when it is inactive in the hierarchy; new tiles are parented under
        // secondLayer.
        var editorWind = pool.Find(x => x.gameObject.activeInHierarchy == false);
        if (editorWind == null)
        {
            var gameObject = new GameObject();
            gameObject.transform.SetParent(secondLayer, false);
            editorWind = gameObject.AddComponent<EditorWind>();

            pool.Add(editorWind);
        }

        editorWind.gameObject.SetActive(true);
        return editorWind;
    }

    public void Clear()
    {
        foreach (EditorWind editorWind in pool)
        {
            Destroy(editorWind.gameObject);
        }

        pool.Clear();
    }
}
