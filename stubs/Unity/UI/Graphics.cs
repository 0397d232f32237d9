// Stand-in for uGUI's drawing side (UnityEngine.UI.Graphic, MaskableGraphic, Image, UIBehaviour)
// and for UnityEngine.Canvas, CanvasGroup, RenderMode: they keep their values; nothing is drawn.
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected UIBehaviour() { UI.UIInput.Ensure(); }
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}
}

namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
		public Camera worldCamera;
		public int sortingOrder;
		public bool overrideSorting;
		public float scaleFactor = 1f;
		public float planeDistance = 100f;
		internal static readonly List<Canvas> s_All = new List<Canvas>();
		public Canvas() { s_All.Add(this); UI.UIInput.Ensure(); }
		public Canvas rootCanvas
		{
			get
			{
				Canvas root = this;
				for (Transform t = transform.parent; t != null; t = t.parent)
				{
					Canvas c = t.GetComponent<Canvas>();
					if (c != null) root = c;
				}
				return root;
			}
		}
		// The camera that maps this canvas to the screen, or null when world = screen pixels.
		internal Camera ScreenCamera { get { Canvas r = rootCanvas; return r.renderMode == RenderMode.ScreenSpaceOverlay ? null : r.worldCamera; } }

		// As Unity drives a root screen-space canvas: screen-sized (over scaleFactor); in screen pixels
		// without a camera, else facing the camera at planeDistance and filling its view.
		internal void Fit()
		{
			RectTransform rt = transform as RectTransform;
			if (rt == null || renderMode == RenderMode.WorldSpace || rootCanvas != this) return;
			float s = scaleFactor > 0f ? scaleFactor : 1f;
			rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);
			rt.sizeDelta = new Vector2(Screen.width, Screen.height) / s;
			Camera cam = renderMode == RenderMode.ScreenSpaceCamera ? worldCamera : null;
			if (cam == null)
			{
				rt.rotation = Quaternion.identity;
				rt.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
				rt.localScale = new Vector3(s, s, s);
				return;
			}
			Transform c = cam.transform;
			rt.rotation = c.rotation;
			rt.position = c.position + c.forward * planeDistance;
			// The Camera stand-in is orthographic: its view is 2 * orthographicSize high.
			float k = 2f * cam.orthographicSize / Mathf.Max(1f, Screen.height) * s;
			rt.localScale = new Vector3(k, k, k);
		}
	}

	public sealed class CanvasGroup : Behaviour
	{
		float m_Alpha = 1f;
		public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
		public bool interactable = true;
		public bool blocksRaycasts = true;
		public bool ignoreParentGroups;
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] protected Color m_Color = Color.white;
		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public bool raycastTarget = true;
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
		// Fades color's alpha over time (the stand-in has no separate CanvasRenderer alpha).
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			DOTween.Kill(this);
			if (duration <= 0f) { Color c = color; c.a = alpha; color = c; return; }
			this.DOFade(alpha, duration).SetUpdate(ignoreTimeScale);
		}
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		[SerializeField] Sprite m_Sprite;
		[SerializeField] float m_FillAmount = 1f;
		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Type type = Type.Simple;
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
		public void SetNativeSize()
		{
			if (m_Sprite == null || rectTransform == null) return;
			rectTransform.anchorMax = rectTransform.anchorMin;
			rectTransform.sizeDelta = new Vector2(m_Sprite.rect.width, m_Sprite.rect.height);
		}
	}
}
