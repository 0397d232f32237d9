/*
 * Swaps a decorative map object's sprite between a list of states. Setting CurrentState hides the
 * objects in DisabledObjectsWithChangeState, plays a squash tween with the new sprite applied at
 * its smallest point (or swaps directly when animation is off), clears Locked, and sets each
 * additional renderer to the sprite at the same state index. Two inspector buttons preview sprites
 * without changing CurrentState.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Sirenix.OdinInspector;
public class DecorMapObject : MapObject {
    
    [SerializeField] public List<State> States;
    public List<AddictionalObject> AddictionalObjects;
    private State m_CurrentState;

    private SpriteRenderer m_SpriteRenderer;
    [SerializeField]
    public List<GameObject> DisabledObjectsWithChangeState;
    
    public bool Locked = true;
    Vector3 m_StartScale;

    float m_PointerDownTimer = 0;

    public State CurrentState {
        get { return m_CurrentState; }
        set {
            // Assigning the current state again does nothing, so no tween or deactivation runs.
            if (m_CurrentState == value) { return; }
            foreach (var go in DisabledObjectsWithChangeState) { go.SetActive(false); }
            m_CurrentState = value;
            UpdateView();
        }
    }

   public int StateIndex {
       get {
           int index = States.IndexOf(CurrentState);
           return index < 0 ? -1 : index;
       }
   }

   public SpriteRenderer SpriteRenderer
    {
      get { return m_SpriteRenderer != null ? m_SpriteRenderer : m_SpriteRenderer = GetComponent<SpriteRenderer>(); }
    }

   public string ID {
       get {
           var parent = transform.parent;
           string str = name;
           // Builds the path from this object up to, but excluding, the nearest ancestor named
           // "Decor"; for Decor/House/Roof it returns "House/Roof". Such an ancestor must exist,
           // or parent becomes null and the loop throws.
           while (parent.name != "Decor") {
               str = $"{parent.name}/{str}";
               parent = parent.parent;
           }
            return str;
       }
   }

   public bool EnableDefaultAnimation = true;

   [Serializable]
   public class State {
       public Sprite Icon;
       public Sprite Sprite;
   }  

   [Serializable]
   public class AddictionalObject {
       public SpriteRenderer SpriteRenderer;
       public List<Sprite> Sprites;
   }   
   
   public bool SetFirstObjectOnBuildPanelIfSpriteNone = true;
    void Start() {
        if (m_StartScale == Vector3.zero) { m_StartScale = transform.localScale; }
    }
   
    void UpdateView() {
        // Start may not have run yet, so the base scale is captured here as well.
        if (m_StartScale == Vector3.zero) { m_StartScale = transform.localScale; }
        transform.localScale = m_StartScale;

        if (EnableDefaultAnimation) {
            transform.DOKill();
            // The squash target is m_StartScale.x times (0.5, 0.7, 0); a start scale of (2,2,1)
            // shrinks to (1, 1.4, 0) before growing back.
            transform.DOScale(m_StartScale.x*new Vector3(.5f,.7f), 0.15f).SetEase(Ease.InBack).OnComplete(()=> {
                SpriteRenderer.sprite = CurrentState.Sprite;
                transform.DOScale(m_StartScale, .25f).SetEase(Ease.OutBack).OnComplete(()=> {
                    transform.localScale = m_StartScale;
                });
            });
        }
        else { SpriteRenderer.sprite = CurrentState.Sprite; }
        
        Locked = false;
        foreach (var addictionalObject in AddictionalObjects) {
            // Each Sprites list is indexed by state position, so it needs one entry per state.
            addictionalObject.SpriteRenderer.sprite = addictionalObject.Sprites[States.IndexOf(CurrentState)];
        }
    } 

    private int m_StateIndex;
    [Button]
    void Next() {
        // Cycles through States with its own index, wrapping from the last back to 0; CurrentState
        // is not changed.
        m_StateIndex = m_StateIndex >= States.Count - 1 ? 0 : m_StateIndex + 1;
        SpriteRenderer.sprite = States[m_StateIndex].Sprite;
        foreach (var addictionalObject in AddictionalObjects) {
            addictionalObject.SpriteRenderer.sprite = addictionalObject.Sprites[States.IndexOf(States[m_StateIndex])];
        }
    }
    
    [Button]
    void None() {
        SpriteRenderer.sprite = null;
        foreach (var addictionalObject in AddictionalObjects) {
            addictionalObject.SpriteRenderer.sprite = null;
        }
    }
    
}
