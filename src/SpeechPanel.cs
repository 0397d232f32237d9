/*
 * Shows a speech bubble that follows a world Transform, keeps itself inside the parent rect and
 * pushes itself off active obstacle rects. An arrow image points at the target. Each active frame,
 * Update runs these steps in a fixed order: follow the target, clamp to the borders, resolve
 * obstacles, place the arrow. Clamping and obstacle handling run only when holdWithinCamera is
 * set. Show scales the bubble up from zero and can schedule an automatic Hide. Hide shrinks and
 * drops the bubble, deactivates it once the tween finishes, and clears the target.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class SpeechPanel : BasePanel {
  [Serializable]
  public class View {
    [SerializeField] public Image image;
    [SerializeField] public Image imageArrow;
    [SerializeField] public TextMeshProUGUI text;

    [SerializeField] public List<RectTransform> obstacles;
  }

  [Serializable]
  public class Data {

    [SerializeField] public bool isActive;
    [SerializeField] public Transform target;
    [SerializeField] public Vector3 targetOffset;

    [SerializeField] public bool holdWithinCamera;

    /// <summary>
    /// ARROW_Y_BOTTOM is the arrow's vertical anchored offset from the bubble edge, used above and
    /// below the bubble.
    /// </summary>
    public const float ARROW_Y_BOTTOM = 2.9f;
  }

  [SerializeField] public View view;
  [SerializeField] public Data data;

  Vector2 parentSize;

  void Start() {
    // The parent size is read only once here, so the border and hit maths use the parent size from
    // Start.
    parentSize = transform.parent.GetComponent<RectTransform>().sizeDelta;
  }

  void Update() {
    if (data.isActive) {
      if (data.target != null)
        FollowTarget();
      if (data.holdWithinCamera) {
        CheckCrossedBorders();
        CheckObstacles();
      }

      // The arrow is placed after clamping and obstacle pushes, so it points from the bubble's
      // final position.
      if (data.target != null)
        FollowArrowToTarget();

      // z is forced to 0 after the world-space follow, which keeps the bubble flat on the canvas
      // plane.
      var t = transform.localPosition;
      t.z = 0;
      transform.localPosition = t;
    }
  }

  void FollowTarget() {
    transform.position = data.target.position + data.targetOffset;
  }

  void FollowArrowToTarget() {
    var imageArrowRect = view.imageArrow.rectTransform;
    view.imageArrow.transform.position = data.target.transform.position;

    // The arrow's anchored x is clamped to the bubble's half width, minus 1.1 arrow widths.
    // Example: width 400 gives a limit of 200, and a 20-wide arrow gives a margin of 22. An x of
    // 250 becomes 178.
    var maxSpaceToSideOfSpeechBlock = GetComponent<RectTransform>().sizeDelta.x / 2;
    var extraOverflowX = view.imageArrow.GetComponent<RectTransform>().sizeDelta.x * 1.1f;

    if (imageArrowRect.anchoredPosition.x > maxSpaceToSideOfSpeechBlock) {
      imageArrowRect.anchoredPosition = new Vector2(maxSpaceToSideOfSpeechBlock - extraOverflowX, 0);
    }
    if (imageArrowRect.anchoredPosition.x < -maxSpaceToSideOfSpeechBlock) {
      imageArrowRect.anchoredPosition = new Vector2(-maxSpaceToSideOfSpeechBlock + extraOverflowX, 0);
    }

    var localAchor = imageArrowRect.anchoredPosition;
    //переключением на противоположный угол нужно для анимации
    if (view.image.transform.position.y > data.target.position.y) {
      imageArrowRect.SetAnchor(AnchorPresets.BottomCenter);
      imageArrowRect.anchoredPosition = new Vector2(localAchor.x, -Data.ARROW_Y_BOTTOM);
      imageArrowRect.rotation = Quaternion.Euler(0, 0, 90);
    }
    // If the bubble and target have exactly the same y, neither branch runs and the arrow keeps
    // its previous anchor.
    if (view.image.transform.position.y < data.target.position.y) {
      imageArrowRect.SetAnchor(AnchorPresets.TopCenter);
      imageArrowRect.anchoredPosition = new Vector2(localAchor.x, Data.ARROW_Y_BOTTOM);
      imageArrowRect.rotation = Quaternion.Euler(0, 0, -90);
    }
  }

  void CheckObstacles() {
    // Each active obstacle's push is applied in turn, so later obstacles see the position already
    // moved by earlier ones.
    foreach (var obstacle in view.obstacles) {
      if (obstacle.gameObject.activeInHierarchy)
        rectTransform.localPosition -= (Vector3) HitTest(rectTransform, obstacle);
    }
  }

  Vector2 HitTest(RectTransform a, RectTransform b) {
    // This is an axis-aligned overlap test on local centres (localPosition plus rect.center) and
    // sizeDelta. Rects that only touch count as not overlapping and return zero.
    if (a.transform.localPosition.x + a.rect.center.x + a.sizeDelta.x / 2 > b.transform.localPosition.x + b.rect.center.x - b.sizeDelta.x / 2 &&
      a.transform.localPosition.x + a.rect.center.x - a.sizeDelta.x / 2 < b.transform.localPosition.x + b.rect.center.x + b.sizeDelta.x / 2 &&
      a.transform.localPosition.y + a.rect.center.y + a.sizeDelta.y / 2 > b.transform.localPosition.y + b.rect.center.y - b.sizeDelta.y / 2 &&
      a.transform.localPosition.y + a.rect.center.y - a.sizeDelta.y / 2 < b.transform.localPosition.y + b.rect.center.y + b.sizeDelta.y / 2) {

      var aPos = (Vector2) a.transform.localPosition + a.rect.center + (parentSize / 2);
      var bPos = (Vector2) b.transform.localPosition + b.rect.center + (parentSize / 2);

      // right overlap distance 
      float xOverlapL = aPos.x + a.sizeDelta.x / 2 - (bPos.x - b.sizeDelta.x / 2);
      // left overlap distance 
      float xOverlapR = aPos.x - a.sizeDelta.x / 2 - (bPos.x + b.sizeDelta.x / 2);

      // top overlap distance 
      float yOverlapU = aPos.y - a.sizeDelta.y / 2 - (bPos.y + b.sizeDelta.y / 2);
      // bottom overlap distance 
      float yOverlapD = aPos.y + a.sizeDelta.y / 2 - (bPos.y - b.sizeDelta.y / 2);

      // A vertical escape that would push the bubble past the borders is ruled out by setting it
      // to MaxValue, so the other vertical side or a horizontal move wins.
      if (CheckCrossedBorders(rectTransform.anchoredPosition - new Vector2(rectTransform.localPosition.x, yOverlapU), false)) {
        yOverlapU = float.MaxValue;
      }
      if (CheckCrossedBorders(rectTransform.anchoredPosition - new Vector2(rectTransform.localPosition.x, yOverlapD), false)) {
        yOverlapD = float.MaxValue;
      }

      // The smaller-magnitude candidate is chosen on each axis, then the axis with the smaller
      // move. Example: x candidates 30 and -170 give 30, and y candidates -150 and 50 give 50. The
      // result is (30, 0), which CheckObstacles subtracts.
      float yOverlap = Math.Abs(yOverlapU) > Math.Abs(yOverlapD) ? yOverlapD : yOverlapU;
      float xOverlap = Math.Abs(xOverlapL) > Math.Abs(xOverlapR) ? xOverlapR : xOverlapL;
      if (Math.Abs(xOverlap) > Math.Abs(yOverlap)) {

        return new Vector2(0, yOverlap);
      }

      return new Vector2(xOverlap, 0);
    }
    return Vector2.zero;
  }

  bool CheckCrossedBorders(Vector2 aPos = default(Vector2), bool applyPos = true) {
    var rt = view.image.rectTransform;
    var size = rt.sizeDelta;
    // A zero aPos means the image's current position, so the origin itself cannot be passed
    // explicitly.
    if (aPos == Vector2.zero)
      aPos = rt.anchoredPosition;

    var initAnchoredPos = aPos;
    var borderOffset = 0.99f;
    // Borders are 99% of the parent's half size. Example: a parent 1000 wide and an image 200 wide
    // give a border of 495. An x of 450 is moved to 395 and the method returns true.
    var borderX = (parentSize.x / 2f) * borderOffset;
    var borderY = (parentSize.y / 2f) * borderOffset;
    var halfSizeX = size.x / 2f;
    var halfSizeY = size.y / 2f;

    if (aPos.x + halfSizeX > borderX) {
      aPos.x = borderX - halfSizeX;
    }
    if (aPos.x - halfSizeX < -borderX) {
      aPos.x = -borderX + halfSizeX;
    }
    if (aPos.y + halfSizeY > borderY) {
      aPos.y = borderY - halfSizeY;
    }
    if (aPos.y - halfSizeY < -borderY) {
      aPos.y = -borderY + halfSizeY;
    }
    if (applyPos)
      rt.anchoredPosition = aPos;

    return aPos != initAnchoredPos;
  }

  public void SetFollowTarget(Transform target, Vector3 offset = default(Vector3)) {
    // A zero offset is replaced by 2.3 units up, so an exact zero offset cannot be set.
    if (offset == Vector3.zero)
      offset = new Vector3(0, 2.3f);

    data.target = target;
    data.targetOffset = offset;
    FollowTarget();
  }

  public void Show(string text, float autoDestroyAfterSecons = -1) {
    SetVisible(true);
    view.text.text = text;
    const float durationY = 0.25f;
    const float durationX = durationY * 1.2f;
    transform.localScale = Vector3.zero;
    // The Y scale finishes in 0.25 s and the X scale in 0.3 s, which gives the staggered pop.
    transform.DOKill();
    transform.DOScaleY(1, durationY).SetEase(Ease.OutBack);
    transform.DOScaleX(1, durationX).SetEase(Ease.OutBack);

    if (autoDestroyAfterSecons > 0) {
      // The delayed hide targets the transform, so a later Show or Hide kills it.
      DOVirtual.DelayedCall(autoDestroyAfterSecons, Hide).SetTarget(transform);
    }
    // The layout is rebuilt at once so the bubble size matches the new text in this frame.
    LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
  }

  public void Hide() {
    const float durationY = 0.1f;
    const float durationX = durationY * 1.2f;
    transform.DOKill();
    transform.DOMoveY(transform.position.y - 0.5f, durationX);
    transform.DOScaleY(0, durationY).SetEase(Ease.InSine);
    // Deactivation hangs on the X tween, the longer of the two at 0.12 s, so the object stays
    // active until both scale tweens end.
    transform.DOScaleX(0, durationX).SetEase(Ease.Linear).OnComplete(() => {
      gameObject.SetActive(false);
    });
    // Clearing the target stops both the target follow and the arrow placement in Update.
    data.target = null;
  }

  public void HoldWithinCamera(bool value = true) {
    data.holdWithinCamera = value;
  }

  public void SetVisible(bool value) {
    data.isActive = value;
    gameObject.SetActive(value);
  }

}
