/*
 * Turns mouse and touch input into map interactions. Each frame, a mouse-up hit-tests the cursor
 * and either forwards the click to the object's state holder or opens a popup. Long-press progress
 * events from the camera control pick a target on the first event and keep it until the touch ends
 * or a drag starts. While the press is held, a progress panel follows the cursor, and at full
 * progress the build panel opens.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using DG.Tweening;

public class MapController : MonoBehaviour 
{
  private MapObjectState m_LongPressTarget;
  /// <summary>
  /// Looked up once across the scene and cached; later calls reuse the stored reference.
  /// </summary>
  public CameraTouchControl CameraTouchControl
  {
    get
    {
      if (m_CameraTouchControl != null) 
        return m_CameraTouchControl;

      return m_CameraTouchControl = FindObjectOfType<CameraTouchControl>();
    }
  }


  private int m_LayerMaskCLickableObjects = -257;


  private CameraTouchControl m_CameraTouchControl;
  private Progress m_Progress;
  public Progress Progress
  {
    get
    {
      if (m_Progress != null)
        return m_Progress;

      return m_Progress = GetComponent<Progress>();
    }
  }

    private void Start()
  {
   CameraTouchControl.OnLongPressProgress += OnLongPress;
   CameraTouchControl.OnTouchEnd += OnTouchEnd;
   // A drag start is handled like a touch end, so dragging cancels a pending long press and hides
   // its panel.
   CameraTouchControl.OnDragStarted += OnTouchEnd;
  }

  public bool IsUserInteractionActive;

  public GameObject RootObject;   

    private void OnEnable()
    {
    }


    void Update()
    {
      if (Input.GetMouseButtonUp(0))
      {
          GameObject t_GO = GetClickedGameObject();

          // A state-holder component takes priority; the name check runs only when none is
          // present.
          if (t_GO != null && t_GO.GetComponent<MapObjectStateble>())
          {
              t_GO.GetComponent<MapObjectStateble>().Clicked();
          }
          else if (t_GO != null && t_GO.name == "jiro_vfx")
          {
              App.UI.Get<CaterpillarPopup>().Open();
          }
        }
    }

    /// <summary>
    /// Check objects which overlaping mouse point
    /// </summary> 
    private GameObject GetClickedGameObject()
    {
        // Converts mouse position to world position.
        Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        // Retrieves the GameObject we hit.
        RaycastHit2D t_RaycastHit = Physics2D.Raycast(mousePos, Vector2.zero, float.MaxValue, m_LayerMaskCLickableObjects);

        if (t_RaycastHit.collider != null)
        {
            return t_RaycastHit.transform.gameObject;
        }

        return null;        // Return null if no gameobject has been hit.
    }
    private void RestoreMap()
    {
        Progress.RestoreMap();
    }

  private void OnLongPress(float progress)
  {
    Vector3 mousePos = Vector3.zero;    

    // The target is chosen only once per press; later progress events reuse it even if the cursor
    // has moved.
    if (m_LongPressTarget == null)
    {
      mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
      RaycastHit2D t_HitInfo = Physics2D.Raycast(mousePos, Vector2.zero, float.MaxValue, m_LayerMaskCLickableObjects);

      // Hits are ignored while a cutscene timeline plays, so no target is set and the method
      // returns below.
      if(t_HitInfo.transform != null && App.CutsceneManager.IsTimelinePlaying == false)
      {
        var t_MapObjectState = t_HitInfo.transform.gameObject.GetComponent<MapObjectState>();
        if (t_MapObjectState != null)
        {
          Debug.Log(t_HitInfo.transform.name + ",  State : " + t_MapObjectState.Parent);
          m_LongPressTarget = t_HitInfo.transform.gameObject.GetComponent<MapObjectState>();          
        }
      }
    }

    if (m_LongPressTarget == null)
        return;

    var parent = m_LongPressTarget.Parent;

    // Lock Check
    if (parent == null || parent.IsStateDefault || parent.IsDecorObject == false)
        return;


    if (progress == 1f)
    {
      // Panel Open
      App.UI.Get<BuildPanel>().Open(parent);


    }
    else
    {
      var pWorldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);

      // Progress Bar Open
      LongPressPanel t_LongPressPanel = App.UI.Get<LongPressPanel>();
      // The panel is requested with this controller as the caller and released with 0 in
      // OnTouchEnd.
      t_LongPressPanel.Require(this, 1);

      mousePos.z = m_LongPressTarget.transform.position.z;

      t_LongPressPanel.UpdatePosition(pWorldPos);
      t_LongPressPanel.Progress = progress;

      if (progress >= 1f)
        App.UI.Get<LongPressPanel>().Require(this, 0);
    }
  }

  private void OnTouchEnd()
  {
    App.UI.Get<LongPressPanel>().Require(this, 0);
    // Clearing the target lets the next press pick a fresh object.
    m_LongPressTarget = null;
  }

  public void SetActiveUserInteraction(bool value)
  {
    // The flag changes only while this object is active in the hierarchy; scrolling is toggled
    // either way.
    if (gameObject.activeInHierarchy)
      IsUserInteractionActive = value;

    if (CameraTouchControl != null)
      CameraTouchControl.IsScrollActive = value;
  }

  public GameObject GetObject(string name)
  {
    // Transform.Find accepts a slash-separated path under RootObject and returns null when nothing
    // matches.
    Transform o = RootObject.transform.Find(name);
    return o ? o.gameObject : null;
  }
}
