/*
 * Shows one booster of a pack: its icon, chosen from a serialized list, and an amount label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Sirenix.OdinInspector;

public class BankPopupPackBoosterItem : MonoBehaviour
{
	[SerializeField] Image				            m_Image;
	[SerializeField] TextMeshProUGUI	            m_TextComponent;
	[SerializeField] List<BoosterIcon>	            m_BoostersData;

	[ButtonAttribute]
	public void SetProduct(Item.Enum item, int amount)
    {
        SetProduct(item.ToString(), amount);
    }

	public void SetProduct(string itemId, int amount)
	{
		// Matches by the enum name of ItemId. If nothing matches, the error is logged and the
		// previous sprite stays.
		BoosterIcon data = m_BoostersData.FirstOrDefault(x=>x.ItemId.ToString() == itemId);
		if(data != null)
		{
			m_Image.sprite = data.Sprite;
		}
		else
		{
			App.LogException(this, "Can't find icon for : " + itemId);
		}
		// Unlimited life is shown as a duration, amount times LifeUnlimTimeout. Other items show a
		// count, so amount 3 gives "x3".
		if(itemId.ToString() == "Life_Unlim")
			m_TextComponent.text = FormatUtil.GetLocalizedTimer(amount*App.Data.Setting.LifeUnlimTimeout, true);
		else
			m_TextComponent.text = string.Format("x{0}", amount);
	}

	[Serializable]
	public class BoosterIcon
	{
		public Item.Enum    ItemId;
		public Sprite       Sprite;
	}
}
