/*
 * Plays a strip panel for a strongbox win. It sets the money panel's coin text to the amount, then
 * splits the amount into random chunks that it shoots as coins to m_AnimationDestination.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StrongboxWinPanel : StripPanelBase {
  [SerializeField] private MoneyPanel m_MoneyPanel;

  [SerializeField] private Transform m_AnimationDestination;

  private int m_Amount;

  [SerializeField] private int m_CoinFrom = 80;
  [SerializeField] private int m_CoinTo = 140;

  public void Show(int amount) {
    m_Amount = amount;
    Require(this, 1, true);
  }

  protected override IEnumerator Show() {
    m_MoneyPanel.SetCoinsText(m_Amount);
    return base.Show();
  }

  protected override IEnumerator DoShow() {

    var coins = new List<int>();
    int left = m_Amount;
    while (left > 0) {
      // Integer Random.Range excludes its maximum, so chunks run from 80 to 139 and the last chunk
      // is whatever is left. Example: 300 could split as 100, 120, 80. A zero amount shoots no
      // coins.
      var amount = Mathf.Min(Random.Range(m_CoinFrom, m_CoinTo), left);
      left -= amount;
      coins.Add(amount);
    }

    yield return m_MoneyPanel.ShootCoinsTo(m_AnimationDestination.transform.position, coins.ToArray());
  }
}
