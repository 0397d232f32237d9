/*
 * Keeps a fixed pool of item views inside a ScrollRect whose content uses a GridLayoutGroup, so a
 * long list needs only about one screen of instances. Setting Source marks the view dirty. Rebuild
 * then sizes the content, creates any missing pool items, lets the grid place them once and
 * records their positions, then turns the grid off. After that each scroll event calls Refresh,
 * which turns the content offset into a first row, binds the pool items to consecutive Source
 * entries and shifts them down by whole rows so they stay in view.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class InfinityScroll : MonoBehaviour
{
    private ScrollRect m_ScrollRect;

    /// <summary>
    /// Component lookups here and below are cached on first use; GridLayout expects a
    /// GridLayoutGroup on the ScrollRect content.
    /// </summary>
    public ScrollRect ScrollRect
    {
        get
        {
            if (m_ScrollRect != null)
            {
                return m_ScrollRect;
            }

            return m_ScrollRect = GetComponent<ScrollRect>();
        }
    }

    private GridLayoutGroup m_GridLayout;

    public GridLayoutGroup GridLayout
    {
        get
        {
            if (m_GridLayout != null)
            {
                return m_GridLayout;
            }

            return m_GridLayout = ScrollRect.content.GetComponent<GridLayoutGroup>();
        }
    }

    private RectTransform m_GridRectTransform;

    public RectTransform GridRectTransform
    {
        get
        {
            if (m_GridRectTransform != null)
            {
                return m_GridRectTransform;
            }

            return m_GridRectTransform = GridLayout.GetComponent<RectTransform>();
        }
    }

    private bool m_IsDirty;

    private IList m_Source =  new object[]{};
    public IList Source
    {
        get => m_Source;
        set
        {
            // The flag lets Update rebuild once the object becomes active when Source is assigned
            // while it is inactive.
            m_IsDirty = true;
            m_Source = value;
            if (gameObject.activeInHierarchy)
            {
                Rebuild();
            }

        }
    }

    /// <summary>
    /// The pool only grows; items beyond the data are hidden in Refresh rather than destroyed.
    /// </summary>
    private List<IInfinityScrollItem> m_ScrollItemsPool = new List<IInfinityScrollItem>();
    private List<Vector2> m_StartPoolItemsPos;
    private Vector2 m_StartContentPos;
    private int m_LastStartIndex;

    public GameObject ItemPrefab;

    private void Awake()
    {
        ScrollRect.onValueChanged.AddListener(v =>
        {
            Refresh();

        });
    }


    private void Update()
    {
        if (m_IsDirty && gameObject.activeInHierarchy)
        {
            Rebuild();
        }
    }

    private void Rebuild()
    {
        m_IsDirty = false;

        GridLayout.enabled = true;

        // Ceiling division: 10 items with constraintCount 3 give (10 + 2) / 3 = 4 rows.
        var rows = (Source.Count + GridLayout.constraintCount - 1) / GridLayout.constraintCount;

        // Content height is the rows of cells plus the gaps between them plus the top padding;
        // bottom padding is not added.
        float height = GridLayout.cellSize.y * rows
                       + GridLayout.spacing.y * (rows - 1)
                       + GridLayout.padding.top;

        GridRectTransform.sizeDelta = new Vector2(GridRectTransform.sizeDelta.x, height);

        ScrollRect.verticalNormalizedPosition = 1f;

        var visibleContentHeight = ScrollRect.GetComponent<RectTransform>().rect.height;
        // One extra row covers partly visible rows at the edges, e.g. a 500-high viewport with 100
        // cells and 10 spacing gives ceil(500 / 110 + 1) = 6 rows.
        var rowsCountVisible = Mathf.CeilToInt((visibleContentHeight / (GridLayout.cellSize.y + GridLayout.spacing.y)) + 1);
        var itemsCountVisible = rowsCountVisible * GridLayout.constraintCount;

        itemsCountVisible = Mathf.Min(Source.Count, itemsCountVisible);

        // Items are created only up to the visible count, which is capped at Source.Count.
        var itemsToCreate = Mathf.Max(0, itemsCountVisible - m_ScrollItemsPool.Count);
        for (int i = 0; i < itemsToCreate; i++)
        {
            var go = Instantiate(ItemPrefab, ScrollRect.content.transform);
            var item = go.GetComponent<IInfinityScrollItem>();
            m_ScrollItemsPool.Add(item);
        }

        // The grid must lay out new items now so the positions captured below are final.
        LayoutRebuilder.ForceRebuildLayoutImmediate(GridRectTransform);

        m_StartContentPos = GridRectTransform.anchoredPosition;

        for (int i = 0; i < m_ScrollItemsPool.Count; i++)
        {
            Debug.Log(m_ScrollItemsPool[i]);
        }

        m_StartPoolItemsPos = m_ScrollItemsPool.Select(x => (x as MonoBehaviour).GetComponent<RectTransform>().anchoredPosition).ToList();

        // With the grid disabled, the positions set by Refresh are not overwritten by the layout.
        GridLayout.enabled = false;

        m_LastStartIndex = -1;

        Refresh();
    }

    private void Refresh()
    {
        var currentPos = GridRectTransform.anchoredPosition - m_StartContentPos;
        var fullOffset = currentPos.y;

        int startIndex = Mathf.FloorToInt(fullOffset  / (GridLayout.cellSize.y + GridLayout.spacing.y));
        // If Source is smaller than the pool, the upper bound is negative and Clamp returns it;
        // the next check resets it to zero.
        startIndex = Mathf.Clamp(startIndex, 0, Source.Count - m_ScrollItemsPool.Count);

        // ограничим нижний край
        if (startIndex < 0)
        {
            startIndex = 0;
        }

        // Items move down by whole row pitches, so each pool item keeps its column.
        float offset = startIndex * (GridLayout.cellSize.y + GridLayout.spacing.y);
        int index =  startIndex* GridLayout.constraintCount;

        // Skips rebinding while scrolling inside the same row.
        if (m_LastStartIndex == index)
        {
            return;
        }

        m_LastStartIndex = index;

        for (int i = 0; i < m_ScrollItemsPool.Count; i++)
        {
            int dataIndex = index + i;
            var item = m_ScrollItemsPool[i];

            // Items past the end of Source keep their old Item and are hidden instead.
            if (dataIndex < Source.Count)
            {
                item.Item = Source[dataIndex];
            }

            (item as MonoBehaviour).gameObject.SetActive(dataIndex < Source.Count);

            (item as MonoBehaviour).gameObject.GetComponent<RectTransform>().anchoredPosition = m_StartPoolItemsPos[i] + Vector2.down * offset;
        }
    }
}
