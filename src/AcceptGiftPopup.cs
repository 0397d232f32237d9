/*
 * Shows a popup for a single gift item and turns the player's claim into a gift task. SetItem
 * stores the chosen Quantity and shows the one matching child item view among several prepared
 * under this popup. It also points the description translator at that item's key. Show and Hide
 * each play their animator state from the start, then wait for that clip's length. Claim closes
 * the popup and hands a copy of the stored quantity to App.Do as a one-item GiftItemsTask.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UI;
using System.Collections.Generic;
using System.Linq;

public class AcceptGiftPopup : BasePopup
{
    [Header("View elements"), SerializeField]
    private Translater m_DescriptionTextTranslater;

    [Space(10), Header("Editor help")]
    [SerializeField] private Quantity m_Quantity;

    protected override IEnumerator Show()
    {
        // Animator.Update(0) after Play makes GetCurrentAnimatorStateInfo report the new state in
        // this frame. Without it, the wait below could use the previous state's length.
        App.Audio.Play(Sound.clickfx, .07f);
        animator.Play("Show", 0, 0f);
        animator.Update(0f);
        this.HidePanel<QuestsPanel>(true);
        this.HidePanel<StartPanel>(true);
        this.HidePanel<LifePanel>(true);
        this.HidePanel<CoinPanel>(true);
        this.HidePanel<ScorePanel>(true);
        this.HidePanel<SettingsPanel>(true);
        this.HidePanel<OfferPanel>(true);
        this.HidePanel<StrongboxPanel>(true);
        this.HidePanel<DailyPanel>(true);

        yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
    }

    protected override IEnumerator Hide()
    {
        App.Audio.Play(Sound.clickfx, .07f);
        animator.Play("Hide", 0, 0f);
        animator.Update(0f);

        yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
    }

    public void Claim()
    {
        // The popup is closed before the gift task runs. The quantity is copied into a fresh list,
        // so the task does not share m_Quantity.
        Close();

        List<Quantity> items = new List<Quantity>
        {
            new Quantity(m_Quantity.ID, m_Quantity.Amount)
        };

        App.Do(new GiftItemsTask(items));
    }

    [Sirenix.OdinInspector.Button]
    public void SetItem()
    {
        SetItem(m_Quantity);
    }

    public void SetItem(Quantity quantity)
    {
        m_Quantity = quantity;
        // Passing true also includes inactive children, which is needed because SetItem hides
        // every item view that does not match.
        AcceptGiftPopupItem[] items = transform.GetComponentsInChildren<AcceptGiftPopupItem>(true);
        // A child matches only when both ItemName equals the ID and Amount equals the amount. The
        // same ID with another amount is treated as no match.
        AcceptGiftPopupItem target = items.FirstOrDefault(x => x.ItemName == m_Quantity.ID && x.Amount == m_Quantity.Amount);
        if (target != null)
        {
            foreach (var item in items)
            {
                item.gameObject.SetActive(false);
            }
            target.gameObject.SetActive(true);

            m_DescriptionTextTranslater.Key = target.DescriptionKey;
            m_DescriptionTextTranslater.Translate();
        }
        else
        {
            // When nothing matches, the child views and the description stay as they were, and the
            // failure is only logged.
            App.LogException(this, $"ShowGift can't find item with name {m_Quantity.ID} and amount {m_Quantity.Amount}");
        }
    }
}
