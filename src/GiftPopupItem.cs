/*
 * Animates one granted reward. The Count setter drives its label. GiveGift flies the item along a
 * curve toward the HUD panel matching ItemName, fires the Hide trigger, runs a per-item follow-up
 * on that panel, saves and destroys the object. GetPath builds the flight curve.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using TMPro;

public class GiftPopupItem : MonoBehaviour
{
	private Animator m_Animator;
	[SerializeField]
	private TextMeshProUGUI m_Text;

	public string ItemName;
	[SerializeField]
	private int m_Count;

	public Animator Animator
	{
		get { return m_Animator != null ? m_Animator : m_Animator = GetComponent<Animator> (); }
	}
	
	public int Count
	{
		get { return m_Count; }
		// Negative values clamp to 0, and the label shows only for counts above 1. Life_Unlim
		// always shows a timer of Count × LifeUnlimTimeout, so a Count of 2 shows twice that
		// timeout.
		set 
		{ 
			m_Count = value;

			m_Count = Mathf.Clamp (m_Count, 0, int.MaxValue);

			m_Text.text = Count.ToString ();
			m_Text.enabled = m_Count > 1;

			if (ItemName == "Life_Unlim")
			{
				m_Text.enabled = true;
				m_Text.text = FormatUtil.GetLocalizedTimer (m_Count * App.Data.Setting.LifeUnlimTimeout, true);
			}
		}

	}

	/// <summary>
	/// Re-runs the setter in the editor so inspector edits update the label at once.
	/// </summary>
	void OnValidate () => Count = m_Count;

	public void MoveTo (Vector3 target)
	{
		transform.DOMove (target, 0.45f);
	}

	public IEnumerator GiveGift ()
	{
		float animTime = 0.55f;
		float controlPointOffset = 0;
		
		// A name that matches none of the three branches, such as Life, gets no flight, yet it
		// still hides, saves and is destroyed.
		if (ItemName == "Coin")
		{
			controlPointOffset = 0.9f;
			
			Vector3 target = App.UI.Get<CoinPanel>().transform.position;
			// The coin path ends slightly below the panel's pivot.
			target.y -= 0.3f;
			
			Vector3[] path = GetPath(transform.position, target, controlPointOffset);
			transform.DOPath(path, animTime, PathType.Linear, PathMode.Full3D, 10, Color.yellow).SetEase(Ease.Linear);
		}
		
		if (ItemName == "Life_Unlim") 
		{
			controlPointOffset = 0.8f;
			
			Vector3[] path = GetPath(transform.position, App.UI.Get<LifePanel>().transform.Find("Icon").transform.position, controlPointOffset);
			transform.DOPath(path, animTime, PathType.Linear, PathMode.Full3D, 10, Color.red).SetEase(Ease.Linear);
		}

		if (ItemName == "Booster_Hammer" || ItemName == "Booster_1" || ItemName == "Booster_2" || ItemName == "Booster_3") 
		{
			controlPointOffset = 1.25f;
			
			Vector3[] path = GetPath(transform.position, App.UI.Get<StartPanel>().transform.position, controlPointOffset);
			transform.DOPath(path, animTime, PathType.Linear, PathMode.Full3D, 10, Color.cyan).SetEase(Ease.Linear);
		}
	
		
		// Hide fires at 0.55 × 0.535 ≈ 0.29 s, partway through the 0.55 s flight. The follow-up
		// then waits 0.25 s more.
		yield return new WaitForSeconds (animTime * 0.535f);
		Animator.SetTrigger ("Hide");
		yield return new WaitForSeconds (0.25f);
		
		switch (ItemName)
		{
			case "Booster_Hammer": transform.DOMove (App.UI.Get<StartPanel>().transform.position, animTime); break;
			case "Coin": App.UI.Get<CoinPanel> ().SyncCoinsText (); break;
			case "Life_Unlim": App.UI.Get<LifePanel> ().Paused = false; break;
			case "Life": App.UI.Get<LifePanel> ().Paused = false; break;
		}
		
		App.Do (new SaveTask ());
		Destroy (gameObject);
	}

	private Vector3[] GetPath(Vector3 fromPoint, Vector3 toPoint, float controlPointOffset)
	{
		Vector3 origin = fromPoint;
		Vector3 destination = toPoint;
		
		// The first control point sits at the destination's x and at the origin's y scaled by the
		// offset. The second is zero in x and y. All four points take the origin's z, which keeps
		// the curve in one plane.
		Vector3 controlPoint = new Vector3(destination.x, origin.y * controlPointOffset, 0);
		Vector3 controlPoint_2 = Vector3.zero;
		controlPoint.z = controlPoint_2.z = destination.z = origin.z;
		
		int desiredResolutionPerCurve = 100;
		Vector3[] path = new Vector3[4] {origin, controlPoint, controlPoint_2, destination};
		Vector3[] bezierCurve = BezierCurveUtil.GetBezierCurve(path, desiredResolutionPerCurve, false);
		// The curve is built at 100 steps per curve and then passed 100 / 5 = 20 for resampling.
		return BezierCurveUtil.ResampleBezierCurve(bezierCurve, desiredResolutionPerCurve / 5);
	}
}
