using System.Collections;
using UnityEngine;

public class ShufflePanel : BasePanel {
  public Animator Animator {
    get { return m_Animator != null ? m_Animator : m_Animator = GetComponent<Animator>(); }
  }

  Animator m_Animator;

  /// <summary>
  /// Requires this panel, then returns the coroutine so callers can wait until the play animation
  /// has finished.
  /// </summary>
  public YieldInstruction Show() {
    App.UI.Get<ShufflePanel>().Require(this, 1);
    gameObject.SetActive(true);
    return StartCoroutine(ShowCoroutine());
  }

  IEnumerator ShowCoroutine() {
    Animator.Play("Play");
    Animator.Update(0f);
    var state = Animator.GetCurrentAnimatorStateInfo(0);
    Debug.Log(state.length);
    // The animator is updated right after Play; the wait lasts as long as the state the animator
    // reports then.
    yield return new WaitForSeconds(Animator.GetCurrentAnimatorStateInfo(0).length);

    // Passing 0 after the animation releases what was required at the start of Show.
    App.UI.Get<ShufflePanel>().Require(this, 0);
  }

}
