/*
 * Swaps the Image sprite between an on and an off sprite for a Button. Each click flips
 * IsSwitchedOn. Any state change, inspector edit or animated property sets a flag that LateUpdate
 * uses to refresh the sprite, in edit mode too.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(Image))]
[RequireComponent(typeof(Button))]
public class ToggleButton : MonoBehaviour {
    [SerializeField]
    private bool isSwitchedOn = false;
    public bool IsSwitchedOn {
        get { return isSwitchedOn; }
        set { isSwitchedOn = value; dirty = true;} }

    [Space(5)]
    public Sprite SwitchedOnSprite;
    public Sprite SwitchedOffSprite;

    private Button button;
    private Image image;

    private bool dirty;

	void Start () 
    {
        button = GetComponent<Button>();
        image = GetComponent<Image>();
        // Clicks go through IsSwitchedOn, so the sprite refresh is deferred to LateUpdate.
        button.onClick.AddListener(Toggle);
        UpdateView();
    }

    void LateUpdate()
    {
        if (dirty)
        {
            UpdateView();
        }
    }

    public void OnValidate()
    {
        dirty = true;
    }

    /// <summary>
    /// Unity calls this after animation writes serialized fields, a path that bypasses the property
    /// setter.
    /// </summary>
    public void OnDidApplyAnimationProperties()
    {
        dirty = true;
    }

    private void Toggle()
    {
        IsSwitchedOn = !IsSwitchedOn;
    }

    private void UpdateView()
    {
        image.sprite = !IsSwitchedOn ? SwitchedOffSprite : SwitchedOnSprite;
    }
}
