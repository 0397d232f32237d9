/*
 * Draws top and bottom matte bars whose vertical scale sets how much they cover, scaling from 0 to
 * 1 on show and from 1 to 0 on hide. Showing calls Require with -1 on the HUD panels. MatteValue
 * scales both bars directly, including from inspector edits and animation.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class MattePanel : BasePanel
{
  public RectTransform Top;
  public RectTransform Bottom;

  [SerializeField, Range(0.0f, 1.0f)]
  private float m_MatteValue;

  public float MatteValue
  {
    get { return m_MatteValue; }
    set
    {
      m_MatteValue = value;

      MatteAction(m_MatteValue);
    }
  }

  public void OnValidate()
  {
    MatteValue = m_MatteValue;
  }

  /// <summary>
  /// Changes that animation makes to the serialized field are pushed through the setter here.
  /// </summary>
  public void OnDidApplyAnimationProperties()
  {
    OnValidate();
  }

  public void Start()
  {
    // Both bars start collapsed.
    Top.localScale = new Vector2(1, 0);
    Bottom.localScale = new Vector2(1, 0);
  }

  protected override IEnumerator Show()
  {
    App.UI.Get<LifePanel>().Require(this, -1);
    App.UI.Get<CoinPanel>().Require(this, -1);
    App.UI.Get<ScorePanel>().Require(this, -1);
    App.UI.Get<SettingsPanel>().Require(this, -1);
    App.UI.Get<QuestsPanel>().Require(this, -1);
    App.UI.Get<StartPanel>().Require(this, -1);
    App.UI.Get<OfferPanel>().Require(this, -1);
    App.UI.Get<StrongboxPanel>().Require(this, -1);

    yield return base.Show();
  }

  protected override IEnumerator PlayCustom(bool active, bool animate)
  {
    int fromScale = (active) ? 0 : 1;
    int toScale = (!active) ? 0 : 1;
    // Showing scales from 0 to 1 and hiding from 1 to 0, over 0.3 s; when animate is false the
    // time is 0 and the scale jumps.
    float time = (animate) ? 0.3f : 0.0f;

    Top.localScale = new Vector2(1, fromScale);

    // An earlier scale tween is killed so that two tweens never fight over the same bar.
    Top.DOKill();
    Top.DOScaleY(toScale, time);

    Bottom.localScale = new Vector2(1, fromScale);

    Bottom.DOKill();
    Bottom.DOScaleY(toScale, time);

    yield return new WaitForSeconds(time);
  }

  private void MatteAction(float value)
  {
    // Skipped while either bar is unassigned.
    if (Top == null || Bottom == null)
    {
      return;
    }

    Top.localScale = new Vector2(1, value);
    Bottom.localScale = new Vector2(1, value);
  }
}
