/*
 * Plays the rocket's "Explode" animator trigger and its explosion particles, then after at most
 * one frame plus two seconds logs and destroys the whole game object; Animator is fetched lazily
 * and cached.
 */
using System.Collections;
using UnityEngine;

public class LevelPaneBoosterRocket : MonoBehaviour
{
    Animator m_Animator;
    public Animator Animator { get { return m_Animator != null ? m_Animator : m_Animator = GetComponent<Animator>(); } }

    public ParticleSystem Explosion;

    public void Explode()
    {
        StartCoroutine(ExplodeCoroutine());
    }

    IEnumerator ExplodeCoroutine()
    {
        Animator.SetTrigger("Explode");
        Explosion.Play();

        if (Explosion.IsAlive()) yield return null;

        yield return new WaitForSeconds(2);

        App.Log(this, "destroy");
        Destroy(gameObject);
    }
}
