/*
 * Swaps a tab Image between its active and inactive sprites whenever IsActive is set. The Image
 * component is looked up on first access and cached.
 */
using UnityEngine;
using UnityEngine.UI;

public class DeskPopupTab : MonoBehaviour
{
    private Image m_Image;
    [SerializeField] private Sprite m_TabActive;
    [SerializeField] private Sprite m_TabDeactive;

    [SerializeField] private bool m_IsActive;

    public Image Image
    {
        get
        {
            if (m_Image != null)
            {
                return m_Image;
            }

            // The assignment caches the component and returns it in one step.
            return m_Image = GetComponent<Image>();
        }
    }

    public bool IsActive
    {
        get { return m_IsActive; }
        set
        {
            m_IsActive = value;
            Image.sprite = m_IsActive ? m_TabActive : m_TabDeactive;
        }
    }

    private void Refresh()
    {
        // Re-applies the serialized flag so the sprite matches it.
        IsActive = m_IsActive;
    }
}
