/*
 * Shows one reward slot: the icon comes from the LosePopupProducts entry matching a product name,
 * and the count goes to UIDigits. Inspector hooks redraw from the serialized product and count.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

public class LosePopupReward : MonoBehaviour
{
	[System.Serializable]
	public class LosePopupProduct
	{
		public string Name;
		public Sprite SpriteIcon;
		public int Count;
	}

	[SerializeField]
	private string m_Product;

	[OnValueChanged ("UpdateCountView")]
	[SerializeField]
	private int m_Count;

	[BoxGroup ("View")]
	[SerializeField]
	private Image Icon;
	[BoxGroup ("View")]
	[SerializeField]
	private UIDigits Digits;
	[BoxGroup ("View")]
	public List<LosePopupProduct> LosePopupProducts;

	[Button]
	void UpdateView ()
	{
		UpdateView (m_Product, m_Count);
	}

	public void UpdateView (string product, int count)
	{
		try
		{
			// With at most one entry of that name, the first is used whatever its Count. With
			// several, the one whose Count equals count is used; e.g. entries for counts 1 and 3
			// and a count of 3 pick the second.
			var posibleProducts = LosePopupProducts.FindAll (x => x.Name == product);
			var myProduct = posibleProducts.Count <= 1 ? posibleProducts[0] : posibleProducts.Find (x => x.Count == count);

			Icon.sprite = myProduct.SpriteIcon;
			UpdateCountView (count);
		}
		catch
		{
			App.LogException (this, string.Format ("Can't find product : {0}, count : {1}", product, count));
		}
	}

	void UpdateCountView ()
	{
		UpdateCountView (m_Count);
	}

	void UpdateCountView (int count)
	{
		// The count label is optional; without Digits only the icon changes.
		if (Digits != null)
		{
			Digits.Count = count;
		}
	}
}
