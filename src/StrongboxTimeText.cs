/*
 * Shows the strongbox buy countdown while the strongbox state is Open. The text is rewritten only
 * when the integer timeout changes. A timeout at or below zero calls Refresh on the manager.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TextMeshProUGUI))]
public class StrongboxTimeText : MonoBehaviour {

  private TextMeshProUGUI m_TimeText;
  /// <summary>
  /// Starting at int.MinValue makes the first open frame always write the text.
  /// </summary>
  private int m_PrevTimeout = int.MinValue;

  private void Awake() {
    m_TimeText = GetComponent<TextMeshProUGUI>();
  }

  private void Update() {
    if (App.User.StrongboxState != StrongboxManager.State.Open) {
      return;
    }

    var timeout = App.StrongboxManager.GetBuyTimeout();
    if (timeout != m_PrevTimeout) {
      if (timeout <= 0) {
        App.StrongboxManager.Refresh();
      }
      m_PrevTimeout = timeout;
      m_TimeText.text = FormatUtil.GetLocalizedTimer(timeout);
    }
  }
}
