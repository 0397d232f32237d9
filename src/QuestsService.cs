/// <summary>
/// Сервис квестов. StartPopup imports it with `using static`; none of its members are called yet.
/// </summary>
public static class QuestsService
{
}
