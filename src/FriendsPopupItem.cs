/*
 * Binds one recycled scroll row to a FriendsPopupItem.Data and shows its name, photo and
 * selection. The Item setter moves the Rebuild subscriptions from the previous data and profile to
 * the new ones, so a reused row reacts only to its current data. OnToggle writes the toggle state
 * into the data and raises Change. The suppress flag keeps this row from rebuilding itself while
 * the popup and other listeners still hear the change.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class FriendsPopupItem : MonoBehaviour, IInfinityScrollItem
{
    [SerializeField] Image Avatar = null;
    [SerializeField] TextMeshProUGUI Name = null;
    [SerializeField] Toggle Toggle = null;

    Data data;
    public object Item
    {
        get { return data; }
        set
        {
            var prev = data;
            var next = (Data) value;
            // Rebinding the same data is skipped, so handlers are not added twice.
            if (prev != next)
            {
                if (prev != null)
                {
                    prev.Change -= Rebuild;
                    prev.Profile.PhotoChange -= Rebuild;
                }
                if (next != null)
                {
                    next.Change += Rebuild;
                    next.Profile.PhotoChange += Rebuild;
                }

                data = next;
                Rebuild();
            }
        }
    }

    bool suppress = false;

    void Rebuild()
    {
        if (!suppress)
        {
            Name.text = data.Profile.Name;
            Avatar.sprite = data.Profile.Photo;
            Toggle.isOn = data.Selected;
        }
    }

    public void OnToggle()
    {
        data.Selected = Toggle.isOn;

        // Rebuild would set Toggle.isOn again while this toggle is being handled; suppress skips
        // that.
        suppress = true;
        data.Change();
        suppress = false;
    }

    public class Data
    {
        public Action Change;
        public SocialProfile Profile;
        /// <summary>
        /// New rows start selected.
        /// </summary>
        public bool Selected = true;
    }
}
