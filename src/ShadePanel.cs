/*
 * Fades the panel's Image between the colour set in the editor, captured in Awake, and fully
 * transparent, over Duration seconds. Each fade first kills any running tween on the image, so an
 * interrupted show or hide never competes with the new one.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;

[RequireComponent(typeof(Image))]
public class ShadePanel : BasePanel {
  public float Duration = 0.25f;

  Image image;
  Color color;

  public void Awake() {
    image = GetComponent<Image>();
    color = image.color;
  }

  protected override IEnumerator Show() {
    image.DOKill();
    yield return image.DOColor(color, Duration).WaitForCompletion();
  }

  protected override IEnumerator Hide() {
    image.DOKill();
    yield return image.DOColor(Color.clear, Duration).WaitForCompletion();
  }
}
