using System;
using UnityEngine;

namespace DeveloperMenu
{
	/// <summary>
	/// Меню разработчика: shows the log view while open. Instance is the scene's menu, made on first
	/// use when the scene has none.
	/// </summary>
	public class DeveloperMenu : MonoBehaviour
	{
		static DeveloperMenu s_Instance;
		public static DeveloperMenu Instance
		{
			get
			{
				if (s_Instance == null)
					s_Instance = FindObjectOfType<DeveloperMenu>();
				if (s_Instance == null)
					s_Instance = new GameObject("DeveloperMenu").AddComponent<DeveloperMenu>();
				return s_Instance;
			}
		}

		public event Action OnOpen;
		public event Action OnClose;

		View m_View;
		bool m_IsOpen;
		int m_Taps;
		float m_TapTime;

		public void Open()
		{
			if (m_View == null)
				m_View = new DeveloperMenuLogView(1f, 1f);
			m_IsOpen = true;
			OnOpen?.Invoke();
		}

		public void Close()
		{
			m_IsOpen = false;
			OnClose?.Invoke();
		}

		/// <summary>
		/// Only in a debug build: three taps within 200 pixels of the top-right corner, each within
		/// 0.3 seconds of the last, open or close the menu.
		/// </summary>
		void Update()
		{
			if (!Debug.isDebugBuild || !Input.GetMouseButtonDown(0) || Vector2.Distance(Input.mousePosition, new Vector2(Screen.width, Screen.height)) >= 200f)
				return;
			m_Taps = Time.unscaledTime - m_TapTime < 0.3f ? m_Taps + 1 : 1;
			m_TapTime = Time.unscaledTime;
			if (m_Taps < 3)
				return;
			m_Taps = 0;
			if (m_IsOpen)
				Close();
			else
				Open();
		}

		void OnGUI()
		{
			if (m_IsOpen)
				m_View.Draw(m_View.CalculateBox());
		}
	}
}
