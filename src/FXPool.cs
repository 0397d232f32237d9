using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Пул эффектов: size выключенных копий prefab под parent; занятая копия — включённая.
/// </summary>
public class FXPool
{
	private readonly List<GameObject> m_Items = new List<GameObject>();
	private readonly Vector3? m_Position;

	public FXPool(Transform parent, GameObject prefab, int size, Vector3? position = null)
	{
		m_Position = position;
		for (int i = 0; i < size; i++)
		{
			var item = Object.Instantiate(prefab, parent, false);
			m_Items.Add(item);
		}
		Reset();
	}

	/// <summary>
	/// Switches on and returns a free copy, or null when all are in use.
	/// </summary>
	public GameObject GetFromPool()
	{
		foreach (var item in m_Items)
		{
			if (item != null && !item.activeSelf)
			{
				item.SetActive(true);
				return item;
			}
		}
		return null;
	}

	/// <summary>
	/// Frees every copy and puts it back at the pool's position.
	/// </summary>
	public void Reset()
	{
		foreach (var item in m_Items)
		{
			if (item == null)
			{
				continue;
			}
			item.SetActive(false);
			if (m_Position.HasValue)
			{
				item.transform.position = m_Position.Value;
			}
			else
			{
				item.transform.localPosition = Vector3.zero;
			}
		}
	}
}
