/*
 * Lets the player pick friends for a send or an ask action. SetData wraps each profile in a row
 * item and points the scroll at them. The select-all toggle and the rows keep each other in sync,
 * and Accept is enabled only while at least one row is selected. OnAccept stores the selected
 * profiles in Friends before closing. Show resets Friends to null, so null after closing means
 * nothing was accepted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class FriendsPopup : BasePopup
{
    public enum ActionType { Send, Ask }

    public List<SocialProfile> Friends { get; private set; }

    [UnityEngine.SerializeField] InfinityScroll Scroll;
    [UnityEngine.SerializeField] UnityEngine.UI.Toggle Toggle;
    [UnityEngine.SerializeField] Translater Header;
    [UnityEngine.SerializeField] Translater Accept;

    List<FriendsPopupItem.Data> items;

    bool suppress = false;

    public FriendsPopup SetData(IEnumerable<SocialProfile> profiles, ActionType actionType)
    {
        // A null input yields an empty list, so the popup shows no rows.
        if (profiles == null)
            profiles = new List<SocialProfile>();

        Scroll.Source = items = profiles.Select(x =>
        {
            var data = new FriendsPopupItem.Data
            {
                Profile = x,
            };
            // Subscribing to every row's Change means any toggle re-evaluates select-all and the
            // Accept button.
            data.Change += OnSelectionChange;
            return data;
        }).ToList();

        switch (actionType)
        {
            case ActionType.Send:
            Header.SetKey("int_lifesocial_title_send");
            Accept.SetKey("int_lifesocial_butt_send");
            break;

            case ActionType.Ask:
            Header.SetKey("int_lifesocial_title_ask");
            Accept.SetKey("int_lifesocial_butt_ask");
            break;

            default:
            throw new InvalidOperationException("unknown action type: " + actionType);
        }

        // Rebuilds the Accept label's parent layout in this frame so it reflects the newly set
        // text.
        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(
            Accept.transform.parent.GetComponent<UnityEngine.RectTransform>());
        return this;
    }

    protected override IEnumerator Show()
    {
        Friends = null;

        App.Audio.Play(Sound.clickfx, 0.07f);
        animator.Play("Show", 0, 0);
        animator.Update(0f);
        App.UI.Get<LoadPanel>().OpenHalf();
        yield return new UnityEngine.WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
    }

    protected override IEnumerator Hide()
    {
        App.Audio.Play(Sound.clickfx, 0.07f);
        animator.Play("Hide", 0, 0);
        animator.Update(0f);
        App.UI.Get<LoadPanel>().Close();
        yield return new UnityEngine.WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
    }

    void OnSelectionChange()
    {
        // The suppress flag stops re-entry: a nested OnToggleChange during the isOn assignment
        // returns at once instead of overwriting every row.
        if (!suppress)
        {
            suppress = true;
            Toggle.isOn = items.All(x => x.Selected);
            suppress = false;

            Accept.GetComponentInParent<UnityEngine.UI.Button>().interactable = items.Any(x => x.Selected);
        }
    }

    public void OnToggleChange()
    {
        if (!suppress)
        {
            suppress = true;
            // Invoking each row's Change refreshes that row. It also reaches OnSelectionChange,
            // which does nothing here because suppress is set.
            items.ForEach(x =>
            {
                x.Selected = Toggle.isOn;
                x.Change();
            });
            suppress = false;

            // Rows start selected, so a selected toggle keeps Accept enabled and clearing it
            // disables Accept.
            Accept.GetComponentInParent<UnityEngine.UI.Button>().interactable = items.Any(x => x.Selected);
        }
    }

    public void OnAccept()
    {
        Friends = items.Where(x => x.Selected).Select(x => x.Profile).ToList();
        Close();
    }
}
