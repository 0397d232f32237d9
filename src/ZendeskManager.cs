using UnityEngine;

/// <summary>
/// Менеджер тех поддержки. Служба поддержки недоступна: окно не открывается, Open сразу
/// выполняется, уведомлений нет.
/// </summary>
public class ZendeskManager : MonoBehaviour
{
	public bool HasNotification
	{
		get { return false; }
	}

	public Promise Open()
	{
		return Promise.Resolved();
	}
}
