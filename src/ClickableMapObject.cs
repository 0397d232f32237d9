/*
 * Plays a short squash-and-dip bounce on Target when this object's polygon collider is clicked.
 * The rest position is captured in Start, and every click resets Target to it before starting new
 * tweens.
 */
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(PolygonCollider2D))]
public class ClickableMapObject : MonoBehaviour
{
    public Transform Target;

    private PlayerController m_PlayerController;
    Vector3 m_StartPosition;

    public PlayerController PlayerController
    {
      get { return m_PlayerController != null ? m_PlayerController : m_PlayerController = FindObjectOfType<PlayerController>(); }
    }

    public virtual void Start() {
        m_StartPosition =  Target.position;
    }

    void OnValidate() {
        if (Target != null) { name = "Clickable : " + Target.name; }
    }

    void OnMouseUp() {
        MoveToObject();
    }
    
    void MoveToObject() {
        var time = 0.2f;
        // Resetting and killing tweens first lets a click during a running bounce restart from
        // rest instead of stacking offsets.
        Target.transform.position = m_StartPosition;
        Target.transform.localScale = Vector3.one;
        Target.transform.DOKill();
        Target.transform.DOScale(new Vector3(1,0.95f,1), time).SetEase(Ease.InOutSine).SetLoops(2, LoopType.Yoyo); 
        Target.transform.DOMove(new Vector3(m_StartPosition.x,m_StartPosition.y-0.05f,m_StartPosition.z), time).SetEase(Ease.InOutSine).
            SetLoops(2, LoopType.Yoyo); 
    }
}
