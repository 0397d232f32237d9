/*
 * Shows long-press progress at a world point by fading in segment images as Progress rises from 0
 * to 1.
 */
using System;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

public class LongPressPanel : BasePanel
{
  private RectTransform m_RectTransform;

  [BoxGroup("View", order: 0)]
  [SerializeField]
  private Image[] ProgressImages;

  [SerializeField, Range(0.0f, 1.0f)]
  private float m_Progress;

  public RectTransform RectTransform
  {
    get { return m_RectTransform != null
      ? m_RectTransform
      : m_RectTransform = GetComponent<RectTransform>(); }
  }

  public float Progress
  {
    get { return m_Progress; }
    set
    {
      m_Progress = value;

			float segment = 1.0f / ProgressImages.Length;
			
			for (int i = 0; i < ProgressImages.Length; i++)
			{
				float threshold = (i + 1) * segment;
				// With 4 images at progress 0.5, the alphas are 2, 1, 0.67 and 0.5, so image i
				// reaches 1 once progress hits (i + 1) / n.
				float alpha = m_Progress / threshold;

				ProgressImages[i].color = new Color(1, 1, 1, alpha);
			}
		}
  }

  private void OnValidate()
  {
    Progress = m_Progress;
  }

  public void UpdatePosition(Vector2 worldPosition)
  {
    transform.position = worldPosition;
    // Local Z is zeroed after the world move.
    RectTransform.localPosition = RectTransform.localPosition.WithNewZ(0.0f);
  }
}
