/*
 * Animates a loading screen through an Animator float "Value": Close targets 0, OpenHalf 0.3 and
 * Open 1. All three go through TransitTo, which returns a Promise for the move and tracks one
 * target at a time. DoTween waits the delay, hides the HUD panels when opening or resets the UI
 * when closing, tweens the value, and fulfils the promise unless a newer request has replaced it.
 */
using System;
using System.Collections;
using DG.Tweening;
using Spine;
using UnityEngine;

public class LoadPanel : BasePanel
{
  [SerializeField, Range(0.0f, 1.0f)]
  private float m_ShowValue;

  [SerializeField]
  private Animator Animator;
  private float m_CurrentFrom;
  private float m_CurrentDelay;
  private Promise m_CurrentPromise;
  private float m_CurrentTo = 1f;

  public float ShowValue
  {
    get { return m_ShowValue; }
    set
    {
      m_ShowValue = value;
      if (Animator.isActiveAndEnabled)
      {
        Animator.SetFloat("Value", m_ShowValue);
        // Updating the Animator at once makes the pose match the new value without waiting for the
        // next animator tick.
        Animator.Update(Time.deltaTime);
      }
    }
  }

  public bool IsAnimating { get; private set; }

  private void OnValidate()
  {
    ShowValue = m_ShowValue;
  }

  protected override IEnumerator Show()
  {
    yield return DoTween(m_CurrentTo, m_CurrentDelay);
  }

  protected override IEnumerator Hide()
  {
    yield return DoTween(0.0f, m_CurrentDelay);
  }

  public Promise Open(float delay = 0.0f, object token = null)
  {
    return TransitTo(1f, delay, token);
  }

  public Promise OpenHalf(float delay = 0.0f, object token = null)
  {
    return TransitTo(0.3f, delay, token);
  }

  public Promise Close(float delay = 0.0f, object token = null)
  {
    return TransitTo(0.0f, delay, token);
  }

  private Promise TransitTo(float to, float delay, object token)
  {
    // Already at the target, so a resolved promise is returned without any Require call.
    if (ShowValue == to)
    {
      return Promise.Resolved();
    }

    // A repeat request for the running target shares its promise; a different target rejects the
    // old one and stops its tween.
    if (IsAnimating && m_CurrentTo == to)
    {
      return m_CurrentPromise;
    }

    if (IsAnimating && m_CurrentTo != to)
    {
      m_CurrentPromise.Reject();
      DOTween.Kill(this);
    }

    IsAnimating = true;
    m_CurrentFrom = ShowValue;
    m_CurrentTo = to;
    m_CurrentDelay = delay;
    m_CurrentPromise = new Promise();

    if (token == null)
    {
      token = this;
    }

    // Closing calls Require with 0 and every other target with 1; a null token defaults to this
    // panel.
    if (to == 0.0f)
    {
      Require(token, 0);
    }
    else
    {
      Require(token, 1);
    }

    // When the panel is already shown and not closing, the tween starts here; otherwise Show or
    // Hide runs DoTween with the stored target and delay.
    if (IsShow && to != 0.0f)
    {
      StartCoroutine(DoTween(to, delay));
    }

    return m_CurrentPromise;
  }

  private IEnumerator DoTween(float to, float delay)
  {
    m_CurrentDelay = delay;
    m_CurrentTo = to;
    // The promise is captured so that, after the delay and after the tween, a replacement by
    // TransitTo makes this run stop and leaves IsAnimating to the newer request.
    var promise = m_CurrentPromise;

    yield return new WaitForSeconds(m_CurrentDelay);

    if (promise != m_CurrentPromise)
    {
      yield break;
    }

    if (m_CurrentTo == 0.0f)
    {
      App.UI.ResetAll(this);
    }
    else
    {
      App.UI.Get<LifePanel>().Require(this, -1);
      App.UI.Get<CoinPanel>().Require(this, -1);
      App.UI.Get<ScorePanel>().Require(this, -1);
      App.UI.Get<SettingsPanel>().Require(this, -1);
      App.UI.Get<QuestsPanel>().Require(this, -1);
      App.UI.Get<StartPanel>().Require(this, -1);
			App.UI.Get<DailyPanel>().Require(this, -1);
			App.UI.Get<OfferPanel>().Require(this, -1);
			App.UI.Get<StrongboxPanel>().Require(this, -1);
    }

    var delta = Mathf.Abs(m_CurrentFrom - m_CurrentTo);
    // Example: 0 to 1 gives a delta of 1, so 0.75 s; 0 to 0.3 gives a delta of exactly 0.3, which
    // is not above 0.3, so 0.35 s.
    var time = (delta > 0.3f) ? 0.75f : 0.35f;

    // SetTarget(this) is what lets DOTween.Kill(this) in TransitTo stop this tween; at 0.99 or
    // more the tutor panel is closed.
    var tween = DOVirtual.Float(m_CurrentFrom, m_CurrentTo, time,
      (v) =>
      {
        if (v >= 0.99f)
        {
          App.UI.Get<TutorPanel>().Close();
        }

        ShowValue = v;
      }).SetEase(Ease.InOutSine).SetTarget(this);
    yield return tween.WaitForCompletion();

    if (promise != m_CurrentPromise)
    {
      yield break;
    }

    IsAnimating = false;

    m_CurrentPromise.Fulfill();
  }
}
