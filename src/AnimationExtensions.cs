/*
 * Extension methods that poll Unity Animation and Animator playback on layer 0, wait on it from a
 * coroutine, and look up a clip by name in the animator's runtime controller; both WhilePlaying
 * coroutines yield one frame before their first check.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public static class AnimationExtensions {
    public static IEnumerator WhilePlaying(this Animation animation) {
        do {
            yield return null;
        } while (animation.isPlaying);
    }
}

public static class AnimatorExtension {
    public static bool IsPlaying(this Animator animator) {
        var info = animator.GetCurrentAnimatorStateInfo(0);
        // A looping state counts as playing forever; otherwise normalizedTime below 1 means the
        // first pass is unfinished, e.g. 0.4 returns true and 1.0 returns false.
        return info.loop || info.normalizedTime < 1f;
    }

    public static IEnumerator WhilePlaying(this Animator animator) {
        var state = animator.GetCurrentAnimatorStateInfo(0);
        do {
            yield return null;
            state = animator.GetCurrentAnimatorStateInfo(0);
        } while (state.normalizedTime < 1f);
    }

    public static AnimationClip GetAnimationClip(this Animator animator, string name) {
        if(animator == null)return null;
        return animator.runtimeAnimatorController.animationClips.FirstOrDefault(x => x.name == name);
    }
}
