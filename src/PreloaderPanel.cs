/*
 * Keeps the start button hidden until App.OnStart fires, then shows it and raises
 * App.OnStartingMenuLoaded and OnButtonShow; a click raises OnButtonClick, then
 * App.OnPreloaderStartButtonPushed, and closes the panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Заставка загрузки: когда приложение запущено (App.OnStart), показывает кнопку старта.
/// </summary>
public class PreloaderPanel : BasePanel
{
	[SerializeField] private Button m_Button;

	public event Action OnButtonShow;
	public event Action OnButtonClick;

	private void Start()
	{
		m_Button.onClick.AddListener(Click);
		m_Button.gameObject.SetActive(false);
		App.OnStart += ShowButton;
	}

	private void OnDestroy()
	{
		// Unsubscribing keeps a later App.OnStart from calling into a destroyed panel.
		App.OnStart -= ShowButton;
	}

	private void ShowButton()
	{
		m_Button.gameObject.SetActive(true);
		App.OnStartingMenuLoaded.Invoke();
		if (OnButtonShow != null)
		{
			OnButtonShow();
		}
	}

	private void Click()
	{
		if (OnButtonClick != null)
		{
			OnButtonClick();
		}
		App.OnPreloaderStartButtonPushed.Invoke();
		Close();
	}
}
