/// <summary>
/// Звуки: имя значения — имя аудиоклипа
/// </summary>
public enum Sound
{
	/// <summary>
	/// Members have no explicit values, so each one's number is its position in this list, and
	/// inserting a name shifts every later number.
	/// </summary>
	bomb_activate,
	bomb_activate_1,
	bomb_activate_2,
	bomb_activate_big,
	bomb_spawn,
	clickfx,
	colorbomb_activate,
	colorbomb_spawn,
	cracked_pot_destroy_3,
	gems_collision_1,
	gems_collision_2,
	gems_shuffle,
	gems_swap,
	gems_swap_canceled,
	interface_Swish,
	lightning_activate_2,
	obstacle_chain_destroy,
	obstacle_cream_destroy,
	rune_complete_1,
	task_complete,
	water_spread
}
