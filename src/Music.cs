/// <summary>
/// Музыка: имя значения — имя аудиоклипа
/// </summary>
public enum Music
{
	music_menu,
	music_level_loop_long
}
