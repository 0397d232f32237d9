/*
 * Fades a set of sprites toward a chosen alpha while any of the listed objects overlaps this
 * trigger, and back to opaque once none does. The trigger callbacks keep the overlap list and set
 * the target alpha. Update eases the current alpha toward that target and writes it to the
 * sprites' colors.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#pragma warning disable 0649

[RequireComponent(typeof(PolygonCollider2D))]
[RequireComponent(typeof(Rigidbody2D))]
public class MapTransparentObjectsTrigger : MonoBehaviour
{
    [Header("Объекты, проверяемые на коллизию")]
    public GameObject[] CollisionObjects;

    [Space(5)]
    [Header("Изображения, которые будут исчезать")]
    public SpriteRenderer[] TransparentObjects;

    [Space(10)]
    [Range(0, 1)]
    [SerializeField]
    private float m_TransparentObjectsAlpha;
    /// <summary>
    /// Setting the value writes it to the sprites at once, which is how OnValidate previews it in
    /// the editor.
    /// </summary>
    public float TransparentObjectsAlpha
    {
        get { return m_TransparentObjectsAlpha; }
        set
        {
            m_TransparentObjectsAlpha = value;
            SetAlphaForTransparentObjects(m_TransparentObjectsAlpha);
        }
    }

    private Rigidbody2D m_Rigidbody2D
    {
        get { return GetComponent<Rigidbody2D>(); }
    }

    private List<GameObject> CurrentCollisionList = new List<GameObject>();

    private float m_CurrentAlpha = 1;
    private float m_AlphaTo = 1;

    private void Reset()
    {
        // Runs when the component is added or reset, making the body kinematic so forces don't
        // move it.
        m_Rigidbody2D.isKinematic = true;
    }

    private void OnValidate()
    {
        TransparentObjectsAlpha = m_TransparentObjectsAlpha;
        // Renames the object after its sprites, for example "Transparent Trigger : Roof Wall ".
        name = "Transparent Trigger : ";
        foreach (var to in TransparentObjects)
            name += to.name + " ";
    }

    private void Update()
    {
        // Moves a tenth of the remaining gap each frame, so the speed depends on frame rate.
        // Fading from 1 toward 0.3 gives 0.93, then 0.867; on the way back from 0.3 it takes about
        // 41 frames to pass 0.99.
        m_CurrentAlpha += (m_AlphaTo - m_CurrentAlpha) / 10;

        // The fade itself switches the sprites' Animators off; they come back on only once nothing
        // overlaps and alpha is back above 0.99.
        if (CurrentCollisionList.Count == 0 && m_CurrentAlpha >= 0.99)
        {
            foreach (var to in TransparentObjects)
            {
                var color = to.color;
                color.a = 1;
                to.color = color;

                var animatior = to.GetComponent<Animator>();
                if (animatior != null)
                {
                    if (!animatior.enabled)
                        animatior.enabled = true;
                }
            }
        }
        else
            SetAlphaForTransparentObjects(m_CurrentAlpha);
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!CollisionObjects.Contains(other.gameObject))
            return;

        // Each object is listed once, so a single exit removes it.
        if (!CurrentCollisionList.Contains(other.gameObject))
            CurrentCollisionList.Add(other.gameObject);

        // Only the target changes here; the overlap list decides when to return to 1.
        m_AlphaTo = m_TransparentObjectsAlpha;
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (!CollisionObjects.Contains(other.gameObject))
            return;

        CurrentCollisionList.Remove(other.gameObject);

        if (CurrentCollisionList.Count == 0)
            m_AlphaTo = 1;
    }

    private void SetAlphaForTransparentObjects(float value)
    {
        foreach (var spRenderer in TransparentObjects)
        {
            var animatior = spRenderer.GetComponent<Animator>();
            if (animatior != null)
                animatior.enabled = false;

            var color = spRenderer.color;
            color.a = value;
            spRenderer.color = color;
        }
    }
}
