using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Значок активного предложения на карте; OfferManager требует его, пока предложение активно.
/// </summary>
public class OfferPanel : BasePanel
{
	[SerializeField] private Button m_Button;

	private void Start()
	{
		m_Button.onClick.AddListener(OnClick);
	}

	/// <summary>
	/// Opens the popup of the active offer, as OfferManager picks it, but not as auto-opened.
	/// </summary>
	private void OnClick()
	{
		var offer = App.OfferManager.GetActiveOffer();
		if (offer == null)
		{
			return;
		}
		if (offer.ID == "difficultyOffer")
		{
			App.UI.OpenPopup<OfferPopupBigBattle>();
		}
		else
		{
			App.UI.OpenPopup<OfferPopup>();
		}
	}
}
