/*
 * Draws a rectangle anchored at one editor cell, sized in whole cells, with an index shown on it.
 * At most one area is in edit mode at a time: turning it on clears it on every other area, and a
 * new area enters edit mode from Awake. While editing, arrow keys grow or shrink the area within
 * the board and digit keys set its index. Shrinking to zero width or height destroys it and fires
 * OnDestroy. Every state change redraws through UpdateView, which does nothing until Cell is
 * assigned.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ListExtensions;

namespace EditorScene
{
    public class EditorArea : MonoBehaviour
    {
        private int m_Width = 1;
        private int m_Heigth = 1;

        /// <summary>
        /// Defaults to an empty delegate so Destroy can call it without a null check.
        /// </summary>
        public Action OnDestroy = () => { };

        [SerializeField] private TextMeshProUGUI m_TextInfo;
        [SerializeField] private TextMeshProUGUI m_TextIndex;
        [SerializeField] private Button m_Button;

        private int m_Index;
        private bool m_IsEditableState = false;
        private EditorController m_EditorController;
        private EditorCell m_Cell;
        private RectTransform m_RectTransform;

        public int Index
        {
            get { return m_Index; }
            set
            {
                m_Index = value;
                Dirty = true;
            }
        }

        public bool IsEditableState
        {
            get { return m_IsEditableState; }
            set
            {
                m_IsEditableState = value;
                if (m_IsEditableState)
                {
                    // Writes the other areas' field directly rather than through the property, so
                    // they don't each run this clearing pass, then redraws them.
                    FindObjectsOfType<EditorArea>().ForEach(x =>
                    {
                        if (x != this)
                        {
                            x.m_IsEditableState = false;
                            x.UpdateView();
                        }
                    });
                }

                Dirty = true;
            }
        }

        public EditorCell Cell
        {
            get { return m_Cell; }
            set
            {
                m_Cell = value;
                // The controller is taken from the cell, so Cell must be set before ChangeSize or
                // UpdateView can reach the board.
                m_EditorController = m_Cell.editor;
                Dirty = true;
            }
        }

        public RectTransform RectTransform
        {
            get
            {
                if (m_RectTransform != null) return m_RectTransform;
                return m_RectTransform = GetComponent<RectTransform>();
            }
        }

        public Rect Rect
        {
            get { return new Rect(Cell.x, Cell.y, m_Width, m_Heigth); }
            set
            {
                m_Width = (int) value.width;
                m_Heigth = (int) value.height;
            }
        }

        public bool Dirty
        {
            // Any assignment, true or false, just redraws; no flag is stored.
            set { UpdateView(); }
        }

        private void Awake()
        {
            // A newly created area becomes the one being edited, which turns edit mode off on all
            // others.
            IsEditableState = true;
        }

        void Start()
        {
            m_Button.onClick.AddListener(Click);
        }

        private void Update()
        {
            if (IsEditableState)
            {
                if (Input.GetKeyDown(KeyCode.RightArrow)) ChangeSize(1, 0);
                if (Input.GetKeyDown(KeyCode.LeftArrow)) ChangeSize(-1, 0);
                if (Input.GetKeyDown(KeyCode.UpArrow)) ChangeSize(0, 1);
                if (Input.GetKeyDown(KeyCode.DownArrow)) ChangeSize(0, -1);

                for (int i = 0; i < 10; i++)
                {
                    // GetKeyDown with "0" to "9" reads the top-row digit keys.
                    if (Input.GetKeyDown(i.ToString())) Index = i;
                }
            }
        }

        private void OnEnable()
        {
            Dirty = true;
        }

        void Click()
        {
            IsEditableState = !IsEditableState;
        }

        void ChangeSize(int wValue, int hValue)
        {
            m_Width += wValue;
            m_Heigth += hValue;
            // Clamps the size so the area never passes the board's right or top edge. For example,
            // board width 8 with Cell.x 6 caps the width at 2.
            m_Width = Math.Min(m_Width, m_EditorController.board.width - Cell.x);
            m_Heigth = Math.Min(m_Heigth, m_EditorController.board.heigth - Cell.y);
            // Unity destroys the object at the end of the frame, so the redraw below still runs.
            if (m_Width <= 0 || m_Heigth <= 0) Destroy();
            UpdateView();
        }

        private void UpdateView()
        {
            if (Cell == null) return;
            Vector2 cell_size = m_EditorController.board.grid.cellSize;
            transform.position = Cell.transform.position;
            // Offsets by half a cell from the cell's position, then raises the rect by (h-1) cells
            // so it extends upward from the cell. For h 3 and a cell height of 100, that is 200
            // more.
            RectTransform.anchoredPosition -= new Vector2(cell_size.x / 2, -cell_size.y / 2);
            RectTransform.anchoredPosition += new Vector2(0, (m_Heigth - 1) * cell_size.y);
            RectTransform.sizeDelta = new Vector2(m_Width * cell_size.x, m_Heigth * cell_size.y);

            m_TextIndex.text = Index.ToString();
            m_TextInfo.text = string.Format("x:{0}; y:{1}; w:{2}; h:{3}", Cell.x, Cell.y, m_Width, m_Heigth);
            // Red at half alpha marks the area in edit mode; white at half alpha otherwise.
            m_Button.GetComponent<Image>().color = IsEditableState
                ? new Color(1, 0, 0, 0.5f)
                : new Color(1, 1, 1, 0.5f);
        }


        public void Destroy()
        {
            Destroy(gameObject);
            OnDestroy();
        }
    }
}
