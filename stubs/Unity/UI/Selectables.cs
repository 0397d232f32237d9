// Stand-in for uGUI's controls (UnityEngine.UI.Selectable, Button, Toggle, Slider, Scrollbar,
// ScrollRect): values and events work; nothing is drawn.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		[SerializeField] bool m_Interactable = true;
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		// As uGUI: CanvasGroups up to the first one that ignores its parents may forbid interaction.
		public virtual bool IsInteractable()
		{
			if (!m_Interactable) return false;
			for (Transform t = transform; t != null; t = t.parent)
			{
				bool stop = false;
				foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
				{
					if (!g.enabled) continue;
					if (!g.interactable) return false;
					if (g.ignoreParentGroups) stop = true;
				}
				if (stop) break;
			}
			return true;
		}
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			// Any pointer button clicks here, while Unity's Button ignores clicks that are not the
			// left button.
			if (IsActive() && IsInteractable()) m_OnClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged = new ToggleEvent();
		[SerializeField] bool m_IsOn;
		public bool isOn
		{
			get { return m_IsOn; }
			set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
		}
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			// As with Button, any pointer button toggles here, while Unity's Toggle reacts only to
			// the left button.
			if (IsActive() && IsInteractable()) isOn = !isOn;
		}
	}

	/// <summary>
	/// No drag or pointer handlers exist, so only code sets the value, while Unity's Slider follows
	/// dragging.
	/// </summary>
	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }
		public SliderEvent onValueChanged = new SliderEvent();
		[SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;
		public bool wholeNumbers;
		public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); } }
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }
		public float value { get { return m_Value; } set { Set(value); } }
		void Set(float input)
		{
			float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
			if (wholeNumbers) v = Mathf.Round(v);
			if (v == m_Value) return;
			m_Value = v;
			onValueChanged.Invoke(v);
		}
	}

	public class Scrollbar : Selectable
	{
		[Serializable] public class ScrollEvent : UnityEvent<float> { }
		public ScrollEvent onValueChanged = new ScrollEvent();
		[SerializeField] float m_Value;
		public float value
		{
			get { return m_Value; }
			set { float v = Mathf.Clamp01(value); if (v == m_Value) return; m_Value = v; onValueChanged.Invoke(v); }
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour
	{
		[Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
		public RectTransform content;
		public bool horizontal = true, vertical = true, inertia = true;
		public float decelerationRate = 0.135f;
		public ScrollRectEvent onValueChanged = new ScrollRectEvent();
		public Vector2 velocity;
		RectTransform View { get { return transform as RectTransform; } }
		public Vector2 normalizedPosition
		{
			get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
			set { SetNormalized(0, value.x); SetNormalized(1, value.y); }
		}
		public float horizontalNormalizedPosition { get { return GetNormalized(0); } set { SetNormalized(0, value); } }
		public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(1, value); } }
		public void StopMovement() { velocity = Vector2.zero; }

		// Content and view in the view's local space: content's own rect moved by its offset.
		void Bounds(int axis, out float viewMin, out float viewSize, out float contentMin, out float contentSize)
		{
			Rect v = View.rect;
			viewMin = axis == 0 ? v.xMin : v.yMin;
			viewSize = axis == 0 ? v.width : v.height;
			Vector3 a = View.InverseTransformPoint(content.TransformPoint(content.rect.min));
			Vector3 b = View.InverseTransformPoint(content.TransformPoint(content.rect.max));
			contentMin = Mathf.Min(a[axis], b[axis]);
			contentSize = Mathf.Abs(b[axis] - a[axis]);
		}
		float GetNormalized(int axis)
		{
			if (content == null) return 0f;
			float vMin, vSize, cMin, cSize;
			Bounds(axis, out vMin, out vSize, out cMin, out cSize);
			if (cSize <= vSize) return vMin > cMin ? 1f : 0f;
			return (vMin - cMin) / (cSize - vSize);
		}
		void SetNormalized(int axis, float value)
		{
			if (content == null) return;
			float vMin, vSize, cMin, cSize;
			Bounds(axis, out vMin, out vSize, out cMin, out cSize);
			float offset = vMin - value * (cSize - vSize) - cMin;
			if (Mathf.Abs(offset) < 1e-4f) return;
			Vector3 lp = content.localPosition;
			lp[axis] += offset / Mathf.Max(1e-6f, Mathf.Abs(content.localScale[axis]));
			content.localPosition = lp;
			onValueChanged.Invoke(normalizedPosition);
		}
		// Inertia: velocity (content units per second) moves the content and decays each frame.
		protected virtual void LateUpdate()
		{
			if (content == null || velocity == Vector2.zero) return;
			float dt = Time.unscaledDeltaTime;
			Vector2 v = velocity;
			if (!horizontal) v.x = 0;
			if (!vertical) v.y = 0;
			// Nothing clamps the content or pulls it back, while Unity's ScrollRect, with its
			// default Elastic movement type, returns content that passes its bounds.
			content.anchoredPosition += v * dt;
			velocity = inertia ? velocity * Mathf.Pow(decelerationRate, dt) : Vector2.zero;
			// Both axes stop together once the whole speed drops below 1, while Unity's ScrollRect
			// zeroes each axis on its own when that axis falls under 1.
			if (velocity.sqrMagnitude < 1f) velocity = Vector2.zero;
			onValueChanged.Invoke(normalizedPosition);
		}
	}
}
