/*
 * Draws a four-part border around a board object, choosing each corner's sprite from which
 * adjacent cells hold a live object of the same type with a visible frame. Enabling hooks the
 * owner's cell-change event, and each cell change rewires change handlers onto the eight
 * surrounding cells. Any change only sets Dirty, so LateUpdate rebuilds the corners at most once
 * per frame. When the TopLeft list is empty, every corner reuses the TopRight sprites mirrored by
 * negative scale.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(BoardObject))]
public class BoardFrame : MonoBehaviour
{
    public enum Layer
    {
        Board,
        BoardFX,
    }

    /// <summary>
    /// For one corner, C1 is the vertical neighbour (above or below), C2 the diagonal one and C3
    /// the horizontal one, in the order RefreshFrame passes them.
    /// </summary>
    [Flags]
    enum Neighbours : byte
    {
        None = 0,
        C1 = 1,
        C2 = 2,
        C3 = 4,
        C13 = C1 | C3,
        C12 = C1 | C2,
        C23 = C2 | C3,
        C123 = C1 | C2 | C3,
    }

    [SerializeField]
    private GameObject container;
    [SerializeField]
    private List<Sprite> TopRight;
    [SerializeField]
    private List<Sprite> TopLeft;
    [SerializeField]
    private List<Sprite> BottomLeft;
    [SerializeField]
    private List<Sprite> BottomRight;

    private SpriteRenderer[] sprites;
    private Cell[] neighbors;
    private Dictionary<SpriteRenderer, Vector2> scales;

    public bool Dirty { get; set; }

    public void Awake()
    {
        if (this.container == null)
        {
            this.container = new GameObject("Frame");
            this.container.transform.SetParent(this.transform, false);
        }

        this.neighbors = new Cell[8];
        this.sprites = new SpriteRenderer[4];
        this.scales = new Dictionary<SpriteRenderer, Vector2>();

        // Free mode: only TopRight art is supplied, and AddPart mirrors copies, giving TopLeft
        // scale (-1, 1), BottomLeft (-1, -1) and BottomRight (1, -1).
        var freeMode = this.TopLeft.Count == 0;
        if (freeMode)
        {
            this.TopLeft = this.BottomLeft = this.BottomRight = this.TopRight;
        }

        // Slots are 0 top-left, 1 top-right, 2 bottom-left and 3 bottom-right, and RefreshFrame
        // relies on this order.
        this.AddPart(1, 1, 1, freeMode, "TopRight");
        this.AddPart(0, -1, 1, freeMode, "TopLeft");
        this.AddPart(2, -1, -1, freeMode, "BottomLeft");
        this.AddPart(3, 1, -1, freeMode, "BottomRight");
    }

    private void AddPart(int index, int x, int y, bool scale, string name)
    {
        this.sprites[index] = new GameObject().AddComponent<SpriteRenderer>();
        this.sprites[index].name = name;
        this.sprites[index].transform.SetParent(this.container.transform, false);
        if (scale)
        {
            this.sprites[index].transform.localScale = new Vector3(x, y, 1);
            this.scales[this.sprites[index]] = new Vector3(x, y, 1);
        }
    }

    public void OnEnable()
    {
        this.Self.CellChange += this.OnCellChange;
        // Marked dirty so the next LateUpdate draws the corners even before any change event
        // fires.
        this.Dirty = true;
        this.container.SetActive(true);
    }

    private void OnCellChange()
    {
        this.Dirty = true;

        // Handlers on the previous neighbours are removed before new ones are added, so a moved
        // object stops reacting to its old surroundings and never subscribes twice.
        for (var i = 0; i < this.neighbors.Length; i++)
        {
            if (this.neighbors[i] != null)
            {
                this.neighbors[i].Change -= this.OnNeighborContentChange;
                this.neighbors[i] = null;
            }
        }

        // With no cell the array stays empty, and RefreshFrame falls back to the isolated-corner
        // sprite at index 0.
        if (this.Self.Cell != null)
        {
            this.neighbors[0] = this.Self.Cell.Top.Left;
            this.neighbors[1] = this.Self.Cell.Top;
            this.neighbors[2] = this.Self.Cell.Top.Right;
            this.neighbors[3] = this.Self.Cell.Left;
            this.neighbors[4] = this.Self.Cell.Right;
            this.neighbors[5] = this.Self.Cell.Bottom.Left;
            this.neighbors[6] = this.Self.Cell.Bottom;
            this.neighbors[7] = this.Self.Cell.Bottom.Right;

            foreach (var neighbor in this.neighbors)
            {
                neighbor.Change += this.OnNeighborContentChange;
            }
        }
    }

    public void OnDisable()
    {
        this.Self.CellChange -= this.OnCellChange;
        // Hiding the container also makes neighbours stop joining their frames to this one,
        // because HasCommonFrame checks activeInHierarchy.
        this.container.SetActive(false);
    }

    private void OnNeighborContentChange()
    {
        this.Dirty = true;
    }

    private void LateUpdate()
    {
        this.Refresh();
    }

    private Vector2 Round(Vector3 lpos)
    {
        var pos = this.transform.TransformPoint(lpos);
        var spos = Camera.main.WorldToScreenPoint(pos);
        spos.Set(Mathf.Round(spos.x + 1), Mathf.Round(spos.y + 1), Mathf.Round(spos.z));
        pos = Camera.main.ScreenToWorldPoint(spos);
        lpos = this.transform.InverseTransformPoint(pos);
        return lpos;
    }

    private void Refresh()
    {
        if (this.Dirty) this.RefreshFrame();
    }

    private void RefreshFrame()
    {
        // Cleared before rebuilding, so a change raised during the rebuild leaves the flag set for
        // the next frame.
        this.Dirty = false;

        var c = this.Self.Cell;
        if (c != null)
        {
            this.sprites[0].sprite = this.GetSprite(c.Top, c.Top.Left, c.Left, this.TopLeft);
            this.sprites[1].sprite = this.GetSprite(c.Top, c.Top.Right, c.Right, this.TopRight);
            this.sprites[2].sprite = this.GetSprite(c.Bottom, c.Bottom.Left, c.Left, this.BottomLeft);
            this.sprites[3].sprite = this.GetSprite(c.Bottom, c.Bottom.Right, c.Right, this.BottomRight);
        }
        else
        {
            this.sprites[0].sprite = this.GetSprite(0, this.TopLeft);
            this.sprites[1].sprite = this.GetSprite(0, this.TopRight);
            this.sprites[2].sprite = this.GetSprite(0, this.BottomLeft);
            this.sprites[3].sprite = this.GetSprite(0, this.BottomRight);
        }

        // A list entry that holds no sprite switches that corner off entirely.
        foreach (var sprite in this.sprites)
        {
            sprite.enabled = sprite.sprite != null;
            sprite.gameObject.SetActive(sprite.enabled);
        }
    }

    private Sprite GetSprite(Cell c1, Cell c2, Cell c3, List<Sprite> source)
    {
        return this.GetSprite(this.GetMask(c1, c2, c3), source);
    }

    private Sprite GetSprite(Neighbours mask, List<Sprite> source)
    {
        var index = this.GetSpriteIndex(mask);
        return source[index];
    }

    private Neighbours GetMask(Cell c1, Cell c2, Cell c3)
    {
        var mask = Neighbours.None;
        if (this.HasCommonFrame(c1)) mask |= Neighbours.C1;
        if (this.HasCommonFrame(c2)) mask |= Neighbours.C2;
        if (this.HasCommonFrame(c3)) mask |= Neighbours.C3;
        return mask;
    }

    private bool HasCommonFrame(Cell c)
    {
        // A cell counts as joined when any object in it has this object's type, is not dying and
        // has an active frame container.
        for (var i = 0; i < c.Count; i++)
        {
            var o = c[i];
            if (o.Type == this.Self.Type && o.State != BoardObjectState.Die &&
                o.BoardFrame.Container.activeInHierarchy)
            {
                return true;
            }
        }

        return false;
    }

    private int GetSpriteIndex(Neighbours mask)
    {
        // Every combination of the three bits maps to an index, so each corner list needs at least
        // five sprites. Example: a top-left corner with matches above and to the left but not
        // diagonally gets mask C1|C3 = C13, so index 1. The diagonal bit changes the result only
        // when it is set alone (index 2).
        switch (mask)
        {
            case Neighbours.None:
                return 0;
            case Neighbours.C13:
            case Neighbours.C123:
                return 1;
            case Neighbours.C2:
                return 2;
            case Neighbours.C3:
            case Neighbours.C23:
                return 3;
            case Neighbours.C1:
            case Neighbours.C12:
                return 4;
        }

        throw new Exception();
    }

    private BoardObject Self
    {
        // Looked up on every access; RequireComponent guarantees the component exists.
        get { return this.GetComponent<BoardObject>(); }
    }

    public float alpha
    {
        get { return 1.0f; }
        set { }
    }

    public GameObject Container
    {
        get { return this.container; }
    }
}
