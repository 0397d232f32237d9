/*
 * Drives a progress strip made of lump images, an arrow that points at the last shown lump, a
 * counter, a timer text and a Spine skeleton run by an Animator. Setup sets the whole state at
 * once, with no animation. Eat plays the eating animation, then turns the arrow to the next lump,
 * shows that lump and updates the counter, and can then open a gift popup. The serialized alpha is
 * pushed to the timer, the canvas group and the skeleton whenever it is edited or animated.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[ExecuteAlways]
public class Caterpillar : MonoBehaviour
{
    public RectTransform Arrow;
    public List<Image> Lumps;
    public Animator Animator;
    public TextMeshPro Timer;
    public TextMeshProUGUI Counter;
    public SkeletonMecanim Skeleton;
    public CanvasGroup CanvasGroup;

    /// <summary>
    /// Shared fade value in the 0 to 1 range, applied by OnValidate to all three visual parts.
    /// </summary>
    [SerializeField, Range(0, 1)] private float alpha = 1f;

    /// <summary>
    /// Written to the Animator every frame by Update, which also runs in the editor because of
    /// ExecuteAlways.
    /// </summary>
    private bool sorrow;
    /// <summary>
    /// Index of the last visible lump after Setup; -1 means none are visible.
    /// </summary>
    private int lump;
    private int body;

    private void OnValidate()
    {
        Timer.alpha = alpha;
        CanvasGroup.alpha = alpha;
        if (Skeleton.skeleton != null)
            Skeleton.skeleton.A = alpha;
    }

    /// <summary>
    /// Unity calls this after an Animator writes serialized fields, so an animated alpha reaches
    /// the timer, canvas group and skeleton in the same way an inspector edit does.
    /// </summary>
    public void OnDidApplyAnimationProperties()
    {
        OnValidate();
    }

    public void SetTimer(int seconds)
    {
        Timer.text = FormatUtil.GetLocalizedTimer(seconds);
    }

    private void Update()
    {
        Animator.SetBool("Sorrow", sorrow);
    }

    public void Setup(int bodyNumber, int lumpIndex, bool sorrow = false)
    {
        body = bodyNumber;
        lump = lumpIndex;
        this.sorrow = sorrow;

        // The counter uses the unclamped index, so lumpIndex 2 with 5 lumps shows "3/5".
        Counter.text = $"{lumpIndex + 1}/{Lumps.Count}";

        // With 5 lumps, an index of 7 becomes 4 and all lumps show, while -1 hides them all.
        lump = Mathf.Clamp(lump, -1, Lumps.Count - 1);
        for (int i = 0; i < Lumps.Count; i++)
            Lumps[i].gameObject.SetActive(i <= lump);
        Arrow.rotation = GetAngleTo(lump);

        Animator.SetBool("Sorrow", sorrow);
        Animator.SetInteger("Body", bodyNumber);
        // A zero-length Animator update applies the new Body and Sorrow values right away; the
        // skeleton is then reset and updated so the first drawn frame already has the right pose.
        Animator.Update(0f);
        Animator.GetComponent<SkeletonMecanim>().Skeleton.SetToSetupPose();
        Animator.GetComponent<SkeletonMecanim>().Update();
        Animator.GetComponent<SkeletonMecanim>().LateUpdate();
    }

    private Quaternion GetAngleTo(int lumpIndex)
    {
        // With no lump shown, the arrow rests at a fixed angle.
        if (lumpIndex < 0)
            return Quaternion.Euler(0f, 0f, 108f);
        Vector3 delta = Lumps[lumpIndex].transform.position - Arrow.transform.position;
        // Atan2 measures from the +x axis, and subtracting a quarter turn makes the arrow's local
        // up point at the lump; a lump straight to the right gives 0 - 90 = -90 degrees.
        float angle = Mathf.Atan2(delta.y, delta.x) - Mathf.PI / 2;
        return Quaternion.Euler(0f, 0f, angle * Mathf.Rad2Deg);
    }

    /// <summary>
    /// Returns the running Coroutine so a caller can yield on the whole sequence, including any
    /// gift popup.
    /// </summary>
    public YieldInstruction Eat(bool withGrow, List<Quantity> withReward)
    {
        return StartCoroutine(EatCoroutine(withGrow, withReward));
    }

    private IEnumerator EatCoroutine(bool withGrow, List<Quantity> withReward)
    {
        Animator.SetTrigger(withGrow ? "Eat&Grow" : "Eat");

        yield return new WaitForSeconds(1.125f);
        Arrow.DORotateQuaternion(GetAngleTo(lump+1), 0.30f).SetEase(Ease.OutElastic);

        yield return new WaitForSeconds(0.05f);
        Lumps[lump+1].gameObject.SetActive(true);
        // The counter is one ahead of the newly shown index; with lump 1 it shows "3/N".
        Counter.text = $"{lump+2}/{Lumps.Count}";
        
        if (withReward != null)
        {
            // The coroutine ends only after the popup's Open yield completes.
            yield return new WaitForSeconds(2);
            yield return App.UI.Get<GiftPopup>().Open(withReward);
        }
    }
}
