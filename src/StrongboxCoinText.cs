/*
 * Shows one strongbox number in a TextMeshPro text, chosen by m_Target. The options are current,
 * minimum or maximum coins, or the multiplier. Changes to the StrongboxCoin item rewrite the text.
 * Animate counts from a given value up to the target and writes the final formatted text on
 * completion.
 */
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TextMeshProUGUI))]
public class StrongboxCoinText : MonoBehaviour {

  [SerializeField] private Target m_Target;

  private TextMeshProUGUI m_CoinsText;

  private void Awake() {
    m_CoinsText = GetComponent<TextMeshProUGUI>();
  }

  private void Start() {
    App.User.GetItem("StrongboxCoin").OnChange += UpdateValue;
    UpdateValue();
  }

  private void OnDestroy() {
    // The handler is removed only while App.Instance still exists.
    if (App.Instance != null)
      App.User.GetItem("StrongboxCoin").OnChange -= UpdateValue;
  }

  public void Animate(float time, Ease ease, int from) {
    m_CoinsText.DOKill();
    m_CoinsText.DOTextCoinCount(from, TargetValue, time)
      .SetEase(ease)
      .SetTarget(m_CoinsText)
      .OnComplete(UpdateValue);
  }

  int TargetValue {
    get {
      switch (m_Target) {
        case Target.Min: return App.Data.Setting.StrongboxMinCoins;
        case Target.Max: return App.Data.Setting.StrongboxMaxCoins;
        case Target.Current: return App.User.NumStrongboxCoins;
        // The multiplier is floored, so 2.7 displays as "x2".
        case Target.Mult: return Mathf.FloorToInt(App.Data.Setting.StrongboxMultiplier);
        default: throw new InvalidOperationException("unknown enum value " + m_Target);
      }
    }
  }

  void UpdateValue() {
    // Killing the count tween first means a coin change during Animate jumps straight to the final
    // value.
    m_CoinsText.DOKill();
    m_CoinsText.text = m_Target != Target.Mult
      ? FormatUtil.GetLocalizedCoinAmount(TargetValue)
      : "x" + TargetValue;
  }

  private enum Target {
    Current = 0,
    Min = 1,
    Max = 2,
    Mult = 3,
  }
}
