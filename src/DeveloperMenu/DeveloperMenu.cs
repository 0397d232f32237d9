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

		void OnGUI()
		{
			if (m_IsOpen)
				m_View.Draw(m_View.CalculateBox());
		}
	}
}
