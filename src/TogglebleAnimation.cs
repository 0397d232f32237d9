using UnityEngine;

/// <summary>
/// Раздел на объекте попапа: показ и скрытие — состояния его аниматора, если они заданы.
/// </summary>
public class TogglebleAnimation : Toggleble
{
	[SerializeField] private int m_AnimationLayer;
	[SerializeField] private string m_ShowAnimationName;
	[SerializeField] private string m_HideAnimationName;

	/// <summary>
	/// Without animate the state is shown at its last frame at once.
	/// </summary>
	public void SetActive(bool active, bool animate)
	{
		IsActive = active;
		var state = active ? m_ShowAnimationName : m_HideAnimationName;
		var animator = GetComponent<Animator>();
		if (animator != null && !string.IsNullOrEmpty(state))
		{
			animator.Play(state, m_AnimationLayer, animate ? 0f : 1f);
		}
	}
}
