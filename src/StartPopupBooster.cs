/*
 * Runs one booster slot of the start popup. Count sets the counter text and chooses between
 * showing the counter and showing the plus badge; IsUnlocked is kept in IconFront.enabled and
 * re-applies Count; IsSelected is read from the sprite IconFront shows. On enable the count comes
 * from the user's inventory, or is 1 during a tutorial. A click toggles selection when the count
 * is above zero, opens a buy popup when it is zero, and shows a lock tip when the slot is locked.
 */
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using static OpenLevelOptions;

public class StartPopupBooster : MonoBehaviour
{
    private bool m_IsTutorial;
    private int m_Count;
    private bool m_IsDangerMode;

    const string ICON_HIERARCHY_NAME = "Icon";
    const string COUNTER_HIERARCHY_NAME = "Counter";
    const string COUNTER_IMAGE_HIERARCHY_NAME = "Counter/CounterImage";
    const string COUNTER_SELECTED_HIERARCHY_NAME = "Counter/CounterSelected";
    const string COUNTER_TEXT_HIERARCHY_NAME = "Counter/CounterImage/CounterText";
    const string BUY_BUTTON_HIERARCHY_NAME = "Counter/CounterButton";

    public Image IconBack;
    public Image IconFront;
    public GameObject Round;
    public TextMeshProUGUI RoundCounterText;
    public GameObject RoundSelected;
    public GameObject RoundPlus;
    

    public Booster BoosterType;
    public string ProductID;
    public string ItemID;

    [SerializeField] private Sprite m_SpriteBackground;
    [SerializeField] private Sprite m_SpriteIcon;
    [SerializeField] private Sprite m_SpriteIconSelected;
    
    [SerializeField] private Sprite m_SpriteBackgroundDanger;
    [SerializeField] private Sprite m_SpriteIconDanger;

    public List<DangerModeImage> DangerModes;

    public int Count
    {
        get { return m_Count; }
        set
        {
            m_Count = value;
            RoundCounterText.text = m_Count.ToString();
            // The counter is shown through the text's parent object when Count > 0, and the plus
            // badge when Count is 0; a locked slot never shows the plus, so a locked slot with
            // count 0 shows neither.
            RoundCounterText.transform.parent.gameObject.SetActive(HasBooster);
            RoundPlus.gameObject.SetActive(!HasBooster);
            if (!IsUnlocked)
            {
                RoundPlus.gameObject.SetActive(false);
            }
        }
    }

    public bool IsUnlocked
    {
        // The lock state has no field of its own and lives in whether the front icon is enabled.
        get => IconFront.enabled;
        set
        {
            IconFront.enabled = value;
            // Assigning Count again re-runs its setter, so the plus badge follows the new lock
            // state.
            Count = m_Count;
        }
    }

    public bool IsTutorial
    {
        get { return m_IsTutorial; }
        set
        {
            m_IsTutorial = value;
            UpdateFromUserConfig();
        }
    }

    public bool IsSelected
    {
        // Selection is read from the current sprite, so once UpdateIcons has set the normal or
        // danger sprite, the slot reads as not selected.
        get => IconFront.sprite == m_SpriteIconSelected;
        set
        {
            // Only a slot with a count can be selected; without one the slot is forced back to
            // unselected.
            if (HasBooster)
            {
                IconFront.sprite = value ? m_SpriteIconSelected : m_SpriteIcon;
                RoundSelected.gameObject.SetActive(value);
            }
            else
            {
                IconFront.sprite = m_SpriteIcon;
                RoundSelected.gameObject.SetActive(false);
            }
        }
    }

    public bool IsDangerMode
    {
        get => m_IsDangerMode;
        set
        {
            m_IsDangerMode = value;
            UpdateIcons();
        }
    }

    public bool HasBooster
    {
        get
        {
            return m_Count > 0;
        }
    }

    void Start()
    {
        UpdateIcons();
    }
    
    private void OnEnable()
    {
        UpdateFromUserConfig();
    }

    private void OnDisable()
    {
        // Clearing the selection here means a reopened popup starts with nothing selected.
        IsSelected = false;
    }

    private void UpdateFromUserConfig()
    {
        // During a tutorial the count is 1 whatever the inventory holds.
        Count = IsTutorial ? 1 : App.User.GetItem(ItemID).Amount;
    }

    public void UpdateIcons()
    {
        IconBack.sprite = IsDangerMode ? m_SpriteBackgroundDanger : m_SpriteBackground;
        IconFront.sprite = IsDangerMode ? m_SpriteIconDanger : m_SpriteIcon;
        // SetNativeSize resizes each image to the size of its new sprite.
        IconBack.SetNativeSize();
        IconFront.SetNativeSize();
    }

    public void OnClick()
    {
        if (IsUnlocked)
        {
            if (HasBooster)
            {
                IsSelected = !IsSelected;
            }
            else
            {
                // First throws if no product has this ProductID.
                var product = App.Data.Products.First(x => x.ID == ProductID);

                // After the buy popup, the count is read again before selecting: if nothing was
                // bought the count stays 0, and IsSelected = true takes the else branch, leaving
                // the slot unselected.
                App.UI.Get<BuyPopup>().Open(product).Then(() =>
                {
                    UpdateFromUserConfig();
                    IsSelected = true;
                });
            }
        }
        else
        {
            App.UI.Get<TutorPanel>().ShowTip(GetComponent<RectTransform>(), "int_tip_booster_lock");
        }
    }
}
