/*
 * Sizes, scales and places its RectTransform so a panel of the design size fits the camera's
 * screen area or a padded safe area, with pixel-art edges kept on whole pixels. Any event that may
 * change the result sets dirty. Update then finds the outermost dirty UIScaler among this object
 * and its ancestors and recomputes it together with every UIScaler beneath it. HandleSelf picks
 * the area, adjusts the design size, chooses an inner or outer fit, converts the aligned corner
 * into the parent's local space and writes anchors, pivot, size, scale and position. It stays
 * dirty and retries on the next frame when it has no canvas camera or a result is not finite.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;

/// <summary>
/// Скейлер UI для pixel-art стиля.
/// </summary>
[RequireComponent(typeof(RectTransform))]
[ExecuteAlways]
public class UIScaler : MonoBehaviour
{
    [SerializeField]
    private Vector2 size = new Vector2(1920, 1080);

    [SerializeField]
    private PivotPresets Align = PivotPresets.MiddleCenter;

    public bool VariableAspect = true;

    private enum FillBounds
    {
        Fullscreen,
        SafeArea
    }

    [SerializeField]
    [LabelText("Fill Bounds")]
    private FillBounds bounds = FillBounds.Fullscreen;

    [ShowIf("bounds", FillBounds.SafeArea)]
    [SerializeField]
    private float minPaddingLeft = 50f;

    [ShowIf("bounds", FillBounds.SafeArea)]
    [SerializeField]
    private float minPaddingBottom = 50f;

    [ShowIf("bounds", FillBounds.SafeArea)]
    [SerializeField]
    private float minPaddingTop = 30f;

    [ShowIf("bounds", FillBounds.SafeArea)]
    [SerializeField]
    private float minPaddingRight = 50f;


    private enum FillMode
    {
        Inner,
        Outer
    }

    [SerializeField]
    [LabelText("Fill Mode")]
    private FillMode mode = FillMode.Inner;

    [ShowIf("VariableAspect")]
    [Range(1, 3)]
    [LabelText("Min")]
    public float AspectMin = 1f;

    [ShowIf("VariableAspect")]
    [Range(1, 3)]
    [LabelText("Max")]
    public float AspectMax = 3f;

    private bool dirty = false;
    private DeviceOrientation lastOrientation;
    /// <summary>
    /// Marks the RectTransform as driven, so its properties are controlled by this script instead
    /// of being edited by hand.
    /// </summary>
    DrivenRectTransformTracker tracker = new DrivenRectTransformTracker();

    /// <summary>
    /// Получение безопасной области для текущей камеры.
    /// </summary>
    private Rect GetSafeArea(Camera camera)
    {
        // In the editor, a Game view of exactly 2436×1125 uses a fixed safe rect instead of
        // Screen.safeArea.
        bool isIphone = Screen.width == 2436 && Screen.height == 1125;
        Rect area;
        if (Application.isEditor && isIphone)
        {
            area = new Rect(132, 63, 2172, 1062);
        }
        else
        {
            area = Screen.safeArea;
        }
        
        // Each edge keeps at least its minimum padding: a safe area starting at x = 0 gives left =
        // minPaddingLeft = 50, while an inset of 132 stays 132.
        float left = Mathf.Max(minPaddingLeft, area.xMin);
        float bottom = Mathf.Max(minPaddingBottom, area.yMin);
        float right = Mathf.Max(minPaddingRight, Screen.width - area.xMax);
        float top = Mathf.Max(minPaddingTop, Screen.height - area.yMax);

        return Rect.MinMaxRect(left, bottom, Screen.width - right, Screen.height - top);
    }

    /// <summary>
    /// Получение размера области экрана.
    /// </summary>
    private static Rect GetScreenArea(Camera camera)
    {
        return new Rect(0f, 0f, camera.pixelWidth, camera.pixelHeight);
    }

    private void OnEnable()
    {
        dirty = true;
        tracker.Add(this, GetComponent<RectTransform>(), DrivenTransformProperties.All);
    }

    private void OnDisable()
    {
        dirty = true;
        // The tracker is cleared only when the component is disabled while its GameObject stays
        // active.
        if (gameObject.activeSelf)
        {
            tracker.Clear();
        }
    }

    private void Start()
    {
        dirty = true;
    }

    private void OnValidate()
    {
        dirty = true;
    }

    private void Update()
    {
        // A device rotation forces a recompute.
        if (Input.deviceOrientation != lastOrientation)
        {
            lastOrientation = Input.deviceOrientation;
            dirty = true;
        }

        Handle();
    }

    public void Handle()
    {
        if (!dirty)
        {
            return;
        }

        UIScaler topmost = GetTopmostDirty();
        if (topmost != null)
        {
            topmost.HandleRecursive();
        }
    }

    /// <summary>
    /// Найти скейлер с самым нижним уровнем вложенности, у которого dirty=true.
    /// </summary>
    private UIScaler GetTopmostDirty()
    {
        UIScaler result = null;
        // The loop walks up to the root and overwrites result at each dirty scaler, so the
        // farthest dirty ancestor wins, not the nearest.
        for (Transform t = transform; t != null; t = t.parent)
        {
            UIScaler uiscaler = t.GetComponent<UIScaler>();
            if (uiscaler != null)
            {
                if (uiscaler.dirty)
                {
                    result = uiscaler;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Пересчитать transfrom в дочерних элементах.
    /// </summary>
    private void HandleRecursive()
    {
        // The list includes this scaler and inactive children; each is forced dirty so it
        // recomputes even if it was clean.
        UIScaler[] children = GetComponentsInChildren<UIScaler>(true);
        foreach (UIScaler child in children)
        {
            child.dirty = true;
            child.HandleSelf();
        }
    }

    /// <summary>
    /// Пересчитать transform.
    /// </summary>
    private void HandleSelf()
    {
        if (!dirty)
        {
            return;
        }
        
        Canvas canvas = GetComponentInParent<Canvas>(); // child + parents
        if (canvas == null)
        {
            return;
        }

        // A canvas without a worldCamera leaves the scaler dirty, so it retries every frame.
        Camera camera = canvas.worldCamera;
        if (camera == null)
        {
            return;
        }

        Rect safeArea = GetSafeArea(camera);
        Rect screenArea = GetScreenArea(camera);
        Rect area = (bounds == FillBounds.SafeArea)
            ? safeArea
            : screenArea;

        RectTransform rectTransform = GetComponent<RectTransform>();
        Vector2 size = this.size;
        if (bounds == FillBounds.SafeArea)
        {
            // The design size shrinks by the pixels the safe area removes, e.g. a design width of
            // 1920 on a 2000-wide screen with an 1800-wide safe area becomes 1720.
            size = new Vector2(
                size.x - (screenArea.width - safeArea.width),
                size.y - (screenArea.height - safeArea.height));
        }

        if (VariableAspect)
        {
            // Width is rebuilt from the design height and the area's aspect, clamped to
            // AspectMin..AspectMax: a 2400×1000 area gives 2.4, so a height of 1080 yields
            // 2592×1080.
            var targetAspect = Mathf.Clamp(area.width / area.height, AspectMin, AspectMax);
            size = new Vector2(size.y * targetAspect, size.y);

            // Если сделать это, то не будет проблем с появлением размытия на краях экрана.
            // Связана с тем, что при росте разрешения, получаются нецелые значения.
            var pixelsPerUnit = camera.pixelHeight / (camera.orthographicSize * 2);
            // Rounds to whole pixels at pixelHeight / (orthographicSize * 2) per unit; with 1080
            // pixels and size 5 that is 108.
            size.x = Mathf.Round(size.x * pixelsPerUnit) / pixelsPerUnit;
            size.y = Mathf.Round(size.y * pixelsPerUnit) / pixelsPerUnit;
        }

        // Dividing by the parent's world scale makes the element's world scale equal the canvas
        // scale times scale, whatever scaling lies between them.
        Vector3 parentCanvasScale = canvas.transform.lossyScale;
        parentCanvasScale.x /= transform.parent.lossyScale.x;
        parentCanvasScale.y /= transform.parent.lossyScale.y;
        parentCanvasScale.z = 1;

        // Какие размеры может занять элемент.
        float scaleWidth = area.width / size.x;
        float scaleHeight = area.height / size.y;
        // Inner fits the whole panel inside the area, Outer covers it: for a 2400×1000 area and a
        // 1920×1080 size, width gives 1.25 and height about 0.926, so Inner takes 0.926 and Outer
        // takes 1.25.
        float scale = mode == FillMode.Inner
            ? Math.Min(scaleWidth, scaleHeight)
            : Math.Max(scaleWidth, scaleHeight);
        Vector3 finalScale = parentCanvasScale * scale;
        finalScale.z = 1;

        // GetK splits the leftover space by alignment, and the result is the panel's bottom-left
        // corner, matching the zero pivot set below; MiddleCenter with 622 px left over puts the
        // corner 311 px in.
        Vector2 center = area.position + (area.size - size * scale) * GetK(Align);

        Vector2 localPositionVector2 = new Vector2(float.NaN, float.NaN);
        var parentRectTransform = transform.parent.GetComponent<RectTransform>();
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRectTransform, center, camera,
            out localPositionVector2);
        
        // IsNaN also rejects infinities, which appear when the area or the size is zero.
        bool validTransform = !IsNaN(size) && !IsNaN(finalScale) && !IsNaN(localPositionVector2);

        if (!validTransform)
        {
            return;
        }

        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.zero;
        rectTransform.pivot = Vector2.zero;
        rectTransform.sizeDelta = size;
        transform.localScale = finalScale;
        transform.localPosition = localPositionVector2;

        // Cleared only after a successful write, so every early return above leaves the scaler to
        // retry.
        dirty = false;
    }

    /// <summary>
    /// Получение смещения при выравнивании.
    /// </summary>
    private Vector2 GetK(PivotPresets pivot)
    {
        if (pivot == PivotPresets.TopLeft)
            return new Vector2(0.0f, 1f);
        if (pivot == PivotPresets.TopCenter)
            return new Vector2(0.5f, 1f);
        if (pivot == PivotPresets.TopRight)
            return new Vector2(1f, 1f);
        if (pivot == PivotPresets.MiddleLeft)
            return new Vector2(0.0f, 0.5f);
        if (pivot == PivotPresets.MiddleCenter)
            return new Vector2(0.5f, 0.5f);
        if (pivot == PivotPresets.MiddleRight)
            return new Vector2(1f, 0.5f);
        if (pivot == PivotPresets.BottomLeft)
            return new Vector2(0.0f, 0.0f);
        if (pivot == PivotPresets.BottomCenter)
            return new Vector2(0.5f, 0.0f);
        if (pivot == PivotPresets.BottomRight)
            return new Vector2(1f, 0.0f);
        // Any other preset throws.
        throw new Exception();
    }

    private static bool IsNaN(Vector2 v)
    {
        return float.IsNaN(v.x) || float.IsInfinity(v.x) || float.IsNaN(v.y) || float.IsInfinity(v.y);
    }
}
