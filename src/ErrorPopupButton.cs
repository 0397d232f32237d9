using System;

/// <summary>
/// Кнопки ErrorPopup, маской
/// </summary>
[Flags]
public enum ErrorPopupButton
{
	None = 0,
	Cancel = 1
}
