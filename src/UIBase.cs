using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Корень UI: находит панели и попапы под root (также выключенные), ведёт очередь попапов и
/// запросы панелей.
/// </summary>
public class UIBase : MonoBehaviour
{
	/// <summary>
	/// The canvas holding every panel and popup; its GraphicRaycaster is what IsLocked toggles.
	/// </summary>
	public Transform root;

	/// <summary>
	/// Open popups, queue[0] the topmost, queue[1] the one under it. A popup leaves the queue once
	/// its hide transition has ended.
	/// </summary>
	public List<UIPopup> queue = new List<UIPopup>();

	/// <summary>
	/// Raised when a popup starts and when it ends a show or hide transition.
	/// </summary>
	public event Action<UIPopup> PopupChanged;

	private readonly Dictionary<Type, UIElement> m_Found = new Dictionary<Type, UIElement>();
	private static UIBase s_Instance;

	internal static UIBase Instance
	{
		get { return s_Instance != null ? s_Instance : s_Instance = FindObjectOfType<UIBase>(); }
	}

	/// <summary>
	/// True between PausePanelUpdates and ResumePanelUpdates; counters then keep what they show.
	/// </summary>
	public bool IsPanelUpdatesPaused { get; private set; }

	/// <summary>
	/// The panel or popup of type T under root, active or not, also by a base type
	/// (Get&lt;MoneyPanel&gt; finds CoinPanel). Of several, the one nearest to root wins, then an
	/// active one, then one of exactly T.
	/// </summary>
	public T Get<T>() where T : UIElement
	{
		UIElement found;
		if (m_Found.TryGetValue(typeof(T), out found) && found != null)
		{
			return (T)found;
		}
		T[] all = root.GetComponentsInChildren<T>(true);
		T best = null;
		int bestRank = int.MaxValue;
		foreach (T element in all)
		{
			int rank = 0;
			for (Transform t = element.transform; t != root && t != null; t = t.parent)
			{
				rank += 4;
			}
			rank += (element.gameObject.activeInHierarchy ? 0 : 2) + (element.GetType() == typeof(T) ? 0 : 1);
			if (rank < bestRank)
			{
				best = element;
				bestRank = rank;
			}
		}
		// Only a sole match is kept: with several, which one wins can change with what is shown.
		if (all.Length == 1)
		{
			m_Found[typeof(T)] = best;
		}
		return best;
	}

	public UIPopup GetTopmostPopup()
	{
		return queue.Count > 0 ? queue[0] : null;
	}

	/// <summary>
	/// Drops every Require that owner made, on every panel under root.
	/// </summary>
	public void ResetAll(object owner)
	{
		foreach (UIPanel panel in root.GetComponentsInChildren<UIPanel>(true))
		{
			panel.Drop(owner);
		}
	}

	public void PausePanelUpdates()
	{
		IsPanelUpdatesPaused = true;
		Get<LifePanel>().Paused = true;
	}

	public void ResumePanelUpdates()
	{
		IsPanelUpdatesPaused = false;
		Get<LifePanel>().Paused = false;
		Get<ScorePanel>().Sync();
	}

	internal void OnElementChanged(UIElement element)
	{
		var popup = element as UIPopup;
		bool hidden = !element.IsShow && !element.IsTransit;
		if (popup == null)
		{
			// A panel that has finished hiding gives up what it required of other panels.
			if (hidden)
			{
				ResetAll(element);
			}
			return;
		}
		if (hidden)
		{
			queue.Remove(popup);
			popup.Shade(false);
			UpdateShades();
			popup.Hidden();
		}
		if (PopupChanged != null)
		{
			PopupChanged(popup);
		}
	}

	internal void Push(UIPopup popup)
	{
		queue.Remove(popup);
		queue.Insert(0, popup);
		// Drawn above every other element under root.
		popup.transform.SetAsLastSibling();
		UpdateShades();
	}

	private void UpdateShades()
	{
		// Every popup under the topmost one is told it is shaded.
		for (int i = 0; i < queue.Count; i++)
		{
			queue[i].Shade(i > 0);
		}
	}

	/// <summary>
	/// Base of every panel and popup: a transition runs Show or Hide to its end, or until the
	/// opposite state is asked for, on the UI object so that hiding can switch this object off.
	/// </summary>
	public abstract class UIElement : MonoBehaviour
	{
		public RectTransform rectTransform
		{
			get { return GetComponent<RectTransform>(); }
		}

		public Animator animator
		{
			get { return GetComponent<Animator>(); }
		}

		public CanvasGroup canvasGroup
		{
			get { return GetComponent<CanvasGroup>(); }
		}

		public bool interactable
		{
			get { return canvasGroup.interactable; }
			set { canvasGroup.interactable = value; }
		}

		/// <summary>
		/// Plays the state from its start and waits for the length the animator reports right after.
		/// </summary>
		public IEnumerator PlayAndWaitForComplete(string state)
		{
			Animator current = animator;
			if (current == null || !current.enabled)
			{
				yield break;
			}
			current.Play(state, 0, 0f);
			current.Update(0f);
			yield return new WaitForSeconds(current.GetCurrentAnimatorStateInfo(0).length);
		}

