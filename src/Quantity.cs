/*
 * Holds an item ID with an amount, and raises OnChange only when the amount actually changes.
 */
using System;
using UnityEngine;

[Serializable]
public class Quantity
{
	public string ID;

	[SerializeField]
	private int Count;

	public event Action OnChange;

	public int Amount
	{
		get
		{
			return Count;
		}
		set
		{
			if (Count != value)
			{
				Count = value;
				if (OnChange != null)
				{
					OnChange();
				}
			}
		}
	}

	public Quantity(string id, int amount = 0)
	{
		ID = id;
		// No subscriber can exist yet, so construction raises no event.
		Amount = amount;
	}
}
