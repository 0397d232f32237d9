/*
 * An editor overlay tile that shows and edits the wind directions of one editor cell. A click
 * toggles its selection and clears the selection on every other tile. While it is selected, held
 * arrow keys add direction flags to DataItem, Shift makes that key's direction the only one, and
 * Backspace clears them all. Each change calls UpdateView, which rebuilds one rotated arrow child
 * per set flag and tints them green when selected, white otherwise.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EditorWind : MonoBehaviour, IPointerClickHandler
{
    
    
    private Image m_Image;

    /// <summary>
    /// Returns the cached Image, adding a new component the first time it is read; it does not look
    /// for an existing one with GetComponent.
    /// </summary>
    public Image Image
    {
        get
        {
            if (m_Image != null)
            {
                return m_Image;
            }

            return m_Image = gameObject.AddComponent<Image>();
        }
    }

    private RectTransform m_RectTransform;

    /// <summary>
    /// Reuses a RectTransform already on the object and adds one only if none exists.
    /// </summary>
    public RectTransform RectTransform
    {
        get
        {
            if (m_RectTransform != null)
            {
                return m_RectTransform;
            }

            m_RectTransform = GetComponent<RectTransform>();
            if (m_RectTransform == null)
            {
                m_RectTransform = gameObject.AddComponent<RectTransform>();
            }

            return m_RectTransform;
        }
    }

    [Serializable]
    public class Data : ICloneable
    {
        public EditorScene.EditorCell Cell;
        public RectTransform RectTransform;
        public Cell.Direction Direction;

        /// <summary>
        /// Copies Cell and Direction but leaves RectTransform null, so stored copies keep no link
        /// to this tile's layout.
        /// </summary>
        public object Clone()
        {
            Data temp = new Data();
            temp.Cell = Cell;
            temp.Direction = Direction;
            return temp;
        }
    }

    public Data DataItem =  new Data();
    
    /// <summary>
    /// Only a selected tile reacts to keyboard input.
    /// </summary>
    private bool m_IsSelected;

    private Sprite m_BackgroundSprite;

    public Sprite BackgroundSprite
    {
        private get => m_BackgroundSprite;
        set => m_BackgroundSprite = value;
    }

    private Sprite m_ArrowSprite;

    public Sprite ArrowSprite
    {
        private get => m_ArrowSprite;
        set => m_ArrowSprite = value;
    }

    private void Start()
    {
        Image.color = Color.clear;
        // Start runs after the layer has configured the tile, so the sprite assigned through
        // BackgroundSprite is available here.
        DataItem.RectTransform = RectTransform;
        
        Image.sprite = BackgroundSprite;
        Image.color = new Color(0, 0, 0, 0.5f);
        UpdateView();
    }

    private void Update()
    {
        InputControl();
    }
    
    

    private void InputControl()
    {
        if (!m_IsSelected)
        {
            return;
        }

        // GetKey reports held keys, so a held arrow reapplies and redraws every frame. Without
        // Shift the key's flag is ORed in, so Left then Top gives Left|Top; with Shift the
        // direction becomes just that one.
        bool shift = Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift);
        
        if(Input.GetKey(KeyCode.LeftArrow))
            SetDirrection((Cell.Direction)(shift ? (int)Cell.Direction.Left : ((int)DataItem.Direction | (int)Cell.Direction.Left)));
        if(Input.GetKey(KeyCode.RightArrow))
            SetDirrection((Cell.Direction)(shift ? (int)Cell.Direction.Right : ((int)DataItem.Direction | (int)Cell.Direction.Right)));
        if(Input.GetKey(KeyCode.UpArrow))
            SetDirrection((Cell.Direction)(shift ? (int)Cell.Direction.Top : ((int)DataItem.Direction | (int)Cell.Direction.Top)));
        if(Input.GetKey(KeyCode.DownArrow))
            SetDirrection((Cell.Direction)(shift ? (int)Cell.Direction.Bottom : ((int)DataItem.Direction | (int)Cell.Direction.Bottom)));
        if(Input.GetKey(KeyCode.Backspace))
            SetDirrection(Cell.Direction.None);
    }

    private void SetDirrection(Cell.Direction direction)
    {
        DataItem.Direction = direction;
        UpdateView();
    }

    private void AddDirrectionView(Cell.Direction direction)
    {
        GameObject gameObjectView = new GameObject(direction.ToString());
        gameObjectView.transform.SetParent(transform,false);
        Image image = gameObjectView.AddComponent<Image>();
        image.sprite = ArrowSprite;
        // The arrow is sized to fill the tile; Bottom keeps the sprite unrotated, while Left,
        // Right and Top turn it by -90, 90 and 180 degrees.
        gameObjectView.GetComponent<RectTransform>().sizeDelta = RectTransform.sizeDelta;
        
        if(direction == Cell.Direction.Left)
            gameObjectView.GetComponent<RectTransform>().rotation = Quaternion.Euler(0,0,-90);
        if(direction == Cell.Direction.Right)
            gameObjectView.GetComponent<RectTransform>().rotation = Quaternion.Euler(0,0,90);
        if(direction == Cell.Direction.Top)
            gameObjectView.GetComponent<RectTransform>().rotation = Quaternion.Euler(0,0,180);
        if(direction == Cell.Direction.Bottom)
            gameObjectView.GetComponent<RectTransform>().rotation = Quaternion.Euler(0,0,0);
    }
    public void OnPointerClick(PointerEventData eventData)
    {
        m_IsSelected = !m_IsSelected;
        UpdateView();
        if (m_IsSelected)
        {
            // Selecting this tile deselects and redraws every other active tile; deselecting
            // leaves the others untouched.
            foreach (EditorWind editorWind in FindObjectsOfType<EditorWind>())
            {
                if (editorWind != this)
                {
                    editorWind.m_IsSelected = false;
                    editorWind.UpdateView();
                }
            }
        }

        
    }

    public void UpdateView()
    {
        // Destroy takes effect at the end of the frame, so the old arrows are still children
        // during the tint loop below and are tinted too.
        foreach (Transform child in transform)
        {
            Destroy(child.gameObject);
        }
        if((DataItem.Direction & Cell.Direction.Left) == Cell.Direction.Left)
        {
            AddDirrectionView(Cell.Direction.Left);
        }
        if((DataItem.Direction & Cell.Direction.Right) == Cell.Direction.Right)
        {
            AddDirrectionView(Cell.Direction.Right);
        }
        if((DataItem.Direction & Cell.Direction.Top) == Cell.Direction.Top)
        {
            AddDirrectionView(Cell.Direction.Top);
        }
        if((DataItem.Direction & Cell.Direction.Bottom) == Cell.Direction.Bottom)
        {
            AddDirrectionView(Cell.Direction.Bottom);
        }

        foreach (Transform child in transform)
        {
            child.GetComponent<Image>().color = m_IsSelected ? Color.green : Color.white ;
        }
    }
}
