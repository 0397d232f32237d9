/*
 * Switches a map object between a list of child MapObjectState objects. It does this either by
 * turning those children on and off or by playing Animator clips named after the state index.
 * SetStateIndex is the single entry point: it clamps the index, then chooses between a state's
 * appearing Spine effect, the states' own Appear/Disappear, or Animator clips. A clip named "2"
 * holds a final state, and a clip named "0-2" holds the transition between two states. In play
 * mode transitions run as coroutines; in the editor they run through EditorCoroutine, which steps
 * the Animator by hand.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#pragma warning disable 0649

[System.Serializable]
public class MapObjectStateble : MonoBehaviour
{
    /// <summary>
    /// Order matters: a state's position here is the index used by SetStateIndex and by the
    /// Animator clip names.
    /// </summary>
    public List<MapObjectState> States = new List<MapObjectState>();
    public List<MapObjectFXAnimation> FXAnimations = new List<MapObjectFXAnimation>();

    /// <summary>
    /// Offset from the object's position to the camera focus point, drawn as a gizmo and returned
    /// by FocusPointGlobal.
    /// </summary>
    public Vector2 FocusPointLocal = new Vector2(0, -1);

    private Animator m_Animator;
    
    public Animator Animator
    {
        // Looked up once and cached; stays null when no Animator is attached, which
        // IsRootAnimatorValid and GetTransitionClip check for.
        get => m_Animator == null ? m_Animator = GetComponent<Animator>() : m_Animator;
    }
    
    /// <summary>
    /// Builds the object's path relative to its ancestor named "Decor": an object "Bench" under
    /// "Park" under "Decor" yields "Park/Bench", the form Transform.Find under Decor accepts.
    /// </summary>
    public string DecorID
    {
        get
        {
            Transform parent = transform.parent;
            string id = transform.name;
            while (parent.name != "Decor")
            {
                id = $"{parent.name}/{id}";
                parent = parent.parent;
            }
            return id;
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.DrawIcon(FocusPointLocal + (Vector2)transform.position, "Map/MapObjectCameraFocus.png");
    }

    /// <summary>
    /// Kept so a new editor run can stop the previous one before starting its own.
    /// </summary>
    private EditorCoroutine m_EditorCoroutineTransitionAnimation;
    private EditorCoroutine m_EditorCoroutinePS;
    private Coroutine m_TransitionCoroutine;
    private int m_CurrentStateIndex;

    public int CurrentStateIndex
    {
        get { return m_CurrentStateIndex; }
    }

    public MapObjectState CurrentState
    {
        get { return States[CurrentStateIndex]; }
    }

    public Vector2 FocusPointGlobal
    {
        get { return (Vector2)transform.position + FocusPointLocal; }
    }

    public bool IsStateDefault
    {
        // Index 0 is the default state.
        get { return CurrentStateIndex <= 0; }
    }

    public bool IsDecorObject
    {
        get { return States.Count >= 4; }
    }

    public void AddState()
    {
        // The new child is added to the list before DirtyStates, so it is renamed "State n" with
        // the rest and then selected with an animated switch.
        var sateObject = new GameObject();
        var state = sateObject.AddComponent<MapObjectState>();
        state.AddDefaultBaseAnimatior();
        
        sateObject.transform.SetParent(transform);
        sateObject.transform.localPosition = Vector3.zero;
        States.Add(state);
        DirtyStates();
        SetStateIndex(States.IndexOf(state));
    }

    /// <summary>
    /// Resolved anew on each access; while the build panel is shown, the Spine appearing-effect
    /// path is not taken.
    /// </summary>
    private GameObject m_BuildPanel => App.UI.Get<BuildPanel>().gameObject;
    
    public void Clicked()
    {
    }

    /// <summary>
    /// The index is clamped to the list range first, so 5 with three states becomes 2, and the
    /// previous index is kept as the source of the transition. Any running play-mode transition is
    /// stopped so two coroutines never drive the Animator at once.
    /// </summary>
    public void SetStateIndex(int stateIndex, bool animate = true)
    {
        int fromState = m_CurrentStateIndex;
        m_CurrentStateIndex = Mathf.Clamp(stateIndex, 0, States.Count - 1);

        if (m_TransitionCoroutine != null)
        {
            StopCoroutine(m_TransitionCoroutine);
            m_TransitionCoroutine = null;
        }

        if (animate)
        {
            // The first choice is a Spine appearing effect, which swaps the active children
            // directly and bypasses the Animator.
            if (Application.isPlaying && CurrentState.AppearingSpineFX != null && !m_BuildPanel.activeInHierarchy)
            {
                States[fromState].gameObject.SetActive(false);
                CurrentState.gameObject.SetActive(true);
                CurrentState.PlayAppearingSpineFX();
            }
            else if (!IsRootAnimatorValid(fromState, m_CurrentStateIndex))
            {
                // Without Animator clips for both indices, the states' own Disappear and Appear
                // are used, and only when the index actually changed.
                if (fromState != m_CurrentStateIndex)
                {
                    States[fromState].Disappear();
                    CurrentState.Appear();
                }
            }
            else if (Application.isPlaying)
            {
                // Reached only when clips for both indices exist.
                if (CurrentState.AppearingSpineFX != null)
                {
                    States[fromState].gameObject.SetActive(false);
                    CurrentState.gameObject.SetActive(true);
                    CurrentState.PlayAppearingSpineFX();
                }
                else
                    m_TransitionCoroutine = StartCoroutine(PlayTransitionClip(fromState, m_CurrentStateIndex));
            }
            else
            {
                // A previous editor transition is stopped so its frames don't interleave with the
                // new one.
                if (m_EditorCoroutineTransitionAnimation != null)
                    m_EditorCoroutineTransitionAnimation.Stop();

                m_EditorCoroutineTransitionAnimation =
                    EditorCoroutine.Start(PlayTransitionClipEditor(fromState, m_CurrentStateIndex));
            }
        }
        else
        {
            // In a non-animated switch without index clips, every child is deactivated and only
            // the current one is enabled. Otherwise the Animator jumps to the start of the index
            // clip.
            if (!IsRootAnimatorValid(fromState, m_CurrentStateIndex))
            {
                foreach (var state in States)
                    state.gameObject.SetActive(false);
                
                CurrentState.gameObject.SetActive(true);
            }
            else
                Animator.Play(stateIndex.ToString(), 0, 0);
        }
    }

    /// <summary>
    /// Renames the children after their list positions and reapplies the current index, which also
    /// re-clamps it if the list shrank.
    /// </summary>
    public void DirtyStates()
    {
        for (int i = 0; i < States.Count; i++)
        {
            var state = States[i];
            state.gameObject.name = $"State {i}";
        }

        SetStateIndex(m_CurrentStateIndex);
    }

    /// <summary>
    /// True only when an Animator exists and GetAnimationClip returns a clip for both index names.
    /// </summary>
    public bool IsRootAnimatorValid(int fromState, int toState)
    {
        if (Animator == null) return false;

        if (Animator.GetAnimationClip(fromState.ToString()) == null
            || Animator.GetAnimationClip(toState.ToString()) == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// psPath is relative to this transform. In the editor the playback is also driven by
    /// simulating the system over 1.5 seconds.
    /// </summary>
    public void PlayFX(string psPath)
    {
        var t = transform.Find(psPath);

        if (t == null)
        {
            Debug.LogError("Can't find object by path : " + psPath);
            return;
        }

        var ps = t.GetComponent<ParticleSystem>();

        if (ps == null)
        {
            Debug.LogError("Can't find ParticleSystem in " + t.name);
            return;
        }

        ps.Play();

        if (!Application.isPlaying)
        {
            if (m_EditorCoroutinePS != null)
                m_EditorCoroutinePS.Stop();

            m_EditorCoroutinePS = EditorCoroutine.Start(SimulateParticleSystem(ps, 1.5f));
        }
    }

    /// <summary>
    /// Simulate restarts by default, so each call re-simulates from zero up to timer, and the
    /// system follows elapsed editor time.
    /// </summary>
    private IEnumerator SimulateParticleSystem(ParticleSystem ps, float duration)
    {
        var timer = 0.0f;
        while (timer < duration)
        {
            ps.Simulate(timer);
            timer += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Plays the "from-to" clip when one exists and waits for its length, then settles on the
    /// target index clip. Without a transition clip it goes straight to the target.
    /// </summary>
    private IEnumerator PlayTransitionClip(int indexFrom, int indexTo)
    {
        var transitionClip = GetTransitionClip(indexFrom, indexTo);
        if (transitionClip != null)
        {
            Animator.Play(transitionClip.name, 0, 0);
            yield return new WaitForSeconds(transitionClip.length);
        }

        Animator.Play(indexTo.ToString());
    }

    /// <summary>
    /// The Animator is stepped by hand outside play mode. A 0.5 s clip at 30 fps gives 15 frames of
    /// 1/30 s each, and each editor tick samples the clip at timer/length and updates by one step.
    /// </summary>
    private IEnumerator PlayTransitionClipEditor(int indexFrom, int indexTo)
    {
        var transitionClip = GetTransitionClip(indexFrom, indexTo);
        if (transitionClip != null)
        {
            var frames = Mathf.Round(transitionClip.length * transitionClip.frameRate);
            var timePerFrame = transitionClip.length / frames;

            float timer = 0;
            while (timer < transitionClip.length)
            {
                Animator.Play(transitionClip.name, 0, timer / transitionClip.length);
                Animator.Update(timePerFrame);
                timer += timePerFrame;
                yield return null;
            }
        }

        // modify state values into switched final state
        var endClip = Animator.runtimeAnimatorController.animationClips.FirstOrDefault(x => x.name == indexTo.ToString());
        // The final index clip is applied only if the controller has a clip with exactly that
        // name.
        if (endClip != null)
        {
            Animator.Play(indexTo.ToString());
            Animator.Update(Time.deltaTime);
        }
    }

    /// <summary>
    /// Glow is cleared on every state first, so only the current state can glow.
    /// </summary>
    public void PlayGlowAnimation(bool value)
    {
        foreach (MapObjectState state in States)
            state.PlayGlowAnimation(false);

        CurrentState.PlayGlowAnimation(value);
    }

    /// <summary>
    /// Transition clips are found by the name "from-to" among the controller's clips, so moving
    /// from state 1 to state 3 looks up "1-3".
    /// </summary>
    public AnimationClip GetTransitionClip(int indexFrom, int indexTo)
    {
        if (Animator == null) return null;
        
        var stateName = $"{indexFrom}-{indexTo}";
        return Animator.runtimeAnimatorController.animationClips.FirstOrDefault(x => x.name == stateName);
    }
}
