/*
 * Fades a sprite out while any target comes within Distance of it, and fades it back in once all
 * targets are farther away. Update sets the touched state from the nearest target, and LateUpdate
 * eases the alpha toward 0 or 1 while a fade is active.
 */
using System.Collections.Generic;

using UnityEngine;

[ExecuteInEditMode]
public class MapTransparentObjectByDistance : MonoBehaviour
{
  private SpriteRenderer m_SpriteRenderer;
  private SpriteRenderer SpriteRenderer
  {
    get
    {
      if (m_SpriteRenderer != null)
        return m_SpriteRenderer;

      return m_SpriteRenderer = GetComponent<SpriteRenderer>();
    }
  }

  public float Distance;
  public List<Transform> Targets;

  private const int kof = 7;
  bool isFadeActive;
  bool _touched;
  bool touched
  {
    get
    {
      return _touched;
    }
    set
    {
      _touched = value;

      if (_touched)
      {
        OnEnter();
      }
      else
      {
        OnExit();

      }
    }
  }

  private void Update()
  {
    // A single touched flag is shared by all targets, so it follows the nearest one.
    float dist = float.MaxValue;
    // With an empty Targets list, dist stays at float.MaxValue and the sprite is never faded.
    foreach (Transform pTarget in Targets)
      dist = Mathf.Min(dist, Vector2.Distance(transform.position, pTarget.position));

    if (!touched)
    {
      // A distance exactly equal to Distance changes neither state.
      if (dist < Distance)
      {
        touched = true;
        isFadeActive = true;
      }
    }
    else
    {
      if (dist > Distance)
      {
        touched = false;
      }
    }
  }

  private void LateUpdate()
  {
    if (!isFadeActive)
      return;

    if (touched)
    {
      var col = SpriteRenderer.color;
      // Each frame moves alpha a seventh of the way to the goal. Starting from 1, the alpha
      // becomes about 0.857 and then 0.735.
      col.a += (0 - col.a) / kof;

      // Easing alone never reaches 0, so the alpha snaps to 0 at or below 0.15. The fade stays
      // active so that fading back in can start.
      if (col.a <= 0.15)
      {
        col.a = 0;
      }

      SpriteRenderer.color = col;
    }
    else
    {
      var col = SpriteRenderer.color;
      col.a += (1 - col.a) / kof;

      if (col.a >= 0.99f)
      {
        col.a = 1;
        // Fading stops only after a full return to opaque.
        isFadeActive = false;
      }

      SpriteRenderer.color = col;
    }
  }

  private void OnDrawGizmos()
  {
    Gizmos.DrawWireSphere(transform.position, Distance);
  }

  void OnEnter()
  {
  }

  void OnExit()
  {

  }

}
