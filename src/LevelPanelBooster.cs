/*
 * Drives a level booster button that, once armed, launches a rocket at a board cell and applies a
 * hammer touch there. Clicks move its animator between idle and takeoff states, chosen by the
 * current clip name; arming sets IsReadyToFly, which raises the hammer-selected event. Fly records
 * the target cell and shows a marker, RunRocket spawns the rocket and starts the steering
 * coroutine, and Reset stops that coroutine and destroys the rocket. Each frame the background
 * sprites ease toward grey while armed and back toward white otherwise.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelPanelBooster : MonoBehaviour
{
  [Space(10f)]
  [Header("View")]
  public TextMeshProUGUI Text;

  [SerializeField]
  private UnityEngine.UI.Image ImageBuyIcon;

  [SerializeField]
  private bool m_IsActive;

  [SerializeField]
  private bool isReadyToFly;

  [SerializeField]
  private int m_Count;

  [SerializeField]
  private SpriteRenderer[] ImagesToTint;

  [SerializeField]
  private Image ImagesToTint2;

  [SerializeField]
  private CanvasGroup ParentCanvasGroup;
  private Animator m_Animator;

  [Space(10f)]
  [Header("VFX")]
  [SerializeField]
  private GameObject m_RocketInBox;

  [SerializeField]
  private GameObject m_RocketBoosterPrefab;

  [SerializeField]
  private GameObject m_RocketTargetFX;
  private GameObject m_Rocket;
  private Transform m_Target;
  private Cell m_CellTarget;

  [Space(10f)]
  [SerializeField]
  private ColorMatrix[] m_ColorMatrixes;
  private Coroutine m_RocketFlyCoroutine;
  private const string ANIMATOR_FILL = "Fill";
  private const string ANIMATOR_TAKEOFF = "TakeOff";
  private const string ANIMATOR_IDLE = "Idle";
  private const string ANIMATOR_FLY = "Fly";
  /// <summary>
  /// Each frame a tinted colour covers one tenth of its remaining distance to its goal colour.
  /// </summary>
  private const int TINT_KOF = 10;
  private Color BACKGROUND_TINT_COLOR = new Color(0.5f, 0.5f, 0.5f, 1f);

  public Animator Animator
  {
    get { return m_Animator != null
      ? m_Animator
      : m_Animator = GetComponent<Animator>(); }
  }

  public bool IsActive
  {
    get { return m_IsActive; }
    set
    {
      m_IsActive = value;

      // An inactive booster is drawn desaturated at -0.6 on every matrix; an active one is drawn
      // at 0.
      foreach (var matrix in m_ColorMatrixes)
      {
        matrix.Saturation = m_IsActive
          ? 0.0f
          : -0.6f;
      }
    }
  }

  public bool IsEmpty
  {
    get { return Count == 0; }
  }

  public int Count
  {
    get { return m_Count; }
    set
    {
      // Negative counts clamp to 0, and every set refreshes the text, shows the buy icon only at
      // zero, and replays Fill when stock remains.
      m_Count = value <= 0
        ? 0
        : value;

      UpdateCoinsText();
    }
  }

  public bool IsReadyToFly
  {
    get { return isReadyToFly; }
    set
    {
      isReadyToFly = value;

      // Only arming raises the event; setting false raises nothing.
      if (isReadyToFly)
      {
        App.OnLevelHammerSelected.Invoke();
      }
    }
  }

  private void Update()
  {
		TintBackground();

    // Below progress 6 the booster stays inactive; from there it mirrors the parent canvas group's
    // interactable flag, assigned only on change because the setter rewrites every colour matrix.
    if (App.User.Progress >= 6)
    {
      if (IsActive != ParentCanvasGroup.interactable)
      {
        IsActive = ParentCanvasGroup.interactable;
      }
    }
    else
    {
      IsActive = false;
    }
  }

  private void OnEnable()
  {
		if (Count > 0)
		{
			Fill();
		}
	}

  public void Fill()
  {
    Animator.SetTrigger(ANIMATOR_FILL);
  }

  public void TakeOff()
  {
    Animator.SetTrigger(ANIMATOR_TAKEOFF);
    IsReadyToFly = true;
  }

  public void Idle()
  {
    Animator.SetTrigger(ANIMATOR_IDLE);
    IsReadyToFly = false;
  }

  public void Fly(Transform target, Cell cellTarget)
  {
    // The coroutine started by RunRocket reads both target fields, so Fly has to run before it.
    Animator.SetTrigger(ANIMATOR_FLY);
    IsReadyToFly = false;
    m_Target = target;
    m_CellTarget = cellTarget;
    m_RocketTargetFX.SetActive(true);
    m_RocketTargetFX.transform.position = m_Target.transform.position;
  }

  public void OnClick()
  {
    if (!IsActive)
    {
      return;
    }

    // Name of the first clip playing on layer 0; the comparisons below use these literal clip
    // names.
    var state = Animator.GetCurrentAnimatorClipInfo(0)[0].clip.name;

    App.Log(this, "state: {0}", state);

    // With stock, an Idle or Takeoff clip arms the booster; a Takeoff clip with no stock, or
    // TakeoffIdle, disarms it; any other clip leaves it unchanged.
    if ((state == ANIMATOR_IDLE && Count > 0) || (state == "Takeoff" && Count > 0))
    {
      TakeOff();
    }

    else if (state == "Takeoff" || state == "TakeoffIdle")
    {
      Idle();
    }
  }

  void TintBackground()
  {
		foreach (var image in ImagesToTint)
		{
			if (image)
			{
				image.color = GetTint(image.color);
			}
		}

		if (ImagesToTint2)
		{
			ImagesToTint2.color = GetTint(ImagesToTint2.color);
		}
	}

  private Color GetTint(Color color)
  {
    // Example, armed, starting from white: 1 + (0.5 - 1) / 10 = 0.95, then 0.905 on the next
    // frame, closing in on 0.5 geometrically.
    if (IsReadyToFly)
    {
      color += (BACKGROUND_TINT_COLOR - color) / TINT_KOF;
    }
    else
    {
      color += (Color.white - color) / TINT_KOF;
    }
    return color;
  }

  private void UpdateCoinsText()
  {
    Text.text = Count.ToString();
    ImageBuyIcon.enabled = Count == 0;

    if (Count > 0)
    {
      Fill();
    }
  }

  public void RunRocket()
  {
    var lp = App.UI.Get<LevelPanel>();

    // The rocket is parented under the LevelPanel without keeping its world transform, then placed
    // at the boxed rocket's world position and rotation.
    m_Rocket = Instantiate(m_RocketBoosterPrefab);

    m_Rocket.transform.SetParent(lp.transform, false);

    m_Rocket.transform.position = m_RocketInBox.transform.position;

    m_Rocket.transform.rotation = m_RocketInBox.transform.rotation;

    m_RocketFlyCoroutine = StartCoroutine(DoRocketFly());
  }

  public void Reset()
  {
    App.Log(this, "reset");

    // The coroutine is stopped before the rocket is destroyed so it never steers a destroyed
    // object.
    if (m_RocketFlyCoroutine != null)
    {
      StopCoroutine(m_RocketFlyCoroutine);
      m_RocketFlyCoroutine = null;
    }

    m_RocketTargetFX.SetActive(false);

    if (m_Rocket != null)
    {
      Destroy(m_Rocket);
      m_Rocket = null;
    }
  }

  private void OnDrawGizmos()
  {
    if (m_Rocket != null)
    {
      Gizmos.DrawLine(m_Target.transform.position, m_Rocket.transform.position);
    }
  }

  /// <summary>
  /// Steers at a constant speed with angles in radians kept in [0, 2π): the heading starts at 0.4π
  /// and turns clockwise (flySign -1), staying straight until 0.1 s of fixed time has passed, then
  /// turning at 4.5π rad/s if the target is farther than 4/π units.
  /// </summary>
  private IEnumerator DoRocketFly()
  {
    bool flyRotate = false;
    bool flyTune = false;

    float timerToRotate = 0.1f;
    float flyAngle = Mathf.PI*0.4f;
    float flyAngular = 0.0f;
    float flySign = -1.0f;

    while (true)
    {
      Vector2 distance = m_Target.transform.position - m_Rocket.transform.position;

      float desireAngle = Mathf.Atan2(distance.y, distance.x);

      if (desireAngle < 0.0f)
        desireAngle += Mathf.PI * 2.0f;

      float delta = desireAngle - flyAngle;

      timerToRotate -= Time.fixedDeltaTime;

      if (timerToRotate <= 0.0f && flyRotate == false && flyTune == false
          && distance.magnitude > 4.0f / Mathf.PI)
      {
        flyRotate = true;
        flyAngular = Mathf.PI*4.5f;
      }

      // Clockwise angle left to turn, wrapped into [0, 2π); for example, delta -0.5 gives 0.5, and
      // delta 0.5 gives about 5.78.
      float total = delta * flySign;

      total += 2.0f * Mathf.PI;
      total %= 2.0f * Mathf.PI;

      // Once less than π/4 of turn remains, the turn rate is recomputed a single time; with
      // distance 2 and total 0.5, x = 2 / sin 0.5 × 0.5 ≈ 2.09 and the rate becomes 9 / 2.09 ≈
      // 4.31 rad/s. At total 0, x is NaN and the x > 0 check keeps the old rate.
      if (flyRotate && flyTune == false && total < Mathf.PI*0.25f)
      {
        flyTune = true;

        float distanceM = distance.magnitude;

        float x = distanceM / 2.0f / Mathf.Sin(total) * 2.0f * total;

        if (x > 0.0f)
        {
          flyAngular = total*9.0f / x * 2.0f;
        }
      }

      // The heading snaps to the target direction when one step would overshoot; while the rate is
      // still 0 this never holds, so the heading stays fixed.
      if (Mathf.Abs(delta) < flyAngular * Time.fixedDeltaTime)
      {
        flyAngle = desireAngle;
      }
      else
      {
        flyAngle += flySign * flyAngular * Time.fixedDeltaTime;
        flyAngle += 2.0f * Mathf.PI;
        flyAngle %= 2.0f * Mathf.PI;
      }

      // The speed is 9 units per second; subtracting 90° points the sprite's up axis along the
      // heading.
      Vector2 velocity = new Vector2(Mathf.Cos(flyAngle), Mathf.Sin(flyAngle)) * 9.0f;

      m_Rocket.transform.rotation = Quaternion.AngleAxis(flyAngle*Mathf.Rad2Deg - 90.0f, Vector3.forward);

      m_Rocket.transform.position += (Vector3)velocity * Time.fixedDeltaTime;

      // The distance is measured before this step's move, and the loop ends within 0.1 units of
      // the target.
      if (distance.magnitude < 0.1f)
      {
        break;
      }

      yield return new WaitForFixedUpdate();
    }

    var rocket = m_Rocket.GetComponent<LevelPaneBoosterRocket>();
    rocket.Explode();

    m_CellTarget.Touch(TouchType.Hammer, m_CellTarget, null, null, false);

    m_RocketTargetFX.SetActive(false);

    // Clearing the handle means a later Reset does not stop a coroutine that has already finished.
    m_RocketFlyCoroutine = null;
  }
}
