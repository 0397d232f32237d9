using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Счётчик монет: текст и монеты, летящие к иконке или от неё.
/// </summary>
public class MoneyPanel : BasePanel
{
	public Image imageCoin;

	[SerializeField] private TextMeshProUGUI m_CoinsText;

	public void SetCoinsText(int coins)
	{
		m_CoinsText.text = coins.ToString();
	}

	/// <summary>
	/// Count coins fly from a world point onto the coin icon over time; with sync the text then
	/// shows the player's coins.
	/// </summary>
	public Coroutine ShootCoinFrom(Vector3 worldPoint, int count, float time, bool sync = false)
	{
		return ShootCoinPath(new[] { worldPoint, imageCoin.transform.position }, count, time, sync);
	}

	/// <summary>
	/// Count coins fly along the path, each a little after the one before.
	/// </summary>
	public Coroutine ShootCoinPath(Vector3[] path, int count, float time, bool sync = false)
	{
		return StartCoroutine(Shoot(path, count, time, sync));
	}

	/// <summary>
	/// One coin flies from the icon to the destination per burst, and the text counts down what is
	/// left.
	/// </summary>
	public Coroutine ShootCoinsTo(Vector3 destination, int[] coins)
	{
		return StartCoroutine(ShootTo(destination, coins));
	}

	private IEnumerator Shoot(Vector3[] path, int count, float time, bool sync)
	{
		for (int i = 0; i < count; i++)
		{
			Fly(path, time);
			yield return new WaitForSeconds(0.05f);
		}
		yield return new WaitForSeconds(time);
		if (sync)
		{
			SetCoinsText(App.User.NumCoins);
		}
	}

	private IEnumerator ShootTo(Vector3 destination, int[] coins)
	{
		int left = 0;
		foreach (int amount in coins)
		{
			left += amount;
		}
		foreach (int amount in coins)
		{
			left -= amount;
			SetCoinsText(left);
			Fly(new[] { imageCoin.transform.position, destination }, 0.5f);
			yield return new WaitForSeconds(0.15f);
		}
		yield return new WaitForSeconds(0.5f);
	}

	private void Fly(Vector3[] path, float time)
	{
		var coin = Instantiate(imageCoin.gameObject, transform);
		coin.transform.position = path[0];
		coin.transform.DOPath(path, time, PathType.Linear, PathMode.Full3D, 10).OnComplete(() => Destroy(coin));
	}
}
