using System;
using System.Collections;

using Spine;
using Spine.Unity;

using UnityEngine;
using DG.Tweening;


#if UNITY_EDITOR
using UnityEditor;
#endif

[Serializable]
[RequireComponent(typeof(SpriteRenderer))]
[RequireComponent(typeof(PolygonCollider2D))]
[RequireComponent(typeof(TranspencySprite))]
[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(IsoObject))]
[ExecuteInEditMode]
public class MapObjectState : MonoBehaviour
{
  private SpriteRenderer m_SpriteRenderer;
  public SpriteRenderer SpriteRenderer
  {
    get
    {
      if (m_SpriteRenderer != null)
        return m_SpriteRenderer;

      return m_SpriteRenderer = GetComponent<SpriteRenderer>();
    }
  }

  private PolygonCollider2D m_PolygonCollider2D;
  public PolygonCollider2D PolygonCollider2D
  {
    get
    {
      if (m_PolygonCollider2D != null)
        return m_PolygonCollider2D;

      return m_PolygonCollider2D = GetComponent<PolygonCollider2D>();
    }
  }


  /// <summary>
  /// 각 상태를 가지고 있는 객체
  /// </summary>
  private MapObjectStateble m_Parent;
  public MapObjectStateble Parent
  {
    get
    {
      if (m_Parent != null)
        return m_Parent;

      return m_Parent = transform.parent.GetComponent<MapObjectStateble>();
    }
  }


  public UnityEngine.Sprite Icon;

  private Animator m_Animator;
  public Animator Animator
  {
    get
    {
      if (m_Animator != null)
        return m_Animator;

      return m_Animator = GetComponent<Animator>();
    }
  }
  private PolyNavObstacle m_PolyNavObstacle;

  public PolyNavObstacle PolyNavObstacle
  {
    get
    {
      if (m_PolyNavObstacle)
        return m_PolyNavObstacle;

      if (transform.Find("PolyNavObstacle") != null)
        return m_PolyNavObstacle = transform.Find("PolyNavObstacle").GetComponent<PolyNavObstacle>();

      return null;
    }
    set
    {
      m_PolyNavObstacle = value;
    }
  }

  public Sprite Sprite
  {
    get
    {
      return SpriteRenderer.sprite;
    }
    set
    {
      SpriteRenderer.sprite = value;

      if (value != null)
      {
        PolygonCollider2D tempCollider = gameObject.AddComponent<PolygonCollider2D>();
        PolygonCollider2D.points = tempCollider.points;
        if (Application.isPlaying == false)
          DestroyImmediate(tempCollider);
        else
          Destroy(tempCollider);

      }
    }
  }


  [SerializeField]
  [Range(0f, 1f)]
  private float m_Brighness;

  [SerializeField]
  SpriteRenderer[] m_BrighnessItems;

  public float Brighness
  {
    get
    {
      return m_Brighness;
    }

    set
    {
      m_Brighness = value;

      if ((SpriteRenderer != null) && (SpriteRenderer.sharedMaterial != null))
      {
        SpriteRenderer.sharedMaterial.SetFloat("_Brightness", m_Brighness);
      }

      if (m_BrighnessItems != null)
      {
        foreach (var item in m_BrighnessItems)
        {
          if ((item != null) && (item.sharedMaterial != null))
          {
            item.sharedMaterial.SetFloat("_Brightness", m_Brighness);
          }
        }
      }
    }
  }

  public int Index
  {
    get
    {
      return Parent.States.IndexOf(this);
    }
  }
  public bool IsActive
  {
    get { return Parent.CurrentStateIndex == Index; }
    set { if (value) Parent.SetStateIndex(Index, false); }      // Parent에 의해서 상태변경 될 수 있음.
  }

  [SerializeField]
  private SpineController m_AppearingSpineFX;
  public SpineController AppearingSpineFX
  {
    get { return m_AppearingSpineFX; }
    set { m_AppearingSpineFX = value; }
  }

  [SerializeField]
  private SpineController m_ChangingSpineFX;
  public SpineController ChangingSpineFX
  {
    get { return m_ChangingSpineFX; }
    set { m_ChangingSpineFX = value; }
  }

  [SerializeField]
  private bool m_IsAnimate;

  [Tooltip("This object will be disabled when spine animation starts and enabled when it ends")]
  [SerializeField]
  private GameObject[] m_DisabledObjects;

  public GameObject[] DisabledObjects
  {
    get
    {
      return m_DisabledObjects;
    }
    set
    {
      m_DisabledObjects = value;
    }
  }

  EditorCoroutine m_EditorCoroutineAnimationAppear;
  EditorCoroutine m_EditorCoroutineAnimationDisappear;
  EditorCoroutine m_EditorCoroutinePS;

  [SerializeField]
  private RuntimeAnimatorController m_AnimatorController;

  public RuntimeAnimatorController AnimatorController
  {
    get
    {
      return m_AnimatorController;
    }
    set
    {
      m_AnimatorController = value;
      GetComponent<Animator>().runtimeAnimatorController = m_AnimatorController;
    }
  }

  private void OnValidate()
  {
    Brighness = m_Brighness;
  }

  public void OnDidApplyAnimationProperties()
  {
    Brighness = m_Brighness;
  }

