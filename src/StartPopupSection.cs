/*
 * Ad or no-ad panel of the start popup that can switch with or without an animation. SetActive
 * stores the animation choice before assigning IsActive, so the Open and Close overrides can read
 * it. Both run as coroutines: Open calls the base Open first and then plays the show animation,
 * while Close plays the hide animation, waits for its length, and only then calls the base Close,
 * so the hide animation plays while the section is still open.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class StartPopupSection : Toggleble
{
    private Animator m_Animator;
    private StartPopup m_StartPopup;

    private bool m_SwitchAnimation;

    [SerializeField] private int m_AnimationLayer;
    [SerializeField] private string m_ShowAnimationName;
    [SerializeField] private string m_HideAnimationName;

    public Animator Animator => m_Animator != null ? m_Animator : m_Animator = GetComponent<Animator>();

    public StartPopup StartPopup => m_StartPopup != null ? m_StartPopup : m_StartPopup = GetComponent<StartPopup>();

    public void SetActive(bool isActive, bool animation = false)
    {
        Debug.Log("SetActive " + TogglebleName);
        // Stored before IsActive changes so that the coroutines read the value for this switch.
        m_SwitchAnimation = animation;
        IsActive = isActive;
    }


    public override void Open()
    {
        // StartCoroutine runs the coroutine up to its first yield, so without animation the base
        // Open finishes before this call returns.
        StartCoroutine(OpenCoroutine());
    }

    public override void Close()
    {
        StartCoroutine(CloseCoroutine());
    }

    IEnumerator OpenCoroutine()
    {
        Debug.Log("Open " + TogglebleName + " anim : " + m_SwitchAnimation);
        base.Open();
        if (m_SwitchAnimation)
        {
            Debug.Log("Play " + m_ShowAnimationName + " on layer " +  m_AnimationLayer);
            Animator.Play(m_ShowAnimationName, m_AnimationLayer, 0);
            // Update(0f) puts the animator into the new state, so the length read next belongs to
            // the show animation.
            Animator.Update(0f);
            Debug.Log("Wait for seconds " + Animator.GetCurrentAnimatorStateInfo(m_AnimationLayer).length);
            yield return new WaitForSeconds(Animator.GetCurrentAnimatorStateInfo(m_AnimationLayer).length);
        }
    }

    IEnumerator CloseCoroutine()
    {
        Debug.Log("Close " + TogglebleName + " anim : " + m_SwitchAnimation);
        if (m_SwitchAnimation)
        {
            Debug.Log("Play " + m_HideAnimationName + " on layer " +  m_AnimationLayer);
            Animator.Play(m_HideAnimationName, m_AnimationLayer, 0);
            Animator.Update(0f);
            Debug.Log("Wait for seconds " + Animator.GetCurrentAnimatorStateInfo(m_AnimationLayer).length);
            yield return new WaitForSeconds(Animator.GetCurrentAnimatorStateInfo(m_AnimationLayer).length);
        }
        // When there is no animation there is no yield, so this runs before StartCoroutine in
        // Close returns.
        base.Close();
    }
}
