/// <summary>
/// Строка InfinityScroll: получает свои данные через Item.
/// </summary>
public interface IInfinityScrollItem
{
	object Item { get; set; }
}
