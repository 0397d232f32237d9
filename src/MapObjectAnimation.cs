/*
 * Wraps the Animator of a map object with lock, unlock and named or triggered playback, plus a
 * particle effect spawned at an offset that the editor gizmo marks in yellow.
 */
using System.Collections;
using UnityEngine;

public class MapObjectAnimation : MapObject {
    private Animator animator;
    public GameObject VFX;
    [SerializeField]
    private Vector3 m_VFXOffset;
    public Animator Animator {
        get { return animator != null ? animator : animator = GetComponent<Animator>(); }
    }

    void OnDrawGizmos() {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position + m_VFXOffset, 0.3f);
    }

    public void Unlock() { Animator.Play("Unlock"); }
    
    public void Lock() { Animator.Play("Idle"); }
    
    public float Play(string name) {
        Animator.Play(name);
        Animator.Update(0f);
        // The animator is updated right after Play, so this is the length of the state just played.
        return Animator.GetCurrentAnimatorStateInfo(0).length;
    }

    public float Play() {
        Animator.SetTrigger("Play");
        // No animator update runs after SetTrigger, so this is the length of the state current
        // when the trigger is set.
        return Animator.GetCurrentAnimatorStateInfo(0).length;
    }

    IEnumerator PlayVFXCoorutines() {
        var go = Instantiate(VFX);
        go.transform.SetParent(transform,false);
        var particleSystem = go.GetComponent<ParticleSystem>();
        go.transform.localPosition = m_VFXOffset;
        particleSystem.Play();

        // The instance lives until its particle system is no longer alive, then is destroyed; VFX
        // needs a ParticleSystem on its root.
        while (particleSystem.IsAlive()) { yield return null; }
        Destroy(go);
    }
}
