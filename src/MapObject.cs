using UnityEngine;
using UnityEngine.Rendering;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class MapObject : MonoBehaviour
{
  [Header("MapObject")]
  [SerializeField]
  private Vector3 focusOffset = new Vector3(0, 1f, 0);
  public Vector3 FocusOffset
  {
    get { return focusOffset; }
  }
  public Vector3 FocusPoint
  {
    get { return transform.position - focusOffset; }
  }

  private void OnDrawGizmos()
  {
    Gizmos.DrawWireSphere(transform.position - focusOffset, 0.3f);
  }
}
