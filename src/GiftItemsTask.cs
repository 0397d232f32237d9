/*
 * Adds a list of item quantities to the user, starts a save without waiting for it, then shows the
 * gift popup and fulfills only after the popup yields back. Each entry adds separately, so
 * duplicate IDs accumulate.
 */
using System.Collections;
using System.Collections.Generic;

public class GiftItemsTask : AppTask
{
    private readonly List<Quantity> items;
    private readonly string desc;

    public GiftItemsTask(List<Quantity> items, string desc = null)
    {
        this.items = items;
        this.desc = desc;
    }

    public override IEnumerator Run()
    {
        App.UI.PausePanelUpdates();
        foreach (Quantity item in items)
        {
            App.User.GetItem(item.ID).Amount += item.Amount;
        }

        App.Do(new SaveTask());
        GiftPopup giftPopup = App.UI.Get<GiftPopup>().Open(items, desc);

        yield return giftPopup;
        Promise.Fulfill();
    }
}
