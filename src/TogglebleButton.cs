using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Кнопка-переключатель: нажатие меняет IsActive; сама кнопка не прячется.
/// </summary>
public class TogglebleButton : Toggleble
{
	public virtual void OnEnable()
	{
		var button = GetComponent<Button>();
		if (button != null)
		{
			button.onClick.RemoveListener(OnClick);
			button.onClick.AddListener(OnClick);
		}
	}

	public virtual void OnClick()
	{
		IsActive = !IsActive;
	}
}
