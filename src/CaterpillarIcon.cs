/*
 * HUD icon for the caterpillar event. It shows levels passed over total and the time left, and
 * opens the caterpillar popup when clicked.
 */
using UnityEngine;

public class CaterpillarIcon : MonoBehaviour
{
	public GameObject	Body;

	public TMPro.TextMeshProUGUI	Counter;
	public TMPro.TextMeshProUGUI	Timer;

	private void Update()
	{
		// Checked every frame: the icon hides once the manager is inactive or the timeout reaches
		// 0.
		Body.SetActive(App.CaterpillerManager.IsActive && App.CaterpillerManager.Timeout > 0);
		if (Body.activeSelf)
		{
			Counter.text = string.Format("{0}/{1}", App.CaterpillerManager.LevelPassed, App.CaterpillerManager.LevelTotal);
			Timer.text = FormatUtil.GetLocalizedTimer(App.CaterpillerManager.Timeout);
		}
	}

	public void OnClick()
	{
		App.UI.Get<CaterpillarPopup>().Open(false);
	}
}
