using System;
using UnityEngine;

/// <summary>
/// Переключаемая часть: IsActive открывает или закрывает её, контроллер держит активной одну.
/// </summary>
public class Toggleble : MonoBehaviour
{
	public string TogglebleName;

	[SerializeField] private bool m_IsActive;
	private TogglebleController m_TogglebleController;

	/// <summary>
	/// Raised with the new value when IsActive changes.
	/// </summary>
	public event Action<bool> OnActive;

	/// <summary>
	/// The nearest controller on this object or above it, active or not.
	/// </summary>
	public TogglebleController TogglebleController
	{
		get
		{
			for (Transform t = transform; m_TogglebleController == null && t != null; t = t.parent)
			{
				m_TogglebleController = t.GetComponent<TogglebleController>();
			}
			return m_TogglebleController;
		}
	}

	/// <summary>
	/// Every set opens or closes, so the view follows; OnActive fires only on a change.
	/// </summary>
	public bool IsActive
	{
		get { return m_IsActive; }
		set
		{
			bool changed = m_IsActive != value;
			m_IsActive = value;
			if (value)
			{
				Open();
			}
			else
			{
				Close();
			}
			if (changed && OnActive != null)
			{
				OnActive(value);
			}
		}
	}

	/// <summary>
	/// A part on its own object under its controller is switched on and off with it; one sharing
	/// the controller's object only keeps the state.
	/// </summary>
	public virtual void Open()
	{
		m_IsActive = true;
		if (TogglebleController != null && TogglebleController.gameObject != gameObject && !(this is TogglebleButton))
		{
			gameObject.SetActive(true);
		}
	}

	public virtual void Close()
	{
		m_IsActive = false;
		if (TogglebleController != null && TogglebleController.gameObject != gameObject && !(this is TogglebleButton))
		{
			gameObject.SetActive(false);
		}
	}
}
