/*
 * Animates strip-style panels. StripPanelBase plays the animator's "Show" state and waits its
 * length. It then waits up to 0.55 s, ending early on a mouse press, and runs the DoShow hook.
 * After that it calls Require with 0 after a 0.1 s delay. StripPanel swaps its images between
 * default and danger sprites and refreshes its target views from a level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

[Serializable]
public class DangerModeImage {
  public Image Image;
  public Sprite SpriteDefault;
  public Sprite SpriteDanger;
}

public abstract class StripPanelBase : BasePanel {
  protected override IEnumerator Show() {
    animator.enabled = false;
    // The animator is disabled while alpha is zeroed, then re-enabled, before "Show" is replayed
    // from its start.
    GetComponent<CanvasGroup>().alpha = 0;
    animator.enabled = true;

    animator.Play("Show", 0, 0f);
    // A zero-time update right after Play makes the state info report the "Show" state's length.
    animator.Update(0f);

    yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);

    var timeout = 0.55f;
    while (timeout > 0) {
      timeout -= Time.deltaTime;
      if (Input.GetMouseButtonDown(0))
        break;
      yield return null;
    }

    yield return DoShow();

    // Passing false makes this delay follow Time.timeScale.
    DOVirtual.DelayedCall(0.1f, () => {
      Require(this, 0);
    }, false);

    yield return new WaitForSeconds(0.55f);
  }

  protected virtual IEnumerator DoShow() {
    yield break;
  }

  protected override IEnumerator Hide() {
    App.Audio.Play(Sound.interface_Swish);
    animator.Play("Hide", 0, 0f);
    animator.Update(0f);
    yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
  }
}

public class StripPanel : StripPanelBase {
  public List<BoardTargetView> Targets;

  public bool m_IsDangerMode;
  public List<DangerModeImage> DangerModes;

  public bool IsDangerMode {
    get { return m_IsDangerMode; }
    set {
      foreach (var mode in DangerModes)
        mode.Image.sprite = value ? mode.SpriteDanger : mode.SpriteDefault;
      m_IsDangerMode = value;
    }
  }

  /// <summary>
  /// The setter reruns on inspector edits, so toggling m_IsDangerMode in the editor updates the
  /// sprites.
  /// </summary>
  void OnValidate() {
    IsDangerMode = m_IsDangerMode;
  }

  public void Show(LevelInfo level) {
    IsDangerMode = level.IsDanger;
    Require(this, 1, true);

    var targets = level.GetTargets();

    for (int i = 0; i < Targets.Count; i++) {
      // Slots beyond the level's target count get null. Example: 3 slots and 2 targets leave the
      // third slot refreshed with null.
      Targets[i].Refresh(targets.Count > i ? targets[i] : null);
    }
  }

}
