using HelpDesk;
using UnityEngine;

/// <summary>
/// Менеджер тех поддержки: Open показывает окно помощи службы поддержки и выполняется, когда оно
/// показано; уведомление есть, пока в ней есть непрочитанные ответы.
/// </summary>
public class ZendeskManager : MonoBehaviour
{
	public bool HasNotification
	{
		get { return HelpCenter.UnreadReplies > 0; }
	}

	public Promise Open()
	{
		var promise = new Promise();
		HelpCenter.ShowHelp(promise.Fulfill);
		return promise;
	}
}