		private bool m_Target;
		private bool m_Reached;
		private bool m_Transit;
		private bool m_Running;

		/// <summary>
		/// The state asked for while a transition runs, else whether the object is on (it may also
		/// be switched directly, as timelines do).
		/// </summary>
		public bool IsShow
		{
			get { return m_Transit ? m_Target : gameObject.activeSelf; }
		}

		public bool IsTransit
		{
			get { return m_Transit; }
		}

		/// <summary>
		/// Set by the last request: the transition should skip its animation.
		/// </summary>
		protected bool Immediately { get; private set; }

		protected virtual IEnumerator Show()
		{
			yield break;
		}

		protected virtual IEnumerator Hide()
		{
			yield break;
		}

		public bool Contains(Transform target)
		{
			return target != null && target.IsChildOf(transform);
		}

		protected void SetShow(bool show, bool immediately)
		{
			m_Target = show;
			Immediately = immediately;
			if (m_Transit)
			{
				return;
			}
			m_Reached = gameObject.activeSelf;
			if (show == m_Reached)
			{
				return;
			}
			m_Transit = true;
			if (show)
			{
				gameObject.SetActive(true);
			}
			(Instance != null ? (MonoBehaviour)Instance : this).StartCoroutine(Transit());
		}

		private IEnumerator Transit()
		{
			MonoBehaviour host = Instance != null ? (MonoBehaviour)Instance : this;
			while (m_Target != m_Reached)
			{
				bool show = m_Target;
				if (show)
				{
					gameObject.SetActive(true);
				}
				Changed();
				// Show or Hide runs on its own, so a request for the other state stops it at once.
				m_Running = true;
				Coroutine run = host.StartCoroutine(Run(show ? Show() : Hide()));
				while (m_Running && m_Target == show)
				{
					yield return null;
				}
				if (m_Running)
				{
					host.StopCoroutine(run);
					m_Running = false;
				}
				m_Reached = show;
				if (!show && !m_Target)
				{
					gameObject.SetActive(false);
				}
			}
			m_Transit = false;
			Changed();
		}

		/// <summary>
		/// Steps nested enumerators itself, so an exception ends only this Show or Hide.
		/// </summary>
		private IEnumerator Run(IEnumerator routine)
		{
			var stack = new Stack<IEnumerator>();
			stack.Push(routine);
			while (stack.Count > 0)
			{
				IEnumerator top = stack.Peek();
				bool next;
				try
				{
					next = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					break;
				}
				if (!next)
				{
					stack.Pop();
				}
				else if (top.Current is IEnumerator)
				{
					stack.Push((IEnumerator)top.Current);
				}
				else
				{
					yield return top.Current;
				}
			}
			m_Running = false;
		}

		private void Changed()
		{
			if (Instance != null)
			{
				Instance.OnElementChanged(this);
			}
		}
	}

	/// <summary>
	/// A popup is yieldable: `yield return popup.Open()` waits until it has closed again.
	/// </summary>
	public abstract class UIPopup : UIElement, IEnumerator
	{
		/// <summary>
		/// Puts the popup on top of the queue and shows it. No caller relies on invokeCallback:
		/// App.OnPopupOpened and OnPopupClosed are raised for every popup either way.
		/// </summary>
		public UIPopup Open(bool invokeCallback = true)
		{
			if (Instance != null)
			{
				Instance.Push(this);
			}
			SetShow(true, false);
			return this;
		}

		public void Close()
		{
			SetShow(false, false);
		}

		/// <summary>
		/// Told true while another popup lies over this one, false when it is on top again.
		/// </summary>
		public virtual void Shade(bool value)
		{
		}

		internal virtual void Hidden()
		{
		}

		object IEnumerator.Current
		{
			get { return null; }
		}

		bool IEnumerator.MoveNext()
		{
			return IsShow || IsTransit;
		}

		void IEnumerator.Reset()
		{
		}
	}

	/// <summary>
	/// A panel is shown by what its owners require of it: the request with the largest magnitude
	/// wins, among equal ones the latest; a positive winner shows, a negative one hides, none
	/// leaves the panel as the scene had it. Value 0 withdraws the owner's request.
	/// </summary>
	public abstract class UIPanel : UIElement
	{
		private readonly List<KeyValuePair<object, int>> m_Requests = new List<KeyValuePair<object, int>>();
		private bool? m_Default;

		protected void Request(object owner, int value, bool immediately)
		{
			if (m_Default == null)
			{
				m_Default = IsShow;
			}
			m_Requests.RemoveAll(x => x.Key == owner);
			if (value != 0)
			{
				m_Requests.Add(new KeyValuePair<object, int>(owner, value));
			}
			Apply(immediately);
		}

		internal void Drop(object owner)
		{
			if (m_Requests.RemoveAll(x => x.Key == owner) > 0)
			{
				Apply(false);
			}
		}

		private void Apply(bool immediately)
		{
			int winner = 0;
			foreach (var request in m_Requests)
			{
				if (Math.Abs(request.Value) >= Math.Abs(winner))
				{
					winner = request.Value;
				}
			}
			SetShow(winner == 0 ? m_Default.Value : winner > 0, immediately);
		}
	}
}