  public void Appear()
  {
    gameObject.SetActive(true);

    SpriteRenderer.color = new Color(1f, 1f, 1f, 1f);

    if (gameObject.activeInHierarchy)
    {
      if (Animator != null)
      {

        Animator.Play("Appear");

        Animator.SetTrigger("Punch");

        if (Application.isPlaying == false)

        {
          if (m_EditorCoroutineAnimationAppear != null)
            m_EditorCoroutineAnimationAppear.Stop();

          m_EditorCoroutineAnimationAppear = EditorCoroutine.Start(UpdateAnimator(1f));
        }
      }
    }
  }

  public void Disappear()
  {
    if (Animator != null)
    {
      Animator.Play("Disappear");

      PlayGlowAnimation(false);


      if (Application.isPlaying == false)
      {
        if (m_EditorCoroutineAnimationDisappear != null)
          m_EditorCoroutineAnimationDisappear.Stop();

        m_EditorCoroutineAnimationDisappear = EditorCoroutine.Start(UpdateAnimator(1f));
      }
  
    }
    else
    {
      gameObject.SetActive(false);
    }
  }


  public void DeactivateGameObject()
  {
    gameObject.SetActive(false);
  }

  public void ActivateGameObject()
  {
    gameObject.SetActive(true);
  }
  public void PlayGlowAnimation(bool value)
  {
    Animator.SetBool("Glow", value);
  }

  /// <summary>
  /// ParticleSystem이 부모로 부터 childPath의 경로에 있는 경우 재생(Inspector에서 IEnumerator처럼 사용)
  /// </summary>
  public void PlayFX(string psPath)
  {     
    if(transform.parent.Find(psPath) == null)
    {
      Debug.LogError("Can't find object by path : " + psPath);
      return;
    }

    ParticleSystem ps = transform.parent.Find(psPath).GetComponent<ParticleSystem>();

    if(ps == null)
    {
       Debug.LogError("Can't find ParticleSystem in " + transform.parent.Find(psPath).name);
       return;
    }
    
    ps.Play();

    if (Application.isPlaying == false)
    {
      if (m_EditorCoroutinePS != null)
        m_EditorCoroutinePS.Stop();

      m_EditorCoroutinePS = EditorCoroutine.Start(SimulateParticleSystem(ps, 1.5f));
    }
  }

  public void PlayAppearingSpineFX()
  {
    if (m_AppearingSpineFX != null)
    {
      StartCoroutine(SpinePlay(m_AppearingSpineFX));
    }
    else
    {
      Animator.Play("Placing");
    }
  }

  public void PlayChangingSpineFX()
  {
    if (m_ChangingSpineFX == null)
      return;

    StartCoroutine(SpinePlay(m_ChangingSpineFX));
  }

  IEnumerator SpinePlay(SpineController spineFX)
  {

    if (m_DisabledObjects != null)
    {
      foreach (var item in m_DisabledObjects)
      {
        if (m_IsAnimate)
        {
          MapObjectState t_MapObjectState = item.GetComponent<MapObjectStateble>().CurrentState;

          t_MapObjectState.GetComponent<Animator>().enabled = false;
          t_MapObjectState.GetComponent<SpriteRenderer>().DOFade(0, 0.5f);
        }
        else
        {
          item.SetActive(false);
        }
      }
    }

    SpriteRenderer.enabled = false;
    spineFX.gameObject.SetActive(true);

    TrackEntry state = spineFX.SkeletonAnimation.AnimationState.GetCurrent(0);

    spineFX.JumpToTime(spineFX.SkeletonAnimation, 0, 0f, false, false);

    yield return new WaitForSeconds(state.AnimationEnd * (1f + (1f - spineFX.SkeletonAnimation.timeScale)) * 0.99f);

    if (m_DisabledObjects != null)
    {
      foreach (var item in m_DisabledObjects)
      {
        if (m_IsAnimate)
        {
          MapObjectState t_MapObjectState = item.GetComponent<MapObjectStateble>().CurrentState;
          t_MapObjectState.GetComponent<SpriteRenderer>().DOFade(1, 0.5f);
        }
        else
        {
          if (item.GetComponent<MapObjectStateble>() != null)
          {
            item.SetActive(true);
            item.GetComponent<MapObjectStateble>().CurrentState.PlayChangingSpineFX();
          }
          else
          {
            item.SetActive(true);
          }
        }
      }

      if (m_IsAnimate)
      {
        yield return new WaitForSeconds(.5f);
        foreach (var item in m_DisabledObjects)
        {
          MapObjectState t_MapObjectState = item.GetComponent<MapObjectStateble>().CurrentState;
          t_MapObjectState.GetComponent<Animator>().enabled = true;
        }
      }
    }

    SpriteRenderer.enabled = true;
    spineFX.gameObject.SetActive(false);
  }

  // make animator simulation
  IEnumerator UpdateAnimator(float duration)
  {
    float timer = 0;
    while (timer < duration)
    {
      Animator.Update(Time.deltaTime);
      timer += Time.deltaTime;
      yield return null;
    }
  }

  IEnumerator SimulateParticleSystem(ParticleSystem ps, float duration)
  {
    float timer = 0;
    while (timer < duration)
    {
      ps.Simulate(timer);
      timer += Time.deltaTime;
      yield return null;
    }
  }

  public void AddDefaultBaseAnimatior()
  {
  }

  private void OnDestroy()
  {
    Parent.States.Remove(this);
  }
}

[Serializable]
public class MapObjectFXAnimation
{
  public string AnimationName;
  public ParticleSystem ParticleSystem;
  public int FrameToPlay;

  [HideInInspector]
  public float DelayInSeconds;
}
