// Stand-in for Coffee.UIEffects: src imports the namespace but uses none of its effects.
namespace Coffee.UIEffects
{
	internal static class UIEffects
	{
	}
}
