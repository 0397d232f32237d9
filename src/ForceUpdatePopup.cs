/*
 * Gates startup on a forced update. If the session demands one, Init opens this popup and returns
 * a new Promise that this class keeps no reference to. Otherwise it returns an already resolved
 * promise so the caller proceeds. The update button opens the store page.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ForceUpdatePopup : BasePopup
{
    public Promise Init()
    {
        if (App.ServerManager.Session.ForceUpdate)
        {
            Open(false);
        }
        else
        {
            return Promise.Resolved(null);
        }


        return new Promise();
    }


    protected override IEnumerator Show()
    {
        App.Audio.Play(Sound.clickfx, 0.07f);
        animator.Play("Show", 0, 0);
        animator.Update(0f);
        yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
    }

    protected override IEnumerator Hide()
    {
        App.Audio.Play(Sound.clickfx, 0.07f);
        animator.Play("Hide", 0, 0);
        animator.Update(0f);
        yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
    }

    public void OnUpdateClick()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.game");
    }
}
