using System.Linq;
using UnityEngine;

/// <summary>
/// Держит активной одну из своих частей (Toggleble, чей ближайший контроллер — этот).
/// </summary>
public class TogglebleController : MonoBehaviour
{
	private Toggleble m_CurrentToggle;

	private Toggleble[] Toggles
	{
		get { return GetComponentsInChildren<Toggleble>(true).Where(x => x.TogglebleController == this).ToArray(); }
	}

	/// <summary>
	/// Setting it opens that part and closes the others.
	/// </summary>
	public Toggleble CurrentToggle
	{
		get { return m_CurrentToggle; }
		set { SetCurrentTogglable(value); }
	}

	public Toggleble GetTogglebleByName(string name)
	{
		return Toggles.FirstOrDefault(x => x.TogglebleName == name);
	}

	/// <summary>
	/// An unknown name closes every part.
	/// </summary>
	public void SetCurrentTogglable(string name)
	{
		SetCurrentTogglable(GetTogglebleByName(name));
	}

	public void SetCurrentTogglable(Toggleble toggle)
	{
		m_CurrentToggle = toggle;
		foreach (var x in Toggles)
		{
			if (x != toggle)
			{
				x.IsActive = false;
			}
		}
		if (toggle != null)
		{
			toggle.IsActive = true;
		}
	}
}
