/// <summary>
/// Подарок пользователю (монеты): начальный и за завершённый день
/// </summary>
public enum UserPresent
{
	Initial1000,
	DayComplete3000
}
