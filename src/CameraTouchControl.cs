/*
 * Pans and zooms an orthographic camera from mouse and touch input, with rubber-band resistance
 * past m_ContentBounds, drag inertia, a double-tap return to the default zoom and a long-press
 * progress callback. While IsScrollActive is set, each Update runs TouchControl, ProcessDrag,
 * ProcessZoom and ClampCamera in that order. TouchControl turns input into flags and
 * m_OrthoSizeTarget. ProcessDrag moves the camera by the finger delta, ProcessZoom eases the size
 * toward the target while keeping the point under the focus fixed, and ClampCamera applies the
 * hard limit. ApplyInertia then runs in LateUpdate, and the steps pass state to each other through
 * m_LastTouchFocus, m_DragVelocity and m_OrthoSizeTarget.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Utils.General;
using UnityEngine.SceneManagement;

public class CameraTouchControl : MonoBehaviour
{
    /// <summary>
    /// Lazily caches Camera.main; Unity's null check also treats a destroyed camera as null, so a
    /// replaced main camera is picked up on the next access.
    /// </summary>
    public Camera Camera
    {
        get
        {
            if (m_Camera != null)
            {
                return m_Camera;
            }
            else
            {
                return m_Camera = Camera.main;
            }
        }
    }
    public float OrthographicSize
    {
        get
        {
            return Camera.orthographicSize;
        }
        set
        {
            Camera.orthographicSize = value;
        }
    }
    /// <summary>
    /// Screen point that drives drag and zoom: the mouse with no touches, the only touch, or the
    /// midpoint of the first two, e.g. touches at (100,200) and (300,400) give (200,300); further
    /// touches are ignored.
    /// </summary>
    public Vector3 TouchFocus
    {
        get
        {
            if (Input.touchCount == 0)
            {
                return Input.mousePosition;
            }
            else if (Input.touchCount == 1)
            {
                return Input.GetTouch(0).position;
            }
            else
            {
                return Vector2.Lerp(Input.GetTouch(0).position, Input.GetTouch(1).position, 0.5f);
            }
        }
    }


    // Private
    private Camera m_Camera;

    public bool IsScrollActive;

    [Header("Параметры zoom")]

    [SerializeField, Space(10), Range(0.1f, 10)] private float m_ZoomMinScale;
    [SerializeField, Range(0.1f, 30)] private float m_ZoomMaxScale;
    [Range(0.1f, 30)] public float ZoomDefaultScale;
    /// <summary>
    /// Lets the size pass the min and max limits by a fraction, e.g. min 2, max 10 and overflow 0.2
    /// allow 1.6 to 12 before the hard clamp in ProcessZoom.
    /// </summary>
    [SerializeField, Range(0, 1)] private float m_ZoomBoundsOverflow;

    [Header("Параметры границы")]
    [SerializeField, Space(10)] private Bounds m_ContentBounds;
    [SerializeField, Range(0, 1)] private float m_ContentBoundsOverflow;

    private float m_PixelPerUnit;

    /// <summary>
    /// Compared with Input.touchCount each frame, so that adding or lifting a finger resets
    /// m_LastTouchFocus instead of turning the midpoint jump into a drag.
    /// </summary>
    private int m_LastTouchCount;

    #region Drag
    const string m_InputMouseWheel = "Mouse ScrollWheel";

    private bool m_IsDraging;
    private bool m_IsDragPossible;

    /// <summary>
    /// World-space step of the last drag frame; after release ApplyInertia keeps applying and
    /// damping it.
    /// </summary>
    private Vector3 m_DragVelocity;
    private Vector3 m_DragStartSceenPosition;

    private Vector3 m_LastTouchFocus;

    /// <summary>
    /// Per-second rates used by ApplyInertia: at 60 fps damping removes about 4/60 (6.7%) of the
    /// velocity per frame, and the position moves by 50/60 of it.
    /// </summary>
    const float m_InertiaSmoothPositionKof = 50;
    const float m_InertiaDamp = 4;
    #endregion

    #region Zoom
    /// <summary>
    /// Wheel, pinch and the zoom coroutine write this; it may sit outside the min/max range until
    /// ProcessZoom eases it back.
    /// </summary>
    private float m_OrthoSizeTarget;
    private float m_OrthoSizeVelocity;
    private const float m_OrthoSizeDampTime = 0.1f;

    const float m_ZoomBounce = 0.2f;
    const float m_ZoomModifierKof = 0.5f;
    #endregion

    #region Timers
    /// <summary>
    /// Seconds left in which another press counts as a double tap; 0 means none is pending.
    /// </summary>
    float m_DoubleTapTimer;
    const float m_DoubleTapPossibleTime = 0.5f;

    float m_LongPressTimer;
    const float LONG_PRESS_TIME_POSSIBLE = 0.25f;
    const float LONG_PRESS_TIME_PROGRESS = 0.7f;
    const float ANIMATION_FOCUS_TO_TIME = 0.25f;
    const float ANIMATION_FOCUS_TO_ZOOM = 0.25f;

    const float ANIMATION_MIN_SMOOTH_DUMP_DELTA = 0.01f;

    private Coroutine m_ZoomCoroutine;
    private Coroutine m_FocusCoroutine;
    #endregion
    /// <summary>
    /// These start as empty lambdas, so they are invoked without null checks.
    /// </summary>
    public System.Action<float> OnLongPressProgress = x => { };
    public System.Action OnTouchEnd = () => { };
    public System.Action OnDragStarted = () => { };

    private void Start()
    {
        // Touches then also raise mouse button 0 events, which TouchControl uses to detect press,
        // hold and release for both touch and mouse.
        Input.simulateMouseWithTouches = true;
        Application.targetFrameRate = 60;

        // Without this seed the target starts at 0, and ProcessZoom would clamp it up to the
        // lowest allowed size.
        m_OrthoSizeTarget = ZoomDefaultScale;
    }

    private void Update()
    {
        // ApplyInertia in LateUpdate is not gated by this check.
        if (!IsScrollActive || Camera.transform == null)
        {
            return;
        }

        TouchControl();
        ProcessDrag();
        ProcessZoom();
        ClampCamera();
    }

    private void LateUpdate()
    {
        ApplyInertia();
    }
    
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawWireCube(m_ContentBounds.center, m_ContentBounds.size);

        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(m_ContentBounds.center, m_ContentBounds.size * (1 + m_ContentBoundsOverflow));
    }

    private void TouchControl()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // Presses over UI elements neither start a drag nor count toward a double tap.
            if (!EventSystem.current.IsPointerOverGameObject())
            {


                // A new press cancels any running FocusTo or zoom animation.
                StopAllCoroutines();

                m_IsDragPossible = true;
                

                m_DragStartSceenPosition = TouchFocus;

                // A second press within 0.5 s animates back to the default zoom; the timer is
                // re-armed right after, so a third quick press triggers it again.
                if (m_DoubleTapTimer > 0)
                {
                    FocusZoomToDefault();
                    m_DoubleTapTimer = 0;
                }

                m_DoubleTapTimer = m_DoubleTapPossibleTime;
            }
        }
        


        if (Input.GetMouseButton(0) && m_IsDragPossible && !m_IsDraging)
        {
            m_LongPressTimer += Time.unscaledDeltaTime;

            //  Если зажатие прошло время, с которого анимация приближения к касанию становиться доступной.
            if (m_LongPressTimer > LONG_PRESS_TIME_POSSIBLE)
            {
                // Maps 0.25–0.7 s of holding to 0–1, e.g. 0.475 s gives 0.5; the frame crossing
                // 0.7 s may first report slightly above 1, e.g. 0.71 s gives about 1.02, before
                // the exact 1.
                OnLongPressProgress((m_LongPressTimer - LONG_PRESS_TIME_POSSIBLE) / (LONG_PRESS_TIME_PROGRESS - LONG_PRESS_TIME_POSSIBLE));

                //  Время после которого анимация закачивается.
                if (m_LongPressTimer > LONG_PRESS_TIME_PROGRESS)
                {
                    OnLongPressProgress(1);
                    m_LongPressTimer = 0;
                    // A completed long press disables dragging for the rest of this press.
                    m_IsDragPossible = false;
                }
            }
        }

        if (m_DoubleTapTimer > 0)
        {
            m_DoubleTapTimer -= Time.unscaledDeltaTime;
        }

        if (Input.GetMouseButtonUp(0))
        {
            // m_DragVelocity is left as is so ApplyInertia carries the movement on after release.
            m_IsDragPossible = false;
            m_IsDraging = false;
            m_LongPressTimer = 0;

            OnTouchEnd();
        }

        if (m_IsDragPossible && !m_IsDraging)
        {
            m_DragVelocity = Vector2.zero;
            var d = m_DragStartSceenPosition - TouchFocus;
            // A drag starts only past a hundredth of the screen width; Screen.width / 100 is
            // integer division, e.g. 1080 and 1099 pixels both give 10.
            if (d.magnitude > Screen.width / 100)
            {
                OnDragStarted();
                m_LongPressTimer = 0;
                m_DoubleTapTimer = 0;
                m_IsDraging = true;

                // Syncing here makes the first ProcessDrag, later this frame, move by zero instead
                // of by the whole threshold distance.
                m_LastTouchFocus = TouchFocus;
            }
        }

        float mouseWheel = Input.GetAxis(m_InputMouseWheel);
        if (mouseWheel != 0)
        {
            m_DoubleTapTimer = 0;
            m_DragVelocity = Vector2.zero;

            // Positive wheel input enlarges the orthographic size, showing more of the world.
            m_OrthoSizeTarget += mouseWheel * 2;
        }

        if (m_LastTouchCount != Input.touchCount)
        {
            m_LastTouchFocus = TouchFocus;
        }

        m_LastTouchCount = Input.touchCount;

        //  Перемещение двумя пальцами. Регулировка зума.
        if (Input.touchCount == 2)
        {
            var touchZero = Input.GetTouch(0);
            // A pinch is handled only when both of the first two touches moved this frame.
            if (touchZero.phase == TouchPhase.Moved)
            {

                var touchOne = Input.GetTouch(1);
                if (touchOne.phase == TouchPhase.Moved)
                {
                    m_DoubleTapTimer = 0;
                    m_DragVelocity = Vector2.zero;

                    // Find the position in the previous frame of each touch.
                    var touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
                    var touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

                    // Find the magnitude of the vector (the distance) between the touches in each frame.
                    var prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
                    var touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

                    // Get offset value.
                    var deltaMagnitudeDiff = (touchZero.deltaPosition - touchOne.deltaPosition).magnitude * m_OrthoSizeDampTime;

                    // The step is the length of the difference of the two finger deltas times 0.1
                    // times 0.5, e.g. fingers moving 10 px apart in opposite directions give 20 *
                    // 0.05 = 1; relative motion under 4 px stays within the 0.2 threshold and is
                    // ignored.
                    deltaMagnitudeDiff *= m_ZoomModifierKof;

                    // Fingers closing enlarge the size and spreading shrinks it.
                    if (Mathf.Abs(deltaMagnitudeDiff) > m_ZoomBounce) //OnScale
                    {
                        // ... change the orthographic size based on the change in distance between the touches.
                        if (prevTouchDeltaMag > touchDeltaMag)
                        {
                            m_OrthoSizeTarget += deltaMagnitudeDiff;
                        }

                        // ... change the orthographic size based on the change in distance between the touches.
                        if (prevTouchDeltaMag < touchDeltaMag)
                        {
                            m_OrthoSizeTarget -= deltaMagnitudeDiff;
                        }
                    }
                }
            }
        }
    }

    private void ProcessDrag()
    {
        if (!m_IsDraging)
        {
            return;
        }
        m_PixelPerUnit = UnityUtils.PixelsPerUnit(Camera);
        // Dividing by pixels per world unit converts the screen delta to world units, and the
        // reversed sign makes the content follow the finger.
        m_DragVelocity = (m_LastTouchFocus - TouchFocus) / m_PixelPerUnit;

        var result = CalculateBoundsOffset(Camera.transform.position + m_DragVelocity);

        Vector3 effect = result;
        effect /= CalculateMaxOffset();
        // The overshoot the move would cause becomes a 0–1 fraction of CalculateMaxOffset per
        // axis; after UnityUtils.RubberKof, the step on that axis is scaled by one minus the
        // result.
        effect = new Vector3(Mathf.Clamp01(Mathf.Abs(effect.x)), Mathf.Clamp01(Mathf.Abs(effect.y)), 0);

        effect = new Vector3(UnityUtils.RubberKof(effect.x), UnityUtils.RubberKof(effect.y), 0);

        var delta = new Vector3(m_DragVelocity.x * (1 - effect.x), m_DragVelocity.y * (1 - effect.y), 0);

        // m_DragVelocity keeps the unscaled step for ApplyInertia.
        Camera.transform.position += delta;
        //  Обновление драг позиции.
        m_LastTouchFocus = TouchFocus;
    }

    private void ProcessZoom()
    {
        if (IsScrollActive == false)
        {
            return;
        }
        // Focus world points are taken before the size changes so the zoom can be anchored to
        // them.
        var prevoiusWorldPos = Camera.ScreenToWorldPoint(m_LastTouchFocus);
        var currentWorldPos = Camera.ScreenToWorldPoint(TouchFocus);

        // Only while nothing is held does the target move 20% of the way back to the limit each
        // frame, e.g. max 10 and target 12 give 11.6, then 11.28.
        if (m_IsDraging == false && Input.touchCount == 0)
        {
            if (m_OrthoSizeTarget > m_ZoomMaxScale)
            {
                m_OrthoSizeTarget = Mathf.Lerp(m_OrthoSizeTarget, m_ZoomMaxScale, m_ZoomBounce);
            }
            else
            if (m_OrthoSizeTarget < m_ZoomMinScale)
            {
                m_OrthoSizeTarget = Mathf.Lerp(m_OrthoSizeTarget, m_ZoomMinScale, m_ZoomBounce);
            }
        }

        // m_OrthoSizeVelocity carries SmoothDamp's state between frames.
        Camera.orthographicSize = Mathf.SmoothDamp(OrthographicSize, m_OrthoSizeTarget, ref m_OrthoSizeVelocity, m_OrthoSizeDampTime);

        //  Позволяем таргету выйти за границы, для поиска минимального и максимального.
        m_OrthoSizeTarget = Mathf.Clamp(m_OrthoSizeTarget, m_ZoomMinScale * (1 - m_ZoomBoundsOverflow), m_ZoomMaxScale * (1 + m_ZoomBoundsOverflow));
        Camera.orthographicSize = Mathf.Clamp(OrthographicSize, m_ZoomMinScale * (1 - m_ZoomBoundsOverflow), m_ZoomMaxScale * (1 + m_ZoomBoundsOverflow));

        var currentWorldPosAfterCameraTransform = Camera.ScreenToWorldPoint(TouchFocus);

        // The stored focus is reprojected at the new size so the next drag delta is measured in
        // the rescaled view.
        m_LastTouchFocus = Camera.WorldToScreenPoint(prevoiusWorldPos);
        // Moving by the shift of the world point under the focus keeps it fixed: camera at x 0,
        // focus on world x 5, size 10 to 5 makes that point 2.5, the camera moves 2.5 and x 5 is
        // under the focus again.
        Camera.transform.Translate(currentWorldPos - currentWorldPosAfterCameraTransform);
    }

    private void ApplyInertia()
    {
        if (m_IsDraging)
        {
            return;
        }

        Vector3 result = CalculateBoundsOffset(Camera.transform.position + m_DragVelocity);

        if (result != Vector3.zero)
        {

            // If the next step would leave the bounds, the velocity gets UnityUtils.RubberDelta of
            // the overshoot minus the overshoot itself.
            var offset = CalculateMaxOffset();
            //  Добавление отскока по соприкосновению с границей.
            Vector3 pushForce = new Vector3(UnityUtils.RubberDelta(result.x, offset.x),
                                            UnityUtils.RubberDelta(result.y, offset.y));

            //  Направление инерции.
            m_DragVelocity += pushForce - result;
        }

        //  Торможение инерции.
        m_DragVelocity = Vector3.Lerp(m_DragVelocity, Vector3.zero, m_InertiaDamp * Time.unscaledDeltaTime);

        // Lerp clamps its factor to 1, so at 50 fps or lower the whole velocity is applied each
        // frame.
        Camera.transform.position = Vector3.Lerp(Camera.transform.position, Camera.transform.position + m_DragVelocity, m_InertiaSmoothPositionKof * Time.unscaledDeltaTime);
    }

    //  Если вернуть значение вектора не будет отталкивания.
    public Vector2 CalculateBoundsOffset(Vector3 camPosition)
    {
        return CalculateBoundsOffset(camPosition, OrthographicSize);
    }

    //  Возвращает значения выхода камеры за границы карты.
    public Vector2 CalculateBoundsOffset(Vector3 camPosition, float ortoSize)
    {
        // Returns the signed per-axis overshoot of the view rectangle, 2 * size * aspect by 2 *
        // size: positive past max, negative past min, zero inside. For example, bounds x -10..10,
        // size 5, aspect 2 and camera x 3 give a view of 3±10, so x = 3.
        var result = Vector2.zero;
        if (Camera == null)
        {
            return result;
        }

        Vector2 borderMin = m_ContentBounds.min;
        Vector2 borderMax = m_ContentBounds.max;

        float offsetX = ortoSize * Camera.aspect * 2;
        float offsetY = ortoSize * 2;

        var bound = new Bounds(camPosition, new Vector2(offsetX, offsetY));

        // Max is tested first, so a view wider than the bounds reports only its overshoot past
        // max.
        if (bound.max.x > borderMax.x)
        {
            result.x = bound.max.x - borderMax.x;
        }
        else if (bound.min.x < borderMin.x)
        {
            result.x = bound.min.x - borderMin.x;
        }

        if (bound.max.y > borderMax.y)
        {
            result.y = bound.max.y - borderMax.y;
        }
        else if (bound.min.y < borderMin.y)
        {
            result.y = bound.min.y - borderMin.y;
        }

        return result;
    }

    private Vector2 CalculateMaxOffset()
    {
        // Measured from max only, e.g. max (20,10) with overflow 0.1 gives (2,1), used as the
        // allowance on both sides.
        return (m_ContentBounds.max * (1 + m_ContentBoundsOverflow)) - m_ContentBounds.max;
    }

    private void ClampCamera()
    {
        var offset = CalculateMaxOffset();

        float camHeight = OrthographicSize;
        float camWidth = OrthographicSize * Camera.aspect;

        // Keeps the view edges inside the bounds widened by CalculateMaxOffset, e.g. bounds x
        // -10..10, half-width 4 and offset 2 allow x from -8 to 8.
        float x = Mathf.Clamp(Camera.transform.position.x, m_ContentBounds.min.x + camWidth - offset.x, m_ContentBounds.max.x - camWidth + offset.x);
        float y = Mathf.Clamp(Camera.transform.position.y, m_ContentBounds.min.y + camHeight - offset.y, m_ContentBounds.max.y - camHeight + offset.y);


        Camera.transform.position = new Vector3(x, y, Camera.transform.position.z);
    }

    //  Вернуть стартовый зум.
    public void ResetZoomToDefault()
    {
        // Only sets the target; ProcessZoom smooths toward it anchored on the focus.
        m_OrthoSizeTarget = ZoomDefaultScale;
    }

    //  Анимированный зум.
    public void FocusZoomToDefault()
    {
        // -1 selects ANIMATION_FOCUS_TO_ZOOM as the smoothing time.
        FocusZoomToDefault(-1);
    }

    public void FocusZoomToDefault(float time)
    {
        if (m_ZoomCoroutine != null)
        {
            StopCoroutine(m_ZoomCoroutine);
        }

        m_ZoomCoroutine = StartCoroutine(FocusZoomCoroutine(ZoomDefaultScale, time));
    }

    public void ZoomTo()
    {
    }

    //  Анимированный переход к точке.
    public void FocusTo(Vector3 point)
    {
        FocusTo(point, -1);
    }

    public void FocusTo(Vector3 point, float time)
    {
        if (m_FocusCoroutine != null)
        {
            StopCoroutine(m_FocusCoroutine);
        }

        m_FocusCoroutine = StartCoroutine(FocusToCoroutine(point, time));
    }

    IEnumerator FocusToCoroutine(Vector3 point, float time)
    {
        Vector3 velocity = Vector3.zero;
        // The destination keeps the camera's z and is pulled back by its overshoot at the default
        // size, not the current one.
        point.z = Camera.transform.position.z;
        var offset = CalculateBoundsOffset(point, ZoomDefaultScale);
        point -= (Vector3)offset;
        // time is SmoothDamp's smoothing time, not a fixed duration; the loop ends within 0.01
        // units.
        time = time < 0 ? ANIMATION_FOCUS_TO_TIME : time;

        while ((Camera.transform.position - point).magnitude > ANIMATION_MIN_SMOOTH_DUMP_DELTA)
        {

            Camera.transform.position = Vector3.SmoothDamp(Camera.transform.position, point, ref velocity, time);
            yield return null;
        }
    }

    IEnumerator FocusZoomCoroutine(float value, float time)
    {
        float velocity = 0;
        time = time < 0 ? ANIMATION_FOCUS_TO_ZOOM : time;

        while (Mathf.Abs(OrthographicSize - value) > ANIMATION_MIN_SMOOTH_DUMP_DELTA)
        {
            OrthographicSize = Mathf.SmoothDamp(OrthographicSize, value, ref velocity, time);

            //  Защита рывков камеры при смене точки фокуса по середине зума.
            m_OrthoSizeTarget = OrthographicSize;
            // While suspended the target equals the animated size, so ProcessZoom doesn't pull
            // against it, and a stopped coroutine leaves the camera where it is; on resume the
            // target returns to value, which it keeps when the loop ends.
            yield return null;

            m_OrthoSizeTarget = value;
        }
    }
}
