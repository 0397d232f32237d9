// Stand-in for UnityEngine.EventSystems (EventSystem, BaseEventData, PointerEventData, the pointer
// handler interfaces, GraphicRaycaster): input comes from the device stand-in (see UIInput).
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }

	public class BaseEventData
	{
		/// <summary>
		/// The event system passed in is not kept, while Unity's BaseEventData uses it for
		/// currentInputModule and selectedObject.
		/// </summary>
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left, Right, Middle }
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
		public int pointerId;
		public Vector2 position, pressPosition, delta;
		public InputButton button;
		public int clickCount;
		public GameObject pointerEnter, pointerPress, rawPointerPress;
	}

	public class EventSystem : UIBehaviour
	{
		static EventSystem s_Current;
		// As the scene's EventSystem would be; one is made when nobody has made one.
		public static EventSystem current
		{
			get
			{
				if (s_Current == null)
				{
					var go = new GameObject("EventSystem");
					DontDestroyOnLoad(go);
					s_Current = go.AddComponent<EventSystem>();
				}
				return s_Current;
			}
			set { s_Current = value; }
		}
		protected virtual void Awake() { if (s_Current == null) s_Current = this; }
		public bool IsPointerOverGameObject() { return UIInput.Raycast(StandIn.Device.PointerPosition) != null; }
	}
}

namespace UnityEngine.UI
{
	/// <summary>
	/// Has no Raycast, unlike Unity's GraphicRaycaster; hit tests go through UIInput.Raycast
	/// instead.
	/// </summary>
	public class GraphicRaycaster : EventSystems.UIBehaviour { }
}
