/*
 * Puts every renderer under a GameObject on the "Board" sorting layer, with a sorting order equal
 * to the numeric value of its board layer plus a per-object order. Each sorter owns the renderers
 * in its own subtree, stopping at any nested sorter. A nested sorter set to Inherit takes its
 * layer from the nearest ancestor sorter. Changing a property, editor validation or applied
 * animation marks the sorter dirty. The next Update then reapplies the sorting once and refreshes
 * any descendants that inherit.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Assertions;

[ExecuteInEditMode]
public class BoardSorter : MonoBehaviour
{
    [SerializeField]
    private BoardLayer layer = BoardLayer.Inherit;

    [FormerlySerializedAs("offset"), SerializeField]
    private int order;

    public BoardLayer Layer
    {
        get => this.layer;
        set
        {
            this.layer = value;
            this.dirty = true;
        }
    }

    public int Order
    {
        get => this.order;
        set
        {
            this.order = value;
            this.dirty = true;
        }
    }

    private bool dirty;
    private BoardSorter parent;
    private List<Renderer> renderers;
    private List<BoardSorter> children;

    public enum BoardLayer
    {
        /// <summary>
        /// Sentinel meaning the layer comes from the nearest ancestor sorter; GetLayer resolves it
        /// before any sorting order is computed.
        /// </summary>
        Inherit = -32768,
        Floor = -1000,
        Water = -900,
        Solid = 0,
        Overlay = 1000
    }

    private void Awake()
    {
        this.dirty = true;
        this.parent = this.GetParent();
        this.renderers = this.GetRenderers(this.transform, new List<Renderer>());
        // Collects all descendant sorters, inactive ones included, and leaves out this one.
        this.children = this.GetComponentsInChildren<BoardSorter>(true).Where(x => x != this).ToList();
    }

    private void Handle()
    {
        this.dirty = false;

        if (this.renderers != null)
        {
            foreach (var renderer in this.renderers)
            {
                renderer.sortingLayerName = "Board";
                // For example, Water with order 5 gives a sorting order of -900 + 5 = -895.
                renderer.sortingOrder = (int)GetLayer() + order;
            }
        }

        if (this.children != null)
        {
            foreach (var child in this.children)
            {
                // Only inheriting descendants are redone, since their resolved layer depends on
                // this one.
                if(child.Layer == BoardLayer.Inherit)
                    child.Handle();
            }
        }
    }

    private BoardSorter GetParent()
    {
        var parent = this.transform;

        // Assignment inside the condition walks up the hierarchy until the Transform's parent is
        // null.
        while (parent = parent.parent)
        {
            var entity = parent.GetComponent<BoardSorter>();
            if (entity != null)
                return entity;
        }

        return null;
    }

    private List<Renderer> GetRenderers(Transform root, List<Renderer> renderers)
    {
        var entity = root.GetComponent<BoardSorter>();
        // Recursion halts at a transform holding another sorter, so that sorter's renderers stay
        // its own.
        if (entity == this || entity == null)
        {
            var renderer = root.GetComponent<Renderer>();
            if (renderer != null)
                renderers.Add(renderer);

            for (int i = 0; i < root.childCount; i++)
                GetRenderers(root.GetChild(i), renderers);
        }

        return renderers;
    }

    private BoardLayer GetLayer()
    {
        if (this.layer == BoardLayer.Inherit)
            return parent.GetLayer();

        return this.layer;
    }

    private void OnValidate()
    {
        this.dirty = true;

        // A top-level sorter has no ancestor to inherit from, so Inherit falls back to Solid.
        if (this.layer == BoardLayer.Inherit && this.GetParent() == null)
            this.layer = BoardLayer.Solid;
    }

    public void OnDidApplyAnimationProperties()
    {
        this.dirty = true;
    }

    private void Update()
    {
        if (this.dirty)
            this.Handle();
    }
}
