/*
 * Reveals a gift and hands out its items. Open stores the items and description, then opens the
 * popup. Show hides the HUD panels, clears old grid slots and waits for a tap. The tap runs
 * OpenGift, which makes one grid slot per item and then flies each matching prefab from the center
 * anchor to its slot. A later tap closes the popup. Hide runs each gift's GiveGift in turn, then
 * resumes panel updates.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;

public class GiftPopup : BasePopup
{
    [SerializeField] private GameObject m_GridContainer = null;

    [SerializeField] private TextMeshProUGUI m_DescriptionText = null;

    [SerializeField]
    private List<Quantity> m_Items = new List<Quantity>();

    private List<GiftPopupItem> m_GiftItems = new List<GiftPopupItem>();

    [SerializeField]
    private GameObject[] GiftItemsPool;

    private bool m_ReadyToOpenGift;
    private bool m_ReadyToHide;

    private void Update()
    {
        // StartCoroutine runs OpenGift up to its first yield immediately, clearing
        // m_ReadyToOpenGift, so one tap cannot start it twice. m_ReadyToHide is set only after
        // every gift is placed.
        if (m_ReadyToOpenGift && Input.GetMouseButtonDown(0))
        {
            StartCoroutine("OpenGift");
        }

        if (m_ReadyToHide && Input.GetMouseButtonDown(0))
        {
            Close();
        }
    }

    public GiftPopup SetItems(List<Quantity> items)
    {
        m_Items = items;

        // SetItems clears the description, so Open must set desc after it.
        SetDescriptionText(string.Empty);

        return this;
    }

    public GiftPopup SetDescriptionText(string text)
    {
        m_DescriptionText.text = text;

        return this;
    }

    public GiftPopup Open(IEnumerable<Quantity> items, string desc = null)
    {
        SetItems(items.ToList());
        SetDescriptionText(desc);

        base.Open(false);

        return this;
    }

    protected override IEnumerator Show()
    {
        m_GiftItems.Clear();

        HidePanel<QuestsPanel>(true);
        HidePanel<StartPanel>(true);
        HidePanel<OfferPanel>(true);
        HidePanel<StrongboxPanel>(true);
        HidePanel<DailyPanel>(true);
        HidePanel<LifePanel>(true);
        HidePanel<CoinPanel>(true);
        HidePanel<ScorePanel>(true);
        HidePanel<SettingsPanel>(true);

        for (int i = 0; i < m_GridContainer.transform.childCount; i++)
        {
            // Destroy is deferred to the end of the frame, so childCount does not shrink during
            // the loop and every old slot is removed.
            Destroy(m_GridContainer.transform.GetChild(i).gameObject);
        }

        m_ReadyToOpenGift = true;
        animator.Play("Show", 0, 0);
        animator.Update(0f);
        yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
    }

    private IEnumerator OpenGift()
    {
        m_ReadyToOpenGift = false;

        animator.SetTrigger("Open");

        for (int i = 0; i < m_Items.Count; i++)
        {
            // Slots are created in item order, so grid child i is the target for item i.
            var container = new GameObject();
            container.transform.SetParent(m_GridContainer.transform, false);
            var rectTransform = container.AddComponent<RectTransform>();
            rectTransform.sizeDelta = new Vector2(200, 200);
        }

        yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);

        App.UI.Get<CoinPanel>().Require(this, 1);
        App.UI.Get<ScorePanel>().Require(this, 1);
        App.UI.Get<LifePanel>().Require(this, 1);
        App.UI.Get<QuestsPanel>().Require(this, 1);
        App.UI.Get<StartPanel>().Require(this, 1);

        var center = transform.Find("CenterAnchor");
        for (int i = 0; i < m_Items.Count; i++)
        {
            var item = m_Items[i];
            // A prefab matches when its ItemName equals the item ID. A missing match logs an error
            // and leaves that slot empty, and the 0.1 s delay still applies.
            var itemFromPool = GiftItemsPool.FirstOrDefault(x => x.GetComponent<GiftPopupItem>().ItemName == item.ID);
            if (itemFromPool != null)
            {
                var gift = Instantiate(itemFromPool);
                gift.transform.SetParent(center, false);
                gift.transform.localPosition = Vector3.zero;
                var giftItem = gift.GetComponent<GiftPopupItem>();
                giftItem.Count = item.Amount;

                giftItem.MoveTo(m_GridContainer.transform.GetChild(i).position);
                m_GiftItems.Add(giftItem);
            }
            else
            {
                Debug.LogError("Can't find item with id " + item.ID);
            }


            yield return new WaitForSeconds(0.1f);
        }

        yield return new WaitForSeconds(0.45f);
        m_ReadyToHide = true;
    }

    protected override IEnumerator Hide()
    {
        m_ReadyToOpenGift = false;
        m_ReadyToHide = false;

        animator.SetTrigger("Hide");
        foreach (var item in m_GiftItems)
        {
            // Each gift is lifted out of the center anchor to its grandparent before GiveGift
            // runs.
            item.transform.SetParent(item.transform.parent.parent);
            StartCoroutine(item.GiveGift());
            yield return new WaitForSeconds(0.25f);
        }

        yield return new WaitForSeconds(0.65f);
        // Runs only after every gift has been sent and the last wait has passed.
        App.UI.ResumePanelUpdates();
    }
}
