using UnityEngine;

namespace DeveloperMenu
{
	/// <summary>
	/// Панель меню разработчика, drawn with IMGUI into a part of the screen given in percent.
	/// </summary>
	public abstract class View
	{
		protected float m_PercentWidth = 1f;
		protected float m_PercentHeight = 1f;
		protected float m_BorderOffset = 10f;

		public abstract void Draw(Rect rect);

		/// <summary>
		/// The view's part of the screen, from the top-left corner.
		/// </summary>
		public Rect CalculateBox()
		{
			return new Rect(0, 0, Screen.width * m_PercentWidth, Screen.height * m_PercentHeight);
		}

		/// <summary>
		/// The rect shrunk by offset on every side.
		/// </summary>
		protected Rect CalculateInternalBox(Rect rect, float offset)
		{
			return new Rect(rect.x + offset, rect.y + offset, rect.width - 2 * offset, rect.height - 2 * offset);
		}

		protected static T FindObjectOfType<T>() where T : Object
		{
			return Object.FindObjectOfType<T>();
		}
	}
}
