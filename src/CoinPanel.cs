/*
 * Shows the user's coin count, refreshed at start and on each map opening; the plus button closes
 * a shown popup or opens the bank.
 */
using DG.Tweening;
using Facebook.Unity;
using UnityEngine;

public class CoinPanel : MoneyPanel
{
  void Start()
  {
    App.OnMapOpening += this.SyncCoinsText;
    SyncCoinsText();
  }

  public void SyncCoinsText()
  {
    SetCoinsText(App.User.NumCoins);
  }

  public void OnPlusClick()
  {
    var popup = App.UI.GetTopmostPopup();

    if (popup != null && popup.IsShow)
    {
      popup.Close();
    }
    else
    {
      App.UI.Get<BankPopup>().Open();
    }
  }
}
