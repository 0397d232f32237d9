/// <summary>
/// Вид ошибки в ErrorPopup (картинка и текст)
/// </summary>
public enum ErrorPopupType
{
	Unknown,
	WiFi
}
