/*
 * Exit confirmation popup that plays its Show or Hide animator state and waits for that state's
 * length. It half-opens the load panel when showing and closes it when hiding. IsShowing is true
 * from the start of Show until the end of Hide, and Exit starts a QuitTask.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ExitMapPopup : BasePopup
{
    [HideInInspector] public bool IsShowing;

    protected override IEnumerator Show()
    {
        IsShowing = true;
        App.Audio.Play(Sound.clickfx, 0.07f);
        // Forcing Update(0) after Play makes GetCurrentAnimatorStateInfo report the new state's
        // length in the same frame.
        animator.Play("Show", 0, 0);
        animator.Update(0f);
        App.UI.Get<LoadPanel>().OpenHalf();
        yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
    }

    protected override IEnumerator Hide()
    {
        App.Audio.Play(Sound.clickfx, 0.07f);
        animator.Play("Hide", 0, 0);
        animator.Update(0f);
        App.UI.Get<LoadPanel>().Close();
        yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
        IsShowing = false;
    }

    public void Exit()
    {
        App.Do<QuitTask>().Begin();
    }

    public override void OnExitButtonClick()
    {
        Close();
        App.UI.Get<LoadPanel>().Close();
    }
}
