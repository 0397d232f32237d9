/*
 * Works in edit and play mode around a Spine SkeletonAnimation: it plays animations on track 0,
 * seeks track entries, and writes the Blackout value into the mesh material's "_Blackout"
 * property. OnValidate and animation mark the component dirty. LateUpdate then reapplies the
 * values through the setters, once per dirty frame.
 */
using Spine;
using Sirenix.OdinInspector;
using Spine.Unity;
using UnityEngine;

#pragma warning disable 0649

[ExecuteInEditMode]
public class SpineController : MonoBehaviour
{
    [SerializeField]
    private SkeletonAnimation m_SkeletonAnimation;
    
    private MeshRenderer m_MeshRenderer;
    
    [SerializeField]
    [Range(0, 1)]
    private float m_NormalizedTime;
    [SerializeField]
    [Range(0, 1)]
    private float m_Blackout;

    [SerializeField]
    private AnimationReferenceAsset m_AnimationReferenceAsset;

    private bool m_Dirty;

    public SkeletonAnimation SkeletonAnimation
    {
        get
        {
            // Uses the assigned reference if there is one; otherwise the first SkeletonAnimation
            // on this object or its children is found and cached.
            return m_SkeletonAnimation ? m_SkeletonAnimation : m_SkeletonAnimation = gameObject.GetComponentInChildren<SkeletonAnimation>();
        }
        set { m_SkeletonAnimation = value; }
    }

    public MeshRenderer MeshRenderer
    {
        get { return m_MeshRenderer ? m_MeshRenderer : m_MeshRenderer = GetComponent<MeshRenderer>(); }
    }

    public float NormalizedTime
    {
        get { return m_NormalizedTime; }
        set
        {
            m_NormalizedTime = value;
        }
    }

    public float Blackout
    {
        get { return m_Blackout; }
        set
        {
            m_Blackout = value;
            // In edit mode the shared material asset is written, so every renderer using it
            // changes; in play mode Renderer.material gives this renderer its own instance.
            if (MeshRenderer != null)
                if(!Application.isPlaying)
                    MeshRenderer.sharedMaterial.SetFloat("_Blackout", m_Blackout);
                else
                    MeshRenderer.material.SetFloat("_Blackout", m_Blackout);
        }
    }

    public AnimationReferenceAsset AnimationReferenceAsset
    {
        set { m_AnimationReferenceAsset = value; }
    }

    private void OnValidate()
    {
        if (gameObject.activeInHierarchy)
        {
            m_Dirty = true;
        }
    }

    /// <summary>
    /// Lets animated values of the serialized fields reach the material on the next LateUpdate.
    /// </summary>
    public void OnDidApplyAnimationProperties()
    {
        m_Dirty = true;
    }

    public void LateUpdate()
    {
        if (m_Dirty)
        {
            NormalizedTime = m_NormalizedTime;
            Blackout = m_Blackout;
            m_Dirty = false;
        }
    }

    public void PlaySpineOnce(string animationName)
    {
        // Replaces whatever is playing on track 0; PlaySpineOnce plays the animation once, while
        // PlaySpineLoop repeats it.
        SkeletonAnimation.AnimationState.SetAnimation(0, animationName, false);
    }

    public void PlaySpineLoop(string animationName)
    {
        SkeletonAnimation.AnimationState.SetAnimation(0, animationName, true);
    }
    
    /// <summary>
    /// Returns null when there is no skeleton or nothing is playing on the track.
    /// </summary>
    public TrackEntry JumpToTime(SkeletonAnimation skeletonAnimation, int trackNumber, float time, bool skipEvents, bool stop)
    {
        if (skeletonAnimation == null)
            return null;
        
        return JumpToTime(skeletonAnimation.AnimationState.GetCurrent(trackNumber), time, skipEvents, stop);
    }

    public TrackEntry JumpToTime(TrackEntry trackEntry, float time, bool skipEvents, bool stop)
    {
        if (trackEntry != null)
        {
            trackEntry.TrackTime = time;

            // Setting AnimationLast to the new time means events between the old and new time are
            // not fired.
            if (skipEvents)
                trackEntry.AnimationLast = time;

            // A zero time scale freezes the entry at the new time.
            if (stop)
                trackEntry.TimeScale = 0;
        }

        return trackEntry;
    }
}
