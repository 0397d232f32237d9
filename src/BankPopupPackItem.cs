/*
 * Pack entry in the bank list. UpdateView adds one booster icon for each non-coin item of the
 * product, using a preset layout chosen by how many boosters there are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using UnityEngine.Purchasing;
using TMPro;

public class BankPopupPackItem : BankPopupItem
{
	[SerializeField] string			    m_TitleLocale;
	[SerializeField] Translater		    m_TitleText;
	[SerializeField] GameObject		    m_ItemPrefab;
	[SerializeField] Transform		    m_BoosterContainer;
	[SerializeField] SlotGroup[]	    m_BoosterSlots;

	private List<BankPopupPackBoosterItem>	m_AddedBoosters	= new List<BankPopupPackBoosterItem>();

	[ButtonAttribute]
	public override void UpdateView()
	{
		base.UpdateView();
		// Coins are excluded here because the base UpdateView already shows them as text.
		List<Quantity> 	boostersProducts = Product.Items.Where(x=>x.ID != "Coin").ToList();
		// Chooses the layout whose Positions count equals the booster count, so 3 boosters need a
		// group with exactly 3 positions. First throws if no group matches.
		SlotGroup		slotGroup = m_BoosterSlots.First(x=>x.Positions.Length == boostersProducts.Count);
		// Old icons are cleared first so repeated UpdateView calls don't pile them up.
		RemoveBoosters();
		for(int i = 0; i < boostersProducts.Count;++i)
		{
			Quantity 					prodAmount = boostersProducts[i];
			GameObject 					itemObject = Instantiate(m_ItemPrefab, Vector3.zero, Quaternion.identity);
			BankPopupPackBoosterItem	booster = itemObject.GetComponent<BankPopupPackBoosterItem>();
			m_AddedBoosters.Add(booster);
			// Passing false keeps the prefab's local layout under the container instead of keeping
			// its world position.
			booster.transform.SetParent(m_BoosterContainer, false);
			RectTransform tranform = booster.GetComponent<RectTransform>();
			// Booster i is anchored at the centre and offset by Positions[i] of the chosen group.
			tranform.SetAnchor(AnchorPresets.MiddleCenter, slotGroup.Positions[i].x, slotGroup.Positions[i].y);
			tranform.localScale = slotGroup.Scale;
			booster.SetProduct(prodAmount.ID, prodAmount.Amount);
		}
		m_TitleText.SetKey(m_TitleLocale);
	}

	[ButtonAttribute]
	void RemoveBoosters()
	{
		for(int i = 0; i < m_AddedBoosters.Count;++i)
		{
			if(m_AddedBoosters[i] != null && m_AddedBoosters[i].gameObject != null)
			{
				// Destroy is only allowed in play mode, so in the editor (from the inspector
				// button) the object is removed with DestroyImmediate.
				if(Application.isPlaying)
					GameObject.Destroy(m_AddedBoosters[i].gameObject);
				else
					GameObject.DestroyImmediate(m_AddedBoosters[i].gameObject);
			}
		}
		m_AddedBoosters.Clear();
	}

	[Serializable]
	public class SlotGroup
	{
		public Vector2Int[] Positions;
		public Vector2      Scale = Vector2.one;
	}
}
