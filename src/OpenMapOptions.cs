/// <summary>
/// Опции открытия карты. Callers pass it as OpenMapOptions? and only ever null so far.
/// </summary>
public struct OpenMapOptions
{
}
